/*
 * Right-clicking the hook places the held stack into its wall hook block entity, or takes the hung
 * item back when the hand is empty. If the entity is missing, the server spawns it and that click
 * does nothing else. On the client, one right-click hint is cached under a key scoped to the mod
 * domain and shown ahead of the base help.
 */
using AlteVik.Shared.Util;

namespace AlteVik.Features.WallHook;

/// <summary>
/// A wall hook that allows a single item to be attached to a block face.
/// </summary>
public sealed class BlockWallHook : Block
{
    private WorldInteraction[]? interactions;

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        PlacedPriorityInteract = true;
        if (api.Side != EnumAppSide.Client)
        {
            return;
        }

        string domain = ModAssetDomain.GetDomain(this);
        // The key includes the mod domain, so all hooks from that domain share one interaction
        // array.
        interactions = ObjectCacheUtil.GetOrCreate(
            api,
            $"{domain}-wallhook-interactions",
            () => new[]
            {
                new WorldInteraction
                {
                    ActionLangCode = $"{domain}:blockhelp-wallhook-use",
                    MouseButton = EnumMouseButton.Right
                }
            });
    }

    public override WorldInteraction[]? GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
    {
        if (interactions == null)
        {
            return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
        }

        // The hook's hint comes first, followed by whatever the base returns.
        return interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
    }

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer player, BlockSelection? blockSel)
    {
        if (blockSel == null)
        {
            return false;
        }

        // When no hook entity exists yet, only the server spawns one. Both sides report the click
        // as handled, so placing or taking happens on a later click.
        if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is not BlockEntityWallHook be)
        {
            if (api.Side == EnumAppSide.Server)
            {
                world.BlockAccessor.SpawnBlockEntity(nameof(BlockEntityWallHook), blockSel.Position);
                world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
            }

            return true;
        }

        ItemSlot? activeSlot = player.InventoryManager?.ActiveHotbarSlot;
        if (activeSlot is { Empty: false })
        {
            // A refused put shows an error only on the client. The server just reports the click
            // as handled.
            if (!be.TryPut(activeSlot) && api.Side == EnumAppSide.Client)
            {
                (api as ICoreClientAPI)?.TriggerIngameError(this, "ingameerror-invalid", Lang.Get(ModAssetDomain.GetLangCode(this, "ingameerror-invalid")));
            }

            return true;
        }

        // With an empty hand, the click tries to take the hung item.
        be.TryTake(player);
        return true;
    }
}
