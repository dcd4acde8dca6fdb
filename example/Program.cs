using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using HarmonyLib;
using Vintagestory.Common;

namespace Example
{
    /// <summary>
    /// The host's part: loads the outside plug-in stand-ins and every built part, starts their ModSystems on the
    /// stand-in server and client, prints what each started and registered, then runs each input line as a chat
    /// command ("/cmd" on the server as an admin player, ".cmd" on the client). Arguments name parts to start alone.
    /// </summary>
    public static class Program
    {
        static string SourceFile([CallerFilePath] string path = null) => path;

        public static int Main(string[] args)
        {
            string root = AppContext.BaseDirectory;
            while (root != null && !File.Exists(Path.Combine(root, "parts.props"))) root = Path.GetDirectoryName(root);
            root ??= Path.GetDirectoryName(Path.GetDirectoryName(SourceFile()));

            using var host = new GameHost();
            var stubFolders = Directory.GetDirectories(Path.Combine(root, "stubs")).Where(d => File.Exists(Path.Combine(d, "modinfo.json")));
            var partFolders = Directory.GetDirectories(root).Where(d => char.IsDigit(Path.GetFileName(d)[0]) && (args.Length == 0 || args.Contains(Path.GetFileName(d))));
            foreach (var folder in stubFolders.Concat(partFolders).OrderBy(d => d.Contains("stubs") ? 0 : 1).ThenBy(d => d, StringComparer.Ordinal))
            {
                var dll = Path.Combine(AppContext.BaseDirectory, Path.GetFileName(folder) + ".dll");
                if (!File.Exists(dll)) continue;
                host.AddMod(Assembly.LoadFrom(dll), folder);
            }

            host.Start();
            host.Join("Player");
            foreach (var mod in host.Mods)
            {
                Console.WriteLine($"== {Path.GetFileName(mod.Folder)} ({mod.Info.ModID})");
                foreach (var line in mod.Report) Console.WriteLine("   " + line);
            }
            foreach (var e in host.Errors) Console.WriteLine("FAILED host event: " + e.Message);
            Console.WriteLine("== Harmony patches");
            foreach (var method in Harmony.GetAllPatchedMethods().ToList())
            {
                var info = Harmony.GetPatchInfo(method);
                Console.WriteLine($"   {method.DeclaringType?.FullName}.{method.Name} by {string.Join(", ", info.Owners)}");
            }

            string input;
            while ((input = Console.ReadLine()) != null)
            {
                if (input.Trim().Length == 0) continue;
                Console.WriteLine("> " + input);
                try { Console.WriteLine(host.RunLine(input)); host.Tick(host.FrameMs); }
                catch (Exception e) { Console.WriteLine("FAILED: " + e); }
            }
            return 0;
        }
    }
}
