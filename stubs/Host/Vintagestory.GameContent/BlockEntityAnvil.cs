// Stand-in for the host game's API.
using System.IO;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>An anvil: a work item (16x6x16 voxels) placed from an IAnvilWorkable stack and worked by hammer
    /// hits. The stand-in places work and hands it back; it does not carry out hammer strokes.</summary>
    public class BlockEntityAnvil : BlockEntity
    {
        public byte[,,] Voxels = new byte[16, 6, 16];
        public ItemStack WorkItemStack;
        public int SelectedRecipeId = -1;

        /// <summary>The tier of the anvil's own metal (from its block's "tier" attribute, else 1).</summary>
        public int OwnMetalTier => Block?.Attributes?["tier"].AsInt(1) ?? 1;

        /// <summary>A hammer strike on a voxel of the work item: a slag voxel is knocked off (the stand-in carries out
        /// no other strokes).</summary>
        public virtual void OnUseOver(IPlayer byPlayer, Vec3i voxelPos, BlockSelection blockSel)
        {
            var slot = byPlayer.InventoryManager.ActiveHotbarSlot;
            if (WorkItemStack == null || voxelPos == null || slot.Itemstack?.Collectible.GetTool(slot) != EnumTool.Hammer) return;
            if (voxelPos.X < 0 || voxelPos.X >= 16 || voxelPos.Y < 0 || voxelPos.Y >= 6 || voxelPos.Z < 0 || voxelPos.Z >= 16) return;
            if (Voxels[voxelPos.X, voxelPos.Y, voxelPos.Z] != (byte)EnumVoxelMaterial.Slag) return;
            Voxels[voxelPos.X, voxelPos.Y, voxelPos.Z] = (byte)EnumVoxelMaterial.Empty;
            MarkDirty();
        }

        /// <summary>Right click: takes the work item back when holding nothing, else places a workable stack.</summary>
        public virtual bool OnPlayerInteract(IPlayer byPlayer)
        {
            var slot = byPlayer.InventoryManager.ActiveHotbarSlot;
            if (slot.Empty)
            {
                if (WorkItemStack == null) return false;
                var stack = WorkItemStack.Clone();
                stack.Attributes.SetBytes("voxels", serializeVoxels(Voxels));
                stack.Attributes.SetInt("selectedRecipeId", SelectedRecipeId);
                if (!byPlayer.InventoryManager.TryGiveItemstack(stack)) Api.World.SpawnItemEntity(stack, Pos.ToVec3d().Add(0.5, 1, 0.5));
                clearWorkSpace();
                MarkDirty();
                return true;
            }
            if (slot.Itemstack.Collectible is IAnvilWorkable workable)
            {
                var placed = workable.TryPlaceOn(slot.Itemstack, this);
                if (placed == null) return false;
                if (WorkItemStack == null) OpenDialog(placed);
                WorkItemStack = placed;
                slot.TakeOut(1);
                slot.MarkDirty();
                MarkDirty();
                return true;
            }
            return false;
        }

        /// <summary>Offers the recipes for a new work item; the stand-in selects the first, if any.</summary>
        public void OpenDialog(ItemStack ingredient)
        {
            var recipes = (ingredient.Collectible as IAnvilWorkable)?.GetMatchingRecipes(ingredient);
            if (recipes != null && recipes.Count > 0) SelectedRecipeId = recipes[0].RecipeId;
        }

        void clearWorkSpace()
        {
            WorkItemStack = null;
            Voxels = new byte[16, 6, 16];
            SelectedRecipeId = -1;
        }

        public static byte[] serializeVoxels(byte[,,] voxels)
        {
            var data = new byte[16 * 6 * 16];
            int i = 0;
            for (int x = 0; x < 16; x++) for (int y = 0; y < 6; y++) for (int z = 0; z < 16; z++) data[i++] = voxels[x, y, z];
            return data;
        }

        public static byte[,,] deserializeVoxels(byte[] data)
        {
            var voxels = new byte[16, 6, 16];
            if (data == null || data.Length < 16 * 6 * 16) throw new InvalidDataException("voxel data too short");
            int i = 0;
            for (int x = 0; x < 16; x++) for (int y = 0; y < 6; y++) for (int z = 0; z < 16; z++) voxels[x, y, z] = data[i++];
            return voxels;
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetItemstack("workItemStack", WorkItemStack);
            tree.SetBytes("voxels", serializeVoxels(Voxels));
            tree.SetInt("selectedRecipeId", SelectedRecipeId);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            WorkItemStack = tree.GetItemstack("workItemStack");
            WorkItemStack?.ResolveBlockOrItem(worldForResolving);
            var data = tree.GetBytes("voxels");
            if (data != null) Voxels = deserializeVoxels(data);
            SelectedRecipeId = tree.GetInt("selectedRecipeId", -1);
        }
    }
}
