/*
 * A storage block whose right-click adds items to, or takes them from, its BlockEntityStoneStorage
 * through StorageInteractionUtil.HandleAddTake. On load, the client alone builds up to 20 preview
 * stacks of accepted items into add/take help entries, which are shown ahead of the base help. On
 * interaction, a missing block entity is spawned on the server before the entity's accept, put,
 * take and stack-size callbacks are handed to the helper. When crafted, the output stack stores a
 * wood type read from a crate input and loses the crate's type, lid state and label attributes.
 */
using System;
using System.Collections.Generic;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Util;

namespace AlteVik.Features.StoneStorage;

public sealed class BlockStoneStorage : Block
{
    private const string MellariaTypesAttribute = "types";
    private const string WoodTypeAttribute = "wood";
    private const string CrateTypeAttribute = "type";
    private const string CrateLidStateAttribute = "lidState";
    private const string CrateLabelAttribute = "label";
    private const string DefaultStorageWood = "oak";
    private const string CrateWoodPrefix = "wood-";
    /// <summary>
    /// Caps the preview list, so the collectible scan stops at the 20th accepted item.
    /// </summary>
    private const int MaxAcceptedPreviewStacks = 20;
    /// <summary>
    /// Stays null on the server, where OnLoaded returns early, so help there falls back to the base
    /// entries.
    /// </summary>
    private WorldInteraction[] interactions;

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        PlacedPriorityInteract = true;

        if (api.Side != EnumAppSide.Client)
        {
            return;
        }

        ItemStack[] acceptedPreviewStacks = BuildAcceptedPreviewStacks(api);
        interactions = StorageInteractionUtil.GetOrCreateAddTakeInteractions(
            api,
            this,
            "stonestorage",
            acceptedPreviewStacks,
            StorageInteractionHelpKinds.AddAndTake);
    }

    public override WorldInteraction[] GetPlacedBlockInteractionHelp(
        IWorldAccessor world,
        BlockSelection selection,
        IPlayer forPlayer)
    {
        if (interactions == null)
        {
            return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
        }

        // The add/take entries come first, followed by the base block's help.
        return interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
    }

    public override bool OnBlockInteractStart(
        IWorldAccessor world,
        IPlayer player,
        BlockSelection blockSel)
    {
        if (blockSel == null)
        {
            return false;
        }

        BlockEntityStoneStorage blockEntity = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityStoneStorage;

        // Only the server can create the missing entity, after which it is marked dirty and
        // fetched again; on the client, or if spawning yields nothing, the click returns true
        // without adding or taking.
        if (blockEntity == null)
        {
            if (api.Side == EnumAppSide.Server)
            {
                world.BlockAccessor.SpawnBlockEntity("BlockEntityStoneStorage", blockSel.Position);
                world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
                blockEntity = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityStoneStorage;
            }

            if (blockEntity == null)
            {
                return true;
            }
        }

        // Null when the player has no InventoryManager, and passed to the helper as it is.
        ItemSlot activeHotbarSlot = player.InventoryManager?.ActiveHotbarSlot;
        return StorageInteractionUtil.HandleAddTake(
            api,
            this,
            player,
            activeHotbarSlot,
            blockEntity.CanAccept,
            (slot, quantity) => blockEntity.TryPut(slot, quantity),
            quantity => blockEntity.TryTake(player, quantity),
            blockEntity.GetTakeStackSize);
    }

    public override void OnCreatedByCrafting(
        ItemSlot[] allInputSlots,
        ItemSlot outputSlot,
        IRecipeBase byRecipe)
    {
        base.OnCreatedByCrafting(allInputSlots, outputSlot, byRecipe);

        ItemStack craftedStack = outputSlot.Itemstack;
        if (craftedStack == null)
        {
            return;
        }

        // The wood type is stored at types → wood, and the types tree is created if the stack
        // lacks it.
        ITreeAttribute mellariaTypes = craftedStack.Attributes.GetOrAddTreeAttribute(MellariaTypesAttribute);
        // For example, a crate input with type "wood-pine" gives "pine", and inputs with no crate
        // type give "oak".
        string woodType = FindCrateWood(allInputSlots) ?? DefaultStorageWood;
        mellariaTypes.SetString(WoodTypeAttribute, woodType);

        // These are the crate's own attributes, removed so that the crafted stack does not carry
        // them.
        craftedStack.Attributes.RemoveAttribute(CrateTypeAttribute);
        craftedStack.Attributes.RemoveAttribute(CrateLidStateAttribute);
        craftedStack.Attributes.RemoveAttribute(CrateLabelAttribute);
    }

    private static ItemStack[] BuildAcceptedPreviewStacks(ICoreAPI api)
    {
        List<ItemStack> stacks = new List<ItemStack>();

        // Only items are tested, in collection order; blocks are skipped, and each item is checked
        // as a fresh stack of one.
        foreach (CollectibleObject collectible in api.World.Collectibles)
        {
            Item item = collectible as Item;
            if (item == null)
            {
                continue;
            }

            ItemStack stack = new ItemStack(item);
            if (!BlockEntityStoneStorage.IsAcceptedContent(stack))
            {
                continue;
            }

            stacks.Add(stack);
            if (stacks.Count >= MaxAcceptedPreviewStacks)
            {
                break;
            }
        }

        return stacks.ToArray();
    }

    private static string FindCrateWood(ItemSlot[] allInputSlots)
    {
        // The first slot with a nonblank type wins; empty slots give null through ?. and are
        // passed over.
        foreach (ItemSlot slot in allInputSlots)
        {
            string? woodType = NormalizeCrateWood(slot.Itemstack?.Attributes.GetString(CrateTypeAttribute));
            if (woodType != null)
            {
                return woodType;
            }
        }

        return null;
    }

    private static string? NormalizeCrateWood(string? crateType)
    {
        if (string.IsNullOrWhiteSpace(crateType))
        {
            return null;
        }

        // The prefix test ignores case, so " WOOD-Birch " becomes "Birch", while a type without
        // the prefix, such as "aged", is returned trimmed but otherwise whole.
        string normalized = crateType.Trim();
        return normalized.StartsWith(CrateWoodPrefix, StringComparison.OrdinalIgnoreCase)
            ? normalized[CrateWoodPrefix.Length..]
            : normalized;
    }
}
