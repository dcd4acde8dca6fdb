/*
 * A telescope item that, on the client, sets an aiming flag while interact is held and zooms on
 * mouse-wheel input by writing static fields on SextantZoomPatch. Each hold step sets the zoom
 * floor to ZoomMin, and releasing or cancelling resets both the ratio and the floor to 1.
 * Releasing while sneaking with an ItemAtlasBase item in the left hand calls
 * ItemAtlasBase.TryRecordTarget with the mod system, client API, entity and that slot.
 */
using System;
using AdAstra.Rendering;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace AdAstra.Items;

public class ItemTelescope : Item
{
    /// <summary>
    /// ZoomRatio is clamped between ZoomMin and ZoomMax and moves by ZoomStep per notch, so going
    /// from 1.0 down to 0.05 takes 48 notches.
    /// </summary>
    public const float ZoomMin = 0.05f;
    private const float ZoomMax = 1.0f;
    private const float ZoomStep = 0.02f;

    public bool IsAiming { get; private set; }

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        if (api is ICoreClientAPI capi)
        {
            // Must stay paired with the removal in OnUnloaded so the handler does not outlive the
            // item.
            capi.Event.MouseWheelMove += OnMouseWheel;
        }
    }

    public override void OnUnloaded(ICoreAPI api)
    {
        if (api is ICoreClientAPI capi)
        {
            capi.Event.MouseWheelMove -= OnMouseWheel;
        }
        base.OnUnloaded(api);
    }

    private void OnMouseWheel(MouseWheelEventArgs args)
    {
        if (!IsAiming)
        {
            return;
        }

        if (args.delta == 0)
        {
            return;
        }

        // A positive delta lowers the ratio and a negative one raises it, for example 0.10 becomes
        // 0.08, while 0.06 would give 0.04 and clamps to 0.05.
        var targetDelta = args.delta > 0 ? -ZoomStep : ZoomStep;
        var newRatio = Math.Clamp(SextantZoomPatch.ZoomRatio + targetDelta, ZoomMin, ZoomMax);

        SextantZoomPatch.ZoomRatio = newRatio;

        // Marks the wheel event as handled so it is not processed further while aiming.
        args.SetHandled(true);
    }

    public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
    {
        // Set unconditionally, so the default interaction is suppressed on both client and server.
        handling = EnumHandHandling.PreventDefault;

        if (firstEvent && api is ICoreClientAPI)
        {
            IsAiming = true;
            SextantZoomPatch.CurrentZoomMin = ZoomMin;
        }
    }

    public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
    {
        if (api is ICoreClientAPI)
        {
            // Set again on every step, so aiming stays active for as long as the hold continues.
            IsAiming = true;
            SextantZoomPatch.CurrentZoomMin = ZoomMin;
        }
        return true;
    }

    public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
    {
        // Runs before the checks below, so zoom resets even when no atlas recording happens.
        StopAiming();

        if (api is not ICoreClientAPI capi)
            return;

        if (!byEntity.Controls.Sneak)
            return;

        var modSystem = api.ModLoader.GetModSystem<AdAstraModSystem>();
        if (modSystem == null)
            return;

        var atlasSlot = byEntity.LeftHandItemSlot; // Must be in left hand
        if (atlasSlot?.Itemstack?.Collectible is not ItemAtlasBase)
        {
            capi.World.Player.ShowChatNotification("[AdAstra] No atlas in the other hand.");
            return;
        }

        ItemAtlasBase.TryRecordTarget(modSystem, capi, byEntity, atlasSlot);
    }

    public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
    {
        StopAiming();
        return base.OnHeldInteractCancel(secondsUsed, slot, byEntity, blockSel, entitySel, cancelReason);
    }

    /// <summary>
    /// Both fields are static on SextantZoomPatch, so this reset applies globally, not just to this
    /// instance.
    /// </summary>
    private void StopAiming()
    {
        IsAiming = false;
        SextantZoomPatch.ZoomRatio = 1.0f;     // Reset zoom when we release
        SextantZoomPatch.CurrentZoomMin = 1.0f; // Restore normal sextant min bounds globally
    }
}
