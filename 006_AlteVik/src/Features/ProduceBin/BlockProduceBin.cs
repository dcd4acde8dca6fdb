/*
 * Defines the produce bin block, which hands storing and taking to its block entity and shows
 * hover help for them. When loading on the client it collects up to 20 one-item stacks that fit
 * the bin and passes them to the shared storage helper to build the help entries. A click routes
 * the held slot through the shared add/take handler, with callbacks into the block entity for
 * checking, putting and taking.
 */
using System.Collections.Generic;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace AlteVik.Features.ProduceBin;

public sealed class BlockProduceBin : Block
{
    private WorldInteraction[]? _interactions;

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);

        // Lets the bin's own interaction run before whatever the held item would do on use.
        PlacedPriorityInteract = true;

        // Help entries are only needed on the client, so on the server _interactions stays null
        // and the help method falls back to the base entries.
        if (api.Side != EnumAppSide.Client)
            return;

        ItemStack[] previewStacks = BuildAcceptedPreviewStacks(api);
        _interactions = StorageInteractionUtil.GetOrCreateAddTakeInteractions(api,this,"producebin",previewStacks,StorageInteractionHelpKinds.AddAndTake);
    }

    public override WorldInteraction[] GetPlacedBlockInteractionHelp(
        IWorldAccessor world,
        BlockSelection selection,
        IPlayer forPlayer)
    {
        if (_interactions == null)
            return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);

        return _interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
    }

    public override bool OnBlockInteractStart(
        IWorldAccessor world,
        IPlayer player,
        BlockSelection blockSel)
    {
        if (blockSel == null)
            return false;

        BlockEntityProduceBin? be =
            world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityProduceBin;

        // If the block entity is missing, the server creates it and marks it dirty. True is still
        // returned on both sides, so the click is used up and the player must click again to store
        // or take.
        if (be == null)
        {
            if (api.Side == EnumAppSide.Server)
            {
                world.BlockAccessor.SpawnBlockEntity("BlockEntityProduceBin", blockSel.Position);
                world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
            }

            return true;
        }

        ItemSlot? hotbarSlot = player.InventoryManager?.ActiveHotbarSlot;

        return StorageInteractionUtil.HandleAddTake(api,this,player,hotbarSlot,
            be.CanAccept,(slot, quantity) => be.TryPut(slot, quantity),quantity => be.TryTake(player, quantity),() => be.GetTakeStackSize());
    }

    private static ItemStack[] BuildAcceptedPreviewStacks(ICoreAPI api)
    {
        List<ItemStack> previews = new();

        foreach (CollectibleObject collectible in api.World.Collectibles)
        {
            ItemStack? stack = collectible switch
            {
                Item item => new ItemStack(item, 1),
                Block block => new ItemStack(block, 1),
                _ => null
            };

            if (stack == null || !ProduceStorageRules.FitsProduceBin(api.World, stack))
                continue;

            previews.Add(stack);

            // Collectibles are checked in world order, so the previews are simply the first 20
            // that fit.
            if (previews.Count >= 20)
                break;
        }

        return previews.ToArray();
    }
}
