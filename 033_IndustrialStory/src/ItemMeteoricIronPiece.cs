using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace IndustrialStory;

/// <summary>
/// Meteoric iron piece that can be placed on an anvil and worked like a metal workpiece.
/// Each piece adds a 5×5 voxel slice on the next empty layer of the anvil.
/// </summary>
public class ItemMeteoricIronPiece : ItemStone, IAnvilWorkable
{
    /// <summary>
    /// Footprint of a placed slice on the anvil lattice.
    /// </summary>
    private const int SX0 = 5, SX1 = 10, SZ0 = 5, SZ1 = 10;
    /// <summary>
    /// Fixed count reported to the handbook; it does not follow the 25 cells a slice actually
    /// places.
    /// </summary>
    private const int HandbookVoxels = 21;

    /// <summary>
    /// Held use is disabled so the piece is only used by placing it on an anvil, not thrown or
    /// placed like a stone.
    /// </summary>
    public override void OnHeldInteractStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
    {
        handling = EnumHandHandling.NotHandled;
    }

    public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
    {
        return Array.Empty<WorldInteraction>();
    }

    public override string GetHeldItemName(ItemStack itemStack)
    {
        // A stack carrying saved "voxels" was taken off an anvil mid-work, so its name shows it as
        // partially worked.
        return
            itemStack.Attributes.HasAttribute("voxels")
                ? Lang.Get("Partially worked {0}", base.GetHeldItemName(itemStack))
                : base.GetHeldItemName(itemStack);
    }

    public int GetRequiredAnvilTier(ItemStack stack)
    {
        // Defaults to tier 3 when the item has no attributes or no "requiresAnvilTier" entry.
        return stack.Collectible.Attributes?["requiresAnvilTier"].AsInt(3) ?? 3;
    }

    public List<SmithingRecipe> GetMatchingRecipes(ItemStack stack)
    {
        return api
            .GetSmithingRecipes()
            .Where(r => r.Ingredient.SatisfiesAsIngredient(stack, true))
            .OrderBy(r => r.Output.ResolvedItemstack.Collectible.Code)
            .ToList();
    }

    public bool CanWork(ItemStack stack)
    {
        // Workable once hot enough: an explicit "workableTemperature" attribute wins, otherwise
        // half the melting point, e.g. melting point 1500 means 750 degrees or hotter.
        var temp = stack.Collectible.GetTemperature(api.World, stack);
        var meltingpoint = stack.Collectible.GetMeltingPoint(api.World, null, new DummySlot(stack));
        if (stack.Collectible.Attributes?["workableTemperature"].Exists ?? false)
        {
            return stack.Collectible.Attributes["workableTemperature"]
                .AsFloat(meltingpoint / 2f) <= temp;
        }

        return temp >= meltingpoint / 2;
    }

    public ItemStack? TryPlaceOn(ItemStack stack, BlockEntityAnvil beAnvil)
    {
        if (!CanWork(stack))
        {
            return null;
        }

        // Empty anvil: restore saved voxels, or start with a fresh slice.
        // Otherwise add a fresh slice on the next empty layer.
        if (beAnvil.WorkItemStack == null)
        {
            if (stack.Attributes.HasAttribute("voxels"))
            {
                try
                {
                    // Restores the lattice and chosen recipe from a piece that was taken off the
                    // anvil earlier.
                    beAnvil.Voxels = BlockEntityAnvil.deserializeVoxels(stack.Attributes.GetBytes("voxels"));
                    beAnvil.SelectedRecipeId = stack.Attributes.GetInt("selectedRecipeId");
                }
                catch (Exception)
                {
                    // Unreadable saved voxels fall back to a fresh single slice rather than
                    // failing the placement.
                    CreateVoxelsFromPiece(ref beAnvil.Voxels);
                }
            }
            else
            {
                CreateVoxelsFromPiece(ref beAnvil.Voxels);
            }
        }
        else
        {
            // Only another meteoric iron piece may be added to a piece already on the anvil.
            if (beAnvil.WorkItemStack.Collectible is not ItemMeteoricIronPiece)
            {
                if (api.Side == EnumAppSide.Client)
                {
                    ((api as ICoreClientAPI)!).TriggerIngameError(this, "notequal", Lang.Get("Must be the same material to add voxels"));
                }

                return null;
            }

            // Placed on the lowest empty voxel layer so the work piece grows with each use.
            if (AddVoxelsFromPiece(ref beAnvil.Voxels) == 0)
            {
                if (api.Side == EnumAppSide.Client)
                {
                    ((api as ICoreClientAPI)!).TriggerIngameError(this, "requireshammering", Lang.Get("Try hammering down before adding additional voxels"));
                }

                return null;
            }
        }

        // The anvil keeps one item with the source temperature; the caller is left to take it from
        // the held stack.
        ItemStack workItemStack = stack.Clone();
        workItemStack.StackSize = 1;
        workItemStack.Collectible.SetTemperature(api.World, workItemStack, stack.Collectible.GetTemperature(api.World, stack), true);
        return workItemStack.Clone();
    }

