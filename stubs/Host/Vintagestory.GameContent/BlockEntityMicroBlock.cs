// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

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
        public static MeshData CreateMesh(ICoreClientAPI capi, List<uint> voxelCuboids, int[] blockIds, int[] decorIds = null, BlockPos posForRnd = null, uint[] extraCuboids = null)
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

        /// <summary>One box per voxel cuboid, in block units.</summary>
        public virtual Cuboidf[] GetSelectionBoxes(IBlockAccessor world, BlockPos pos, IPlayer forPlayer = null)
        {
            var box = new CuboidWithMaterial();
            return VoxelCuboids.Select(v => { FromUint(v, box); return new Cuboidf(box.X1 / 16f, box.Y1 / 16f, box.Z1 / 16f, box.X2 / 16f, box.Y2 / 16f, box.Z2 / 16f); }).ToArray();
        }

        public Cuboidf[] GetCollisionBoxes(IBlockAccessor world, BlockPos pos) => GetSelectionBoxes(world, pos);

        /// <summary>The mesh last made (null once marked dirty).</summary>
        public MeshData Mesh;
        /// <summary>Per face: whether the voxels cover (nearly) all of it; kept up to date by RebuildCuboidList.</summary>
        public bool[] sideAlmostSolid = new bool[6];
        /// <summary>The share of the block's volume the voxels fill (0..1).</summary>
        public float VolumeRel;
        /// <summary>How many voxels of each material are left to place (null: not counted).</summary>
        public List<int> AvailMaterialQuantities;

        /// <summary>The voxel grid: the material index of each voxel, 255 where empty.</summary>
        public byte[,,] ToGrid()
        {
            var grid = new byte[16, 16, 16];
            foreach (var i in Enumerable.Range(0, 4096)) grid[i & 15, i >> 4 & 15, i >> 8] = 255;
            var box = new CuboidWithMaterial();
            foreach (var v in VoxelCuboids)
            {
                FromUint(v, box);
                for (int x = box.X1; x < box.X2; x++) for (int y = box.Y1; y < box.Y2; y++) for (int z = box.Z1; z < box.Z2; z++) grid[x, y, z] = box.Material;
            }
            return grid;
        }

        /// <summary>Sets the voxel boxes from a grid: one box per run of equal voxels along x.</summary>
        public void FromGrid(byte[,,] grid)
        {
            VoxelCuboids.Clear();
            for (int y = 0; y < 16; y++) for (int z = 0; z < 16; z++)
                for (int x = 0; x < 16;)
                {
                    byte m = grid[x, y, z];
                    int x2 = x + 1;
                    while (x2 < 16 && grid[x2, y, z] == m) x2++;
                    if (m != 255) VoxelCuboids.Add(ToUint(x, y, z, x2, y + 1, z + 1, m));
                    x = x2;
                }
            RebuildCuboidList();
        }

        /// <summary>Fills (add) or empties a cube of size voxels at the position; true when a voxel changed.</summary>
        public bool SetVoxel(Vec3i voxelPos, bool add, byte materialIndex, int size)
        {
            var grid = ToGrid();
            bool changed = false;
            for (int x = voxelPos.X; x < voxelPos.X + size; x++) for (int y = voxelPos.Y; y < voxelPos.Y + size; y++) for (int z = voxelPos.Z; z < voxelPos.Z + size; z++)
            {
                if (x < 0 || y < 0 || z < 0 || x > 15 || y > 15 || z > 15) continue;
                byte m = add ? materialIndex : (byte)255;
                if (grid[x, y, z] != m) { grid[x, y, z] = m; changed = true; }
            }
            if (changed) FromGrid(grid);
            return changed;
        }

        /// <summary>Works out the filled volume and which faces are (nearly: 15/16 or more) covered.</summary>
        public void RebuildCuboidList()
        {
            var grid = ToGrid();
            int filled = 0;
            var faceCount = new int[6];
            for (int a = 0; a < 16; a++) for (int b = 0; b < 16; b++) for (int c = 0; c < 16; c++)
            {
                if (grid[a, b, c] != 255) filled++;
            }
            for (int a = 0; a < 16; a++) for (int b = 0; b < 16; b++)
            {
                // north (z=0), east (x=15), south (z=15), west (x=0), up (y=15), down (y=0)
                if (grid[a, b, 0] != 255) faceCount[BlockFacing.NORTH.Index]++;
                if (grid[15, a, b] != 255) faceCount[BlockFacing.EAST.Index]++;
                if (grid[a, b, 15] != 255) faceCount[BlockFacing.SOUTH.Index]++;
                if (grid[0, a, b] != 255) faceCount[BlockFacing.WEST.Index]++;
                if (grid[a, 15, b] != 255) faceCount[BlockFacing.UP.Index]++;
                if (grid[a, 0, b] != 255) faceCount[BlockFacing.DOWN.Index]++;
            }
            VolumeRel = filled / 4096f;
            for (int i = 0; i < 6; i++) sideAlmostSolid[i] = faceCount[i] >= 240;
        }

        /// <summary>The material's index in BlockIds, adding it when new; isFull when the palette can take no more.</summary>
        public int AddMaterial(Block block, out bool isFull, bool compactPalette = true)
        {
            int index = System.Array.IndexOf(BlockIds ?? new int[0], block.Id);
            if (index < 0)
            {
                BlockIds = (BlockIds ?? new int[0]).Append(block.Id).ToArray();
                AvailMaterialQuantities?.Add(0);
                index = BlockIds.Length - 1;
            }
            isFull = BlockIds.Length >= 255;
            return index;
        }

        public bool DisplacesLiquid() => sideAlmostSolid.All(s => s);
        public bool CanAttachBlockAt(BlockFacing blockFace, Cuboidi attachmentArea = null) => sideAlmostSolid[blockFace.Index];
        public bool DoEmitSideAo(int facing) => sideAlmostSolid[facing];
        /// <summary>Flags: one bit per face index; true when each of those faces is covered.</summary>
        public bool DoEmitSideAoByFlag(int flags) => Enumerable.Range(0, 6).All(i => (flags & (1 << i)) == 0 || sideAlmostSolid[i]);
        /// <summary>The strongest light absorption of the materials, in proportion to the filled volume.</summary>
        public int GetLightAbsorption() => (int)(VolumeRel * (BlockIds ?? new int[0]).Select(id => Api?.World.GetBlock(id)?.LightAbsorption ?? 0).DefaultIfEmpty(0).Max());

        public virtual void MarkMeshDirty() => Mesh = null;
        public MeshData GenMesh() => Mesh = CreateMesh(Api as ICoreClientAPI, VoxelCuboids, BlockIds);
        /// <summary>The breaking decal's mesh: the voxel boxes.</summary>
        public MeshData CreateDecalMesh(ITexPositionSource decalTexSource) => CreateMesh(Api as ICoreClientAPI, VoxelCuboids, BlockIds);

        /// <summary>Has the six neighbouring blocks redrawn (their faces against this block may change).</summary>
        public static void UpdateNeighbors(BlockEntity be)
        {
            foreach (var face in BlockFacing.ALLFACES) be.Api.World.BlockAccessor.MarkBlockDirty(be.Pos.AddCopy(face));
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
            RebuildCuboidList();
        }
    }

    /// <summary>A chiselled block.</summary>
    public class BlockEntityChisel : BlockEntityMicroBlock
    {
        /// <summary>Set: chiselled blocks are in detailing mode whatever the player holds.</summary>
        public static bool ForceDetailingMode;
        /// <summary>The material the player adds voxels of (index into BlockIds).</summary>
        public byte nowmaterialIndex;
        /// <summary>The chisel size the voxel selection boxes were made for.</summary>
        public int prevSize;
        /// <summary>Client: one box per occupied cell of the chisel size (null: to be made).</summary>
        public Cuboidf[] selectionBoxesVoxels;

        /// <summary>Client: the player may aim at single voxels (holding a chisel, or forced).</summary>
        public bool DetailingMode => ForceDetailingMode || (Api?.World as IClientWorldAccessor)?.Player?.InventoryManager?.ActiveHotbarSlot?.Itemstack?.Collectible is ItemChisel;

        /// <summary>The chisel mode of the player's held tool: its tool mode picks the size 1, 2, 4 or 8.</summary>
        public ChiselMode GetChiselModeData(IPlayer player)
        {
            var slot = player?.InventoryManager?.ActiveHotbarSlot;
            int mode = slot?.Itemstack?.Collectible?.GetToolMode(slot, player, null) ?? 0;
            return new ChiselMode { ChiselSize = 1 << GameMath.Clamp(mode, 0, 3) };
        }

        public int GetChiselSize(IPlayer player) => GetChiselModeData(player).ChiselSize;

        public void GenerateSelectionVoxelBoxes(IPlayer byPlayer)
        {
            int size = GetChiselSize(byPlayer);
            var grid = ToGrid();
            var boxes = new List<Cuboidf>();
            for (int x = 0; x < 16; x += size) for (int y = 0; y < 16; y += size) for (int z = 0; z < 16; z += size)
            {
                bool any = false;
                for (int dx = 0; dx < size && !any; dx++) for (int dy = 0; dy < size && !any; dy++) for (int dz = 0; dz < size && !any; dz++) any = grid[x + dx, y + dy, z + dz] != 255;
                if (any) boxes.Add(new Cuboidf(x / 16f, y / 16f, z / 16f, (x + size) / 16f, (y + size) / 16f, (z + size) / 16f));
            }
            selectionBoxesVoxels = boxes.ToArray();
        }

        /// <summary>The voxel selection boxes are made anew from the voxels read.</summary>
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            selectionBoxesVoxels = null;
        }

        public void RegenSelectionBoxes(IWorldAccessor worldForResolve, IPlayer byPlayer)
        {
            if (worldForResolve?.Side == EnumAppSide.Client) GenerateSelectionVoxelBoxes(byPlayer);
        }

        /// <summary>Client: tells the server of one voxel edit (packet 1010: x, y, z, isBreak, face index, material index).</summary>
        public void SendUseOverPacket(Vec3i voxelPos, BlockFacing facing, bool isBreak)
        {
            using var ms = new System.IO.MemoryStream();
            using (var w = new System.IO.BinaryWriter(ms))
            {
                w.Write(voxelPos.X); w.Write(voxelPos.Y); w.Write(voxelPos.Z);
                w.Write(isBreak);
                w.Write((short)facing.Index);
                w.Write(nowmaterialIndex);
            }
            (Api as ICoreClientAPI)?.Network.SendBlockEntityPacket(Pos, 1010, ms.ToArray());
        }
    }

    /// <summary>How a chisel edits voxels: a cube of ChiselSize voxels at a time.</summary>
    public class ChiselMode
    {
        public int ChiselSize = 1;

        /// <summary>Breaking empties the cube at the voxel; adding fills the cube beside it on the aimed face. True when a voxel changed.</summary>
        public virtual bool Apply(BlockEntityChisel chiselEntity, IPlayer byPlayer, Vec3i voxelPos, BlockFacing facing, bool isBreak, byte currentMaterialIndex)
        {
            var pos = isBreak ? voxelPos : new Vec3i(voxelPos.X + facing.Normali.X * ChiselSize, voxelPos.Y + facing.Normali.Y * ChiselSize, voxelPos.Z + facing.Normali.Z * ChiselSize);
            return chiselEntity.SetVoxel(pos, !isBreak, currentMaterialIndex, ChiselSize);
        }
    }
}
