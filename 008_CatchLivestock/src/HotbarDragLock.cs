/*
 * Lets the client ignore left and right mouse presses on the active hotbar slot while it holds a
 * stack with an "animalSerialized" attribute, by marking the event handled. The handler is
 * attached in the constructor and stays attached until Dispose removes it.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace CatchLivestock;

public sealed class HotbarDragLock : IDisposable
{
    private const string AttrAnimalSerialized = "animalSerialized";

    private readonly ICoreClientAPI capi;

    public HotbarDragLock(ICoreClientAPI capi)
    {
        this.capi = capi;
        capi.Event.MouseDown += OnMouseDown;
    }

    private void OnMouseDown(MouseEvent e)
    {
        if (e == null) return;

        // Middle and other buttons are never blocked.
        if (e.Button != EnumMouseButton.Left && e.Button != EnumMouseButton.Right) return;

        if (capi.World == null) return;

        IClientPlayer? player = capi.World.Player;
        if (player == null) return;

        IPlayerInventoryManager? invManager = player.InventoryManager;
        if (invManager == null) return;

        ItemSlot? hovered = invManager.CurrentHoveredSlot;
        if (hovered == null) return;

        ItemSlot? hotbarActive = invManager.ActiveHotbarSlot;
        if (hotbarActive == null) return;

        // Only the exact active hotbar slot object counts, so the same kind of stack in any other
        // slot can still be clicked.
        if (!ReferenceEquals(hovered, hotbarActive)) return;

        ItemStack? stack = hotbarActive.Itemstack;
        if (!IsCapturedAnimalStack(stack)) return;

        e.Handled = true;
    }

    /// <summary>
    /// Only the attribute's presence matters. Its stored bytes are not read here.
    /// </summary>
    private static bool IsCapturedAnimalStack(ItemStack? stack)
    {
        if (stack == null) return false;
        if (stack.Attributes == null) return false;
        return stack.Attributes.HasAttribute(AttrAnimalSerialized);
    }

    public void Dispose()
    {
        capi.Event.MouseDown -= OnMouseDown;
    }
}
