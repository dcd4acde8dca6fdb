using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Watersheds
{
    internal static class AssemblyResolver
    {
        private static string? _modDirectory;

        /// <summary>
        /// Runs once when this assembly's module is first touched, so the resolve hook is in place
        /// before any type that needs a bundled dependency is loaded.
        /// </summary>
        [ModuleInitializer]
        internal static void Initialize()
        {
            _modDirectory = Path.GetDirectoryName(typeof(AssemblyResolver).Assembly.Location);
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }

        private static Assembly? ResolveAssembly(object? sender, ResolveEventArgs args)
        {
            // x. Check if the assembly is already loaded (crucial before attempting load)
            var requestedAssemblyName = new AssemblyName(args.Name);
            var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int i = 0; i < loadedAssemblies.Length; i++)
            {
                var loaded = loadedAssemblies[i];
                // Matches by simple name only, ignoring version and culture, so a copy that is
                // already loaded wins over the one in the mod folder.
                if (string.Equals(loaded.GetName().Name, requestedAssemblyName.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return loaded;
                }
            }

            // x. Try to resolve from our mod directory
            if (_modDirectory != null)
            {
                string expectedPath = Path.Combine(_modDirectory, requestedAssemblyName.Name + ".dll");
                if (File.Exists(expectedPath))
                {
                    // Only a file named exactly after the requested simple name plus ".dll" is
                    // considered.
                    return Assembly.LoadFrom(expectedPath);
                }
            }

			// x. Let the CLR try its default probing (likely to fail). 
            // This provides a baseline for other mods, but the order in which mods
            // get called isn't defined and isn't static in VintageStory's mod loader.
            return null;
        }
    }
}
