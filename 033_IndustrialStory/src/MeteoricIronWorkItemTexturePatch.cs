/*
 * Replaces the work-item mesh for meteoric iron pieces, drawn bars and layers with a voxel mesh
 * built here. The prefix builds the mesh and skips the vanilla GenMesh. Two template cubes are
 * prepared: one textured with the "meteoriciron" texture of the ingotpile block, the other with
 * the "ironbloom" texture of anvil-copper. Every non-empty voxel in a 16×6×16 grid positions a
 * copy of one template and appends it to the result. Metal voxels get the iron texture and custom
 * byte 0, while every other material gets the bloom texture and a distance-based byte.
 */
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace IndustrialStory
{
    [HarmonyPatch(typeof(ItemWorkItem), nameof(ItemWorkItem.GenMesh),
        new[] { typeof(ICoreClientAPI), typeof(ItemStack), typeof(byte[,,]) })]
    public static class MeteoricIronWorkItemTexturePatch
    {
        // Other collectibles return true so the vanilla mesh generation runs.
        public static bool Prefix(ICoreClientAPI capi, ItemStack workitemStack, byte[,,] voxels,
            ref MeshData __result)
        {
            var collectible = workitemStack?.Collectible;
            if (collectible is not (ItemMeteoricIronPiece or ItemMeteoricIronDrawn or ItemMeteoricIronLayer))
                return true;

            __result = GenMeshMeteoric(capi, voxels);
            return false;
        }

        private static MeshData GenMeshMeteoric(ICoreClientAPI capi, byte[,,] voxels)
        {
            // Starts with room for 24 vertices and 36 indices; AddMeshData appends every voxel
            // cube into it.
            var mesh = new MeshData(24, 36);
            // One normalized byte per vertex; Count and Values reflect zero vertices at this point
            // because nothing has been added yet.
            mesh.CustomBytes = new CustomMeshDataPartByte()
            {
                Conversion = DataConversion.NormalizedFloat,
                Count = mesh.VerticesCount,
                InterleaveSizes = new int[]{1},
                Instanced = false,
                InterleaveOffsets = new int[1],
                InterleaveStride = 1,
                Values = new byte[mesh.VerticesCount],
            };

            // Atlas positions are looked up by block code and texture key, giving the corner
            // offsets that the UV remapping adds below.
            var ironPosition =
                capi.BlockTextureAtlas.GetPosition(capi.World.GetBlock(new AssetLocation("ingotpile")),
                    "meteoriciron");
            var bloomPosition =
                capi.BlockTextureAtlas.GetPosition(capi.World.GetBlock(new AssetLocation("anvil-copper")),
                    "ironbloom");

            // Voxel meshes
            var mesh1 = CubeMeshUtil.GetCubeOnlyScaleXyz(1 / 32f, 1 / 32f, new Vec3f(1 / 32f, 1 / 32f, 1 / 32f));
            // Sets up per-face data on the template cube before the texture ids and colours are
            // assigned.
            CubeMeshUtil.SetXyzFacesAndPacketNormals(mesh1);
            mesh1.CustomBytes = new CustomMeshDataPartByte() { Conversion = DataConversion.NormalizedFloat };
            mesh1.CustomBytes.Count = mesh1.VerticesCount;
            mesh1.CustomBytes.Values = new byte[mesh1.VerticesCount];
            // One texture id is added for each of the six cube faces.
            for (int generation = 0; generation < 6; generation++) mesh1.AddTextureId(ironPosition.atlasTextureId);
            mesh1.XyzFaces = (byte[])CubeMeshUtil.CubeFaceIndices.Clone();
            mesh1.XyzFacesCount = 6;
            // Vertex colour is white so the atlas texture is not tinted.
            mesh1.Rgba.Fill((byte)255);
            // Cloning before the UV remap gives the bloom template the same geometry but its own
            // UV array.
            var mesh2 = mesh1.Clone();
            // Odd UV entries are V and even ones are U; each is scaled by 32/16 = 2, divided by
            // the atlas height or width and offset to its texture's atlas corner.
            for (int generation = 0; generation < mesh1.Uv.Length; generation++)
            {
                if (generation % 2 > 0)
                {
                    // y
                    mesh1.Uv[generation] = ironPosition.y1 + mesh1.Uv[generation] * (32f / 16f) /
                        capi.BlockTextureAtlas.Size.Height;
                    mesh2.Uv[generation] = bloomPosition.y1 + mesh2.Uv[generation] * (32f / 16f) /
                        capi.BlockTextureAtlas.Size.Height;
                }
                else
                {
                    // x
                    mesh1.Uv[generation] = ironPosition.x1 + mesh1.Uv[generation] * (32f / 16f) /
                        capi.BlockTextureAtlas.Size.Width;
                    mesh2.Uv[generation] = bloomPosition.x1 + mesh2.Uv[generation] * (32f / 16f) /
                        capi.BlockTextureAtlas.Size.Width;
                }
            }

            // These working copies are overwritten per voxel, while mesh1 and mesh2 keep the
            // untouched template coordinates.
            var structureMesh = mesh1.Clone(); // For metal-ish pieces
            var structureMesh2 = mesh2.Clone(); // For failed pieces
            // X and Z run 0 to 15 and Y 0 to 5, so the voxel array must have at least those
            // dimensions.
            for (int chunkX = 0; chunkX < 16; chunkX++)
            {
                for (int chunkY = 0; chunkY < 6; chunkY++)
                {
                    for (int chunkZ = 0; chunkZ < 16; chunkZ++)
                    {
                        var material = (EnumVoxelMaterial)voxels[chunkX, chunkY, chunkZ];
                        if (material == EnumVoxelMaterial.Empty) continue;
                        float axisX = chunkX / 16f;
                        // Y is lifted by 10/16 of a block, so chunkY = 2 places the voxel at
                        // 12/16.
                        float axisY = 10f / 16 + chunkY / 16f;
                        float axisZ = chunkZ / 16f;
                        // Only Metal uses the iron template; any other non-empty material uses the
                        // bloom template.
                        var layerMesh = material == EnumVoxelMaterial.Metal ? mesh1 : mesh2;
                        var layerStructureMesh = material == EnumVoxelMaterial.Metal ?
                            structureMesh : structureMesh2;
                        // Each vertex is the template vertex shifted by the voxel's offset;
                        // reading from the template each time keeps offsets from accumulating.
                        for (int generation = 0; generation < layerMesh.xyz.Length; generation += 3)
                        {
                            layerStructureMesh.xyz[generation + 0] = axisX + layerMesh.xyz[generation + 0];
                            layerStructureMesh.xyz[generation + 1] = axisY + layerMesh.xyz[generation + 1];
                            layerStructureMesh.xyz[generation + 2] = axisZ + layerMesh.xyz[generation + 2];
                        }
                        // Both the X and the Y texture offsets are divided by the atlas width,
                        // including texPosY.
                        float subpixelpaddingx = 32f / capi.BlockTextureAtlas.Size.Width;
                        float texPosX = axisX * subpixelpaddingx;
                        float texPosY = axisY * 32f / capi.BlockTextureAtlas.Size.Width;
                        float texPosZ = axisZ * subpixelpaddingx;
                        // Wrapping with Mod keeps each shift inside [0, 32/width), so neighbouring
                        // voxels sample different parts of the texture. With width 1024 the range
                        // is 0 to 0.03125, and chunkX = 8 alone contributes 0.015625.
                        for (int generation = 0; generation < layerMesh.Uv.Length; generation += 2)
                        {
                            layerStructureMesh.Uv[generation + 0] =
                                layerMesh.Uv[generation + 0] + GameMath.Mod(texPosX + texPosY, subpixelpaddingx);
                            layerStructureMesh.Uv[generation + 1] = layerMesh.Uv[generation + 1] +
                                GameMath.Mod(texPosZ + texPosY, subpixelpaddingx);
                        }
                        // The byte is ten times the Manhattan distance from voxel (8, 2, 8),
                        // clamped to 100–250. For example, voxel (0, 0, 0) gives 10 × 18 = 180,
                        // and the centre gives 0, clamped to 100. Metal voxels always get 0.
                        for (int generation = 0;
                            generation < layerStructureMesh.CustomBytes.Values.Length; generation++)
                        {
                            byte value = (byte)GameMath.Clamp(10 *
                                (
                                    System.Math.Abs(chunkX - 8)
                                    + System.Math.Abs(chunkZ - 8)
                                    + System.Math.Abs(chunkY - 2)
                                )
                                , 100, 250);
                            layerStructureMesh.CustomBytes.Values[generation] =
                                material == EnumVoxelMaterial.Metal ? (byte)0 : value;
                        }
                        // The working copy's current state is appended here before the next voxel
                        // overwrites it.
                        mesh.AddMeshData(layerStructureMesh);
                    }
                }
            }

            // When every voxel is empty, the result has no geometry.
            return mesh;
        }
    }
}
