using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace IndustrialStory
{
    public partial class BlockEntityRoastingHeap
    {
        /// <summary>
        /// Lays the roasting stacks on top of the pile: up to <see cref="MaxRoastables"/> items in a
        /// 4x3 grid at half size, turned with the pile and drawn with their own textures.
        /// </summary>
        private void AddItemMeshes(ITerrainMeshPool mesher)
        {
            for (int i = 0; i < roastables.Count && i < MaxRoastables; i++)
            {
                ItemStack stack = roastables[i];
                CollectibleObject obj = stack?.Collectible;
                if (obj == null) continue;

                AssetLocation shapeLoc = (obj is Item item ? item.Shape : (obj as Block)?.Shape)?.Base;
                if (shapeLoc == null) continue;
                Shape shape = Shape.TryGet(capi, shapeLoc.Clone().WithPathPrefixOnce("shapes/").WithPathAppendixOnce(".json"));
                if (shape == null) continue;

                capi.Tesselator.TesselateShape("roastingheap-item", shape, out MeshData mesh,
                    new DisplayItemTextureSource(capi, obj, shape));
                if (mesh == null) continue;

                // Column 0..3 and row 0..2, centred in the block, resting on the pile's top.
                float x = (i % 4 - 1.5f) * 0.2f;
                float z = (i / 4 - 1f) * 0.25f;
                mesh.Scale(new Vec3f(0.5f, 0f, 0.5f), 0.5f, 0.5f, 0.5f);
                mesh.Translate(x, PileTopY, z);
                if (meshAngle != 0f) mesh.Rotate(CenterOrigin, 0f, meshAngle, 0f);
                mesher.AddMeshData(mesh, 1);
            }
        }
    }
}