    public virtual int VoxelCountForHandbook(ItemStack stack)
    {
        return HandbookVoxels;
    }

    /// <summary>
    /// Initial seed: a fresh lattice with one slice on the lowest layer.
    /// </summary>
    private void CreateVoxelsFromPiece(ref byte[,,] voxels)
    {
        // Lattice is 16 wide, 6 high and 16 deep; NextEmptyLayer relies on the height of 6.
        voxels = new byte[16, 6, 16];
        PlaceMixedSlice(voxels, 0);
    }

    /// <summary>
    /// Later pieces: adds a slice on the lowest empty layer. Returns 0 if no layer is free.
    /// </summary>
    private int AddVoxelsFromPiece(ref byte[,,] voxels)
    {
        var targetLayer = NextEmptyLayer(voxels);
        if (targetLayer < 0)
        {
            return 0;
        }

        PlaceMixedSlice(voxels, targetLayer);
        // Always 25, one 5×5 slice; only zero versus non-zero matters to the caller.
        return 25;
    }

    /// <summary>
    /// Places a 5×5 slice of material (25 cells), then marks 1 to 4 random cells of it as slag.
    /// </summary>
    private void PlaceMixedSlice(byte[,,] voxels, int y)
    {
        var random = api.World.Rand;
        var candidates = new List<(int x, int z)>();

        for (var x = SX0; x < SX1; x++)
        {
            for (var z = SZ0; z < SZ1; z++)
            {
                voxels[x, y, z] = 1;
                candidates.Add((x, z));
            }
        }

        // Fisher-Yates shuffle, so the first slag cells picked are a uniform random subset.
        for (var i = candidates.Count - 1; i > 0; i--)
        {
            var j = random.Next(i + 1);
            (candidates[i], candidates[j]) = (candidates[j], candidates[i]);
        }

        // Next(4) gives 0 to 3, so 1 to 4 slag cells.
        var count = 1 + random.Next(4);
        for (var ii = 0; ii < count && ii < candidates.Count; ii++)
        {
            voxels[candidates[ii].x, y, candidates[ii].z] = 2;
        }
    }

    /// <summary>First Y layer with no material anywhere in the 5×5 footprint.</summary>
    private static int NextEmptyLayer(byte[,,] voxels)
    {
        for (var y = 0; y < 6; y++)
        {
            var empty = true;
            // Only the footprint is checked, so material moved outside it by hammering does not
            // block a new slice.
            for (var x = SX0; x < SX1 && empty; x++)
            {
                for (var z = SZ0; z < SZ1; z++)
                {
                    if (voxels[x, y, z] != 0)
                    {
                        empty = false;
                        break;
                    }
                }
            }

            if (empty)
            {
                return y;
            }
        }

        // -1 means all six layers hold something in the footprint.
        return -1;
    }

    public ItemStack? GetBaseMaterial(ItemStack stack) => stack;

    public EnumHelveWorkableMode GetHelveWorkableMode(ItemStack stack, BlockEntityAnvil beAnvil)
    {
        return EnumHelveWorkableMode.FullyWorkable;
    }
}
