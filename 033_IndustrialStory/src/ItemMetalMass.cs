using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.GameContent;

namespace IndustrialStory
{
    /// <summary>
    /// A spongy mass of metal and slag from the pit furnace ("metalmass-{metal}"). Placed hot on an
    /// anvil it becomes a work item whose core is metal and whose shell is slag, to be hammered out
    /// like a bloom; MetalMassAnvilRenderPatch draws it.
    /// </summary>
    public class ItemMetalMass : Item, IAnvilWorkable
    {
        public int GetRequiredAnvilTier(ItemStack stack)
            => stack.Collectible.Attributes?["requiresAnvilTier"].AsInt(1) ?? 1;

        public List<SmithingRecipe> GetMatchingRecipes(ItemStack stack)
        {
            // The mass is worked into the recipes of its metal's ingot.
            var ingot = GetBaseMaterial(stack);
            return api.GetSmithingRecipes()
                .Where(r => r.Ingredient.SatisfiesAsIngredient(ingot, false))
                .OrderBy(r => r.Output.ResolvedItemstack.Collectible.Code)
                .ToList();
        }

        public bool CanWork(ItemStack stack)
        {
            float temp = stack.Collectible.GetTemperature(api.World, stack);
            float meltingPoint = stack.Collectible.GetMeltingPoint(api.World, null, new DummySlot(stack));
            if (stack.Collectible.Attributes?["workableTemperature"].Exists ?? false)
                return stack.Collectible.Attributes["workableTemperature"].AsFloat(meltingPoint / 2) <= temp;
            return temp >= meltingPoint / 2;
        }

        public ItemStack TryPlaceOn(ItemStack stack, BlockEntityAnvil beAnvil)
        {
            if (!CanWork(stack)) return null;
            // A mass starts a work item of its own; it cannot be added to one.
            if (beAnvil.WorkItemStack != null)
            {
                if (api.Side == EnumAppSide.Client)
                    (api as ICoreClientAPI).TriggerIngameError(this, "notequal", Lang.Get("Must be the same material to add voxels"));
                return null;
            }

            if (stack.Attributes.HasAttribute("voxels"))
            {
                beAnvil.Voxels = BlockEntityAnvil.deserializeVoxels(stack.Attributes.GetBytes("voxels"));
                beAnvil.SelectedRecipeId = stack.Attributes.GetInt("selectedRecipeId");
            }
            else
            {
                beAnvil.Voxels = CreateMassVoxels();
            }

            ItemStack placed = stack.Clone();
            placed.StackSize = 1;
            placed.Collectible.SetTemperature(api.World, placed, stack.Collectible.GetTemperature(api.World, stack), true);
            return placed;
        }

        /// <summary>
        /// A 6x3x6 lump in the middle of the anvil (x and z 5..10, y 0..2): its outer shell is slag
        /// and the 4x1x4 core on the middle layer is metal.
        /// </summary>
        internal static byte[,,] CreateMassVoxels()
        {
            var voxels = new byte[16, 6, 16];
            for (int x = 5; x <= 10; x++)
                for (int y = 0; y <= 2; y++)
                    for (int z = 5; z <= 10; z++)
                    {
                        bool core = y == 1 && x >= 6 && x <= 9 && z >= 6 && z <= 9;
                        voxels[x, y, z] = (byte)(core ? EnumVoxelMaterial.Metal : EnumVoxelMaterial.Slag);
                    }
            return voxels;
        }

        /// <summary>The ingot of the mass's metal ("game:ingot-{metal}"), or the mass itself when unknown.</summary>
        public ItemStack GetBaseMaterial(ItemStack stack)
        {
            string metal = Variant.TryGetValue("metal", out var m) ? m : "copper";
            var ingot = api.World.GetItem(new AssetLocation("game:ingot-" + metal));
            return ingot != null ? new ItemStack(ingot) : stack;
        }

        public EnumHelveWorkableMode GetHelveWorkableMode(ItemStack stack, BlockEntityAnvil beAnvil)
            => EnumHelveWorkableMode.TestSufficientVoxelsWorkable;
    }
}
