/*
 * Anvil workpiece made of meteoric iron layers. Placing it on an empty anvil restores the voxels
 * and selected recipe saved on the stack, or else starts a fresh 7x3 layer. Placing it on an anvil
 * that already works a layer of this kind adds at most one voxel per column in the lowest two
 * levels. Matching smithing recipes are sorted by output code. A "workableTemperature" attribute
 * overrides the half-melting-point rule. The helve hammer can work it fully.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.GameContent;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace IndustrialStory
{
    /// <summary>
    /// A layer of meteoric iron for anvil work; further layers can be added on top (anvil tier 3 by default).
    /// </summary>
    public class ItemMeteoricIronLayer : Item, IAnvilWorkable
    {
        /// <summary>
        /// Exclusive upper bounds give x from 4 to 10 and z from 6 to 8, so 7*3 = 21 columns. This
        /// matches the handbook count of 21.
        /// </summary>
        const int X0 = 4;
        const int X1 = 11;
        const int Z0 = 6;
        const int Z1 = 9;

        public override string GetHeldItemName(ItemStack itemStack)
        {
            // A stack that carries saved voxels is named as partially worked.
            if (itemStack.Attributes.HasAttribute("voxels"))
            {
                return Lang.Get("Partially worked {0}", base.GetHeldItemName(itemStack));
            }
            return base.GetHeldItemName(itemStack);
        }

        public int GetRequiredAnvilTier(ItemStack stack)
        {
            return stack.Collectible.Attributes?["requiresAnvilTier"].AsInt(3) ?? 3;
        }

        public List<SmithingRecipe> GetMatchingRecipes(ItemStack stack)
        {
            // Keeps only recipes whose ingredient this stack satisfies, and orders them by output
            // code so the list comes out in a stable order.
            return (from r in ApiAdditions.GetSmithingRecipes(api)
                     where r.Ingredient.SatisfiesAsIngredient(stack)
                     orderby r.Output.ResolvedItemstack.Collectible.Code
                     select r).ToList();
        }

        public bool CanWork(ItemStack stack)
        {
            float temp = stack.Collectible.GetTemperature(api.World, stack);
            float meltingPoint = stack.Collectible.GetMeltingPoint(api.World, null, new DummySlot(stack));

            // When the attribute exists, its value replaces the half-melting-point threshold. A
            // value of 800 means the layer works at 800 or hotter.
            if ((stack.Collectible.Attributes?["workableTemperature"].Exists ?? false))
            {
                return stack.Collectible.Attributes["workableTemperature"].AsFloat(meltingPoint / 2) <= temp;
            }

            return temp >= meltingPoint / 2;
        }

        public ItemStack TryPlaceOn(ItemStack stack, BlockEntityAnvil beAnvil)
        {
            // A stack that is too cold is refused, and the anvil stays unchanged.
            if (!CanWork(stack)) return null;

            if (beAnvil.WorkItemStack == null)
            {
                if (stack.Attributes.HasAttribute("voxels"))
                {
                    try
                    {
                        // Restores the saved shape and recipe choice of a stack that was partly
                        // worked before.
                        beAnvil.Voxels = BlockEntityAnvil.deserializeVoxels(stack.Attributes.GetBytes("voxels"));
                        beAnvil.SelectedRecipeId = stack.Attributes.GetInt("selectedRecipeId");
                    }
                    catch (Exception)
                    {
                        // If the saved data cannot be read, a fresh single layer is used in its
                        // place.
                        CreateVoxelsFromLayer(ref beAnvil.Voxels);
                    }
                }
                else
                {
                    CreateVoxelsFromLayer(ref beAnvil.Voxels);
                }
            }
            else
            {
                // Only another layer of this same item class may be added to the work in progress.
                if (beAnvil.WorkItemStack.Collectible is ItemMeteoricIronLayer == false)
                {
                    if (api.Side == EnumAppSide.Client)
                    {
                        (api as ICoreClientAPI).TriggerIngameError(this, "notequal", Lang.Get("Must be the same material to add voxels"));
                    }
                    return null;
                }

                // Zero added means every column in the footprint is already filled two high, so
                // hammering must lower it first.
                if (AddVoxelsFromLayer(ref beAnvil.Voxels) == 0)
                {
                    if (api.Side == EnumAppSide.Client)
                    {
                        (api as ICoreClientAPI).TriggerIngameError(this, "requireshammering", Lang.Get("Try hammering down before adding additional voxels"));
                    }
                    return null;
                }
            }

            // The anvil gets a single item that keeps the source stack's temperature.
            ItemStack placedStack = stack.Clone();
            placedStack.StackSize = 1;
            placedStack.Collectible.SetTemperature(api.World, placedStack, stack.Collectible.GetTemperature(api.World, stack), true);
            return placedStack.Clone();
        }

        public virtual int VoxelCountForHandbook(ItemStack stack)
        {
            // This equals the 21 columns that CreateVoxelsFromLayer fills.
            return 21;
        }

        /// <summary>
        /// Creates a fresh voxel grid holding an initial layer (21 voxels).
        /// </summary>
        private void CreateVoxelsFromLayer(ref byte[,,] voxels)
        {
            // Throws away whatever grid the anvil had and starts from an all-empty 16x6x16 grid.
            voxels = new byte[16, 6, 16];
            for (int x = X0; x < X1; x++)
                for (int z = Z0; z < Z1; z++)
                    voxels[x, 0, z] = 1;
        }

        /// <summary>
        /// Adds an extra layer on top of existing voxels.
        /// </summary>
        private int AddVoxelsFromLayer(ref byte[,,] voxels)
        {
            // Counts the voxels placed, which is at most 21 per call.
            int added = 0;

            for (int x = X0; x < X1; x++)
            {
                for (int z = Z0; z < Z1; z++)
                {
                    // Looks only at levels 0 and 1 of each column. A column that is full at both
                    // levels gets nothing.
                    for (int y = 0; y < 2; y++)
                    {
                        if (voxels[x, y, z] == 0)
                        {
                            voxels[x, y, z] = 1;
                            added++;
                            // Stops after one voxel, so each column rises by at most one level per
                            // call. On a fresh layer the first call fills all 21 cells at level 1.
                            // A second call then adds 0 and the placement is refused.
                            break;
                        }
                    }
                }
            }

            return added;
        }

        public ItemStack GetBaseMaterial(ItemStack stack)
        {
            return stack;
        }

        public EnumHelveWorkableMode GetHelveWorkableMode(ItemStack stack, BlockEntityAnvil beAnvil)
        {
            return EnumHelveWorkableMode.FullyWorkable;
        }
    }
}
