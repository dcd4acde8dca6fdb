using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Vintagestory.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Starts a part the way the start does: its stubs/ plug-ins it references, then the part, on a fresh GameHost.</summary>
    public static class TestHost
    {
        public static string RepoRoot
        {
            get
            {
                var dir = AppContext.BaseDirectory;
                while (dir != null && !File.Exists(Path.Combine(dir, "parts.props"))) dir = Path.GetDirectoryName(dir);
                return dir ?? Path.GetFullPath(Path.Combine(Path.GetDirectoryName(SourceFile()), "..", ".."));
            }
        }

        static string SourceFile([CallerFilePath] string path = null) => path;

        public static GameHost Start(Type anchor, string part, Action<GameHost> beforeStart = null)
        {
            var host = new GameHost();
            var asm = anchor.Assembly;
            foreach (var name in asm.GetReferencedAssemblies())
            {
                var stub = Path.Combine(RepoRoot, "stubs", name.Name);
                if (File.Exists(Path.Combine(stub, "modinfo.json"))) host.AddMod(Assembly.Load(name), stub);
            }
            host.AddMod(asm, Path.Combine(RepoRoot, part));
            beforeStart?.Invoke(host);
            host.Start();
            var errors = host.AllErrors.ToList();
            if (errors.Count > 0)
            {
                host.Dispose();
                throw new AggregateException("The part failed to start", errors);
            }
            return host;
        }
    }
}
