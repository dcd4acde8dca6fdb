/*
 * Lets drawn meteoric iron go on an empty anvil as one flat layer of voxels, seven wide and six
 * deep, which gives 42 voxels. It has no smithing recipes and the helve hammer cannot work it. The
 * placed copy is a single item that keeps the source's temperature.
 */
using System.Collections.Generic;
using Vintagestory.GameContent;
using Vintagestory.API.Common;

namespace IndustrialStory
{
    /// <summary>
    /// Drawn meteoric iron: placed on the anvil as a flat plate of voxels, with no smithing recipes of its own.
    /// </summary>
    public class ItemMeteoricIronDrawn : Item, IAnvilWorkable
    {
        /// <summary>
        /// The bounds are exclusive at the top: x runs from 4 to 10 and z from 5 to 10.
        /// </summary>
        const int X0 = 4;
        const int X1 = 11;
        const int Z0 = 5;
        const int Z1 = 11;

        public int GetRequiredAnvilTier(ItemStack stack)
        {
            // Tier 3 applies when the attribute is absent or the collectible has no attributes.
            return stack.Collectible.Attributes?["requiresAnvilTier"].AsInt(3) ?? 3;
        }

        public List<SmithingRecipe> GetMatchingRecipes(ItemStack stack)
        {
            return new List<SmithingRecipe>();
        }

        public bool CanWork(ItemStack stack)
        {
            float temp = stack.Collectible.GetTemperature(api.World, stack);
            float meltingPoint = stack.Collectible.GetMeltingPoint(api.World, null, new DummySlot(stack));
            // It can be worked at half its melting point or hotter, so a melting point of 1500
            // means 750 or above.
            return temp >= meltingPoint / 2;
        }

        public ItemStack TryPlaceOn(ItemStack stack, BlockEntityAnvil beAnvil)
        {
            // An anvil that already holds a work item refuses it, so nothing is layered onto
            // existing work.
            if (beAnvil.WorkItemStack != null) return null;

            // Replaces any previous grid with an empty 16x6x16 grid, then fills only the bottom
            // level.
            beAnvil.Voxels = new byte[16, 6, 16];
            for (int x = X0; x < X1; x++)
                for (int z = Z0; z < Z1; z++)
                    beAnvil.Voxels[x, 0, z] = 1;

            ItemStack placedStack = stack.Clone();
            placedStack.StackSize = 1;
            placedStack.Collectible.SetTemperature(api.World, placedStack, stack.Collectible.GetTemperature(api.World, stack), true);
            return placedStack;
        }

        public int VoxelCountForHandbook(ItemStack stack)
        {
            // (11-4)*(11-5) = 7*6 = 42, the same count that TryPlaceOn fills.
            return (X1 - X0) * (Z1 - Z0);
        }

        public ItemStack GetBaseMaterial(ItemStack stack)
        {
            return stack;
        }

        public EnumHelveWorkableMode GetHelveWorkableMode(ItemStack stack, BlockEntityAnvil beAnvil)
        {
            return EnumHelveWorkableMode.NotWorkable;
        }
    }
}
