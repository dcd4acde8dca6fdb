// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>Knows, per chunk, the support beams that have an end in it (a beam is listed in the chunk of each end).</summary>
    public class ModSystemSupportBeamPlacer : ModSystem
    {
        readonly Dictionary<Vec3i, SupportBeamsData> byChunk = new Dictionary<Vec3i, SupportBeamsData>();

        static Vec3i ChunkOf(double x, double y, double z)
        {
            int size = GlobalConstants.ChunkSize;
            return new Vec3i((int)System.Math.Floor(x / size), (int)System.Math.Floor(y / size), (int)System.Math.Floor(z / size));
        }

        /// <summary>The beams of the chunk holding pos, or null when none was ever placed there.</summary>
        /// <summary>Beam meshes are not made by the stand-in (no rendering), so there are none.</summary>
        public Vintagestory.API.Client.MeshData[] getOrCreateBeamMeshes(Vintagestory.API.Common.Block block, bool isRope, Vintagestory.API.Client.ITexPositionSource texSource, string texSourceKey) => null;

        public static Vintagestory.API.Client.MeshData generateMesh(Vec3f start, Vec3f end, BlockFacing facing, Vintagestory.API.Client.MeshData[] origMeshes) => null;

        public SupportBeamsData GetSbData(BlockPos pos) => byChunk.TryGetValue(ChunkOf(pos.X, pos.InternalY, pos.Z), out var data) ? data : null;

        public void OnBeamAdded(Vec3d start, Vec3d end)
        {
            foreach (var chunk in new[] { ChunkOf(start.X, start.Y, start.Z), ChunkOf(end.X, end.Y, end.Z) })
            {
                if (!byChunk.TryGetValue(chunk, out var data)) byChunk[chunk] = data = new SupportBeamsData();
                data.Beams.Add(new StartEnd { Start = start.Clone(), End = end.Clone() });
            }
        }

        public void OnBeamRemoved(Vec3d start, Vec3d end)
        {
            var pair = new StartEnd { Start = start, End = end };
            foreach (var chunk in new[] { ChunkOf(start.X, start.Y, start.Z), ChunkOf(end.X, end.Y, end.Z) })
            {
                if (byChunk.TryGetValue(chunk, out var data)) data.Beams.Remove(pair);
            }
        }
    }
}
