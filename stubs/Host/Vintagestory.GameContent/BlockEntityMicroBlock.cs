// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>
    /// A block made of voxel boxes: each box is packed in a uint (4 bits each for x1, y1, z1, x2-1, y2-1, z2-1 and
    /// 8 bits for the material index into BlockIds); the stack/tree keeps "materials" (block ids) and "cuboids".
    /// </summary>
    public class BlockEntityMicroBlock : BlockEntity
    {
        public int[] BlockIds = new int[0];
        public List<uint> VoxelCuboids = new List<uint>();
        /// <summary>The name the chiseller gave the block.</summary>
        public string BlockName = "";

        public static uint ToUint(int minx, int miny, int minz, int maxx, int maxy, int maxz, int material)
            => (uint)(minx & 15) | (uint)(miny & 15) << 4 | (uint)(minz & 15) << 8
             | (uint)((maxx - 1) & 15) << 12 | (uint)((maxy - 1) & 15) << 16 | (uint)((maxz - 1) & 15) << 20
             | (uint)(material & 255) << 24;

        public static void FromUint(uint val, CuboidWithMaterial tocuboid)
        {
            tocuboid.X1 = (int)(val & 15);
            tocuboid.Y1 = (int)(val >> 4 & 15);
            tocuboid.Z1 = (int)(val >> 8 & 15);
            tocuboid.X2 = (int)(val >> 12 & 15) + 1;
            tocuboid.Y2 = (int)(val >> 16 & 15) + 1;
            tocuboid.Z2 = (int)(val >> 20 & 15) + 1;
            tocuboid.Material = (byte)(val >> 24);
        }

        /// <summary>The block ids of the materials kept in the tree (those of unknown blocks left out).</summary>
        public static int[] MaterialIdsFromAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            var ids = (tree?["materials"] as IntArrayAttribute)?.value ?? new int[0];
            return ids.Where(id => worldAccessForResolve.GetBlock(id) != null).ToArray();
        }

        /// <summary>The corners (bit 0: x, 1: y, 2: z at the far side) of a box's six faces, two triangles each.</summary>
        static readonly int[] boxIndices = { 0, 2, 6, 0, 6, 4, 1, 5, 7, 1, 7, 3, 0, 4, 5, 0, 5, 1, 2, 3, 7, 2, 7, 6, 0, 1, 3, 0, 3, 2, 4, 6, 7, 4, 7, 5 };

        /// <summary>The mesh of the voxel boxes (and the extra ones): a white box of 8 corners and 12 triangles each, in block units.</summary>
        public static MeshData CreateMesh(ICoreClientAPI capi, List<uint> voxelCuboids, int[] blockIds, int[] decorIds = null, Vintagestory.API.MathTools.BlockPos posForRnd = null, uint[] extraCuboids = null)
        {
            var mesh = new MeshData { Rgba = new byte[0] };
            var box = new CuboidWithMaterial();
            foreach (var val in voxelCuboids.Concat(extraCuboids ?? new uint[0]))
            {
                FromUint(val, box);
                int first = mesh.VerticesCount;
                for (int i = 0; i < 8; i++) mesh.AddVertexSkipTex(((i & 1) == 0 ? box.X1 : box.X2) / 16f, ((i & 2) == 0 ? box.Y1 : box.Y2) / 16f, ((i & 4) == 0 ? box.Z1 : box.Z2) / 16f);
                foreach (var c in boxIndices) mesh.AddIndex(first + c);
            }
            return mesh;
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree["materials"] = new IntArrayAttribute(BlockIds);
            tree["cuboids"] = new IntArrayAttribute(VoxelCuboids.Select(v => (int)v).ToArray());
            tree.SetString("blockName", BlockName);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            BlockIds = (tree["materials"] as IntArrayAttribute)?.value ?? new int[0];
            VoxelCuboids = new List<uint>((tree["cuboids"] as IntArrayAttribute)?.AsUint ?? new uint[0]);
            BlockName = tree.GetString("blockName", "");
        }
    }

    /// <summary>A chiselled block.</summary>
    public class BlockEntityChisel : BlockEntityMicroBlock
    {
    }
}
