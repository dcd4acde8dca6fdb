/*
 * Drives the dishwash animation on both sides: the client starts or stops it on its own player
 * entity and sends a packet, and the server replays that on the sender's entity so other players
 * see it. The server starts the animation only while the sender holds a meal or cooked-container
 * block, but it honours every stop request without checking the item.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace manualdishes;

public static class Animation
{
    /// <summary>
    /// Client and server code both use this one constant, so they always name the same animation.
    /// </summary>
    private const string AnimCode = "dishwash";

    public static void StartDishwash(ICoreClientAPI capi)
    {
        if (capi == null) return;
        if (capi.World == null) return;

        var player = capi.World.Player;
        if (player == null) return;
        if (player.Entity == null) return;

        player.Entity.StartAnimation(AnimCode);
        Network.SendDishwashAnimation(capi, true);
    }

    public static void StopDishwash(ICoreClientAPI capi)
    {
        if (capi == null) return;
        if (capi.World == null) return;

        var player = capi.World.Player;
        if (player == null) return;
        if (player.Entity == null) return;

        player.Entity.StopAnimation(AnimCode);
        Network.SendDishwashAnimation(capi, false);
    }

    public static void OnAnimationRequest(IServerPlayer fromPlayer, Network.DishwashAnimationPacket packet)
    {
        if (fromPlayer == null) return;
        if (fromPlayer.Entity == null) return;
        if (packet == null) return;

        // Only start requests are checked against the held item, so a stop always ends the
        // animation even if the dish changed meanwhile.
        if (packet.Start)
        {
            var slot = fromPlayer.InventoryManager.ActiveHotbarSlot;
            if (slot == null) return;
            if (slot.Empty) return;

            var stack = slot.Itemstack;
            if (stack == null) return;
            if (stack.StackSize <= 0) return;

            bool isDishType =
                stack.Block is BlockMeal
                || stack.Block is BlockCookedContainerBase;

            if (!isDishType) return;

            fromPlayer.Entity.StartAnimation(AnimCode);
        }
        else
        {
            fromPlayer.Entity.StopAnimation(AnimCode);
        }
    }
}
