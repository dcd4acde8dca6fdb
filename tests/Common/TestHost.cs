using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Vintagestory.API.MathTools;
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

        /// <summary>The player moves: its eye stands at the eye point (on the client and the server), looking at the target; one frame
        /// passes, in which the host picks what the aim reaches.</summary>
        public static void Aim(GameHost host, Vec3d target, Vec3d eye)
        {
            var uid = host.Client.WorldImpl.Player.PlayerUID;
            foreach (var entity in new[] { host.Client.WorldImpl.Player.Entity, host.Server.WorldImpl.PlayerByUid(uid).Entity })
                foreach (var pos in new[] { entity.Pos, entity.ServerPos })
                {
                    pos.SetPos(eye.X, eye.Y - entity.LocalEyePos.Y, eye.Z);
                    double dx = target.X - eye.X, dy = target.Y - eye.Y, dz = target.Z - eye.Z;
                    pos.Pitch = (float)Math.Atan2(dy, Math.Sqrt(dx * dx + dz * dz));
                    pos.Yaw = (float)Math.Atan2(-dx, -dz);
                }
            host.Tick(host.FrameMs);
        }

        /// <summary>The player looks at the centre of the block's face from two blocks in front of it.</summary>
        public static void Aim(GameHost host, BlockPos at, BlockFacing face)
            => Aim(host, at.ToCenter().Add(face.Normald.Mul(0.5)), at.ToCenter().Add(face.Normald.Mul(2.5)));
    }
}
