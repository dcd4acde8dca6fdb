/*
 * Stops the player from switching away from the active hotbar slot while it holds a stack carrying
 * the "animalSerialized" attribute. Each side builds its own instance through the matching
 * constructor: the client one hooks the client event, and the server one hooks the per-player
 * server event. Both run the same checks, so the switch is refused on both sides. Dispose unhooks
 * whichever event was attached.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace CatchLivestock;
public sealed class HotbarSlotLock : IDisposable
{
    private const string AttrAnimalSerialized = "animalSerialized";

    private readonly ICoreClientAPI? capi;
    private readonly ICoreServerAPI? sapi;

    /// <summary>
    /// Client-side instance. sapi stays null, so the server handler is never registered here.
    /// </summary>
    public HotbarSlotLock(ICoreClientAPI capi)
    {
        this.capi = capi;
        sapi = null;
        capi.Event.BeforeActiveSlotChanged += OnClientBeforeActiveSlotChanged;
    }

    public HotbarSlotLock(ICoreServerAPI sapi)
    {
        this.sapi = sapi;
        capi = null;
        sapi.Event.BeforeActiveSlotChanged += OnServerBeforeActiveSlotChanged;
    }

    private EnumHandling OnClientBeforeActiveSlotChanged(ActiveSlotChangeEventArgs args)
    {
        if (capi == null) return EnumHandling.PassThrough;
        if (args == null) return EnumHandling.PassThrough;

        // Picking the slot that is already active is always allowed.
        if (args.FromSlot == args.ToSlot) return EnumHandling.PassThrough;

        if (capi.World == null) return EnumHandling.PassThrough;

        var player = capi.World.Player;
        if (player == null) return EnumHandling.PassThrough;

        var invManager = player.InventoryManager;
        if (invManager == null) return EnumHandling.PassThrough;

        // The slot being left is checked, not the target, so moving onto a slot holding an animal
        // is still allowed.
        ItemSlot? active = invManager.ActiveHotbarSlot;
        if (active == null) return EnumHandling.PassThrough;

        ItemStack? stack = active.Itemstack;
        if (!IsCapturedAnimalStack(stack)) return EnumHandling.PassThrough;

        // PreventSubsequent is what blocks the change. Every earlier return lets it proceed.
        return EnumHandling.PreventSubsequent;
    }

    /// <summary>
    /// Reads the inventory of the player passed by the event, not a local player, because one
    /// server instance serves all players.
    /// </summary>
    private EnumHandling OnServerBeforeActiveSlotChanged(IServerPlayer player, ActiveSlotChangeEventArgs args)
    {
        if (sapi == null) return EnumHandling.PassThrough;
        if (player == null) return EnumHandling.PassThrough;
        if (args == null) return EnumHandling.PassThrough;

        if (args.FromSlot == args.ToSlot) return EnumHandling.PassThrough;

        IPlayerInventoryManager? invManager = player.InventoryManager;
        if (invManager == null) return EnumHandling.PassThrough;

        ItemSlot? active = invManager.ActiveHotbarSlot;
        if (active == null) return EnumHandling.PassThrough;

        ItemStack? stack = active.Itemstack;
        if (!IsCapturedAnimalStack(stack)) return EnumHandling.PassThrough;

        return EnumHandling.PreventSubsequent;
    }

    private static bool IsCapturedAnimalStack(ItemStack? stack)
    {
        if (stack == null) return false;
        if (stack.Attributes == null) return false;
        return stack.Attributes.HasAttribute(AttrAnimalSerialized);
    }

    public void Dispose()
    {
        if (capi != null)
        {
            capi.Event.BeforeActiveSlotChanged -= OnClientBeforeActiveSlotChanged;
        }

        if (sapi != null)
        {
            sapi.Event.BeforeActiveSlotChanged -= OnServerBeforeActiveSlotChanged;
        }
    }
}
