/*
 * A handheld instrument with two tool modes stored in the "toolMode" stack attribute: 0 for
 * sighting and 1 for recording. Holding use on the client sets IsAiming and
 * SextantZoomPatch.CurrentZoomMin. While aiming, the mouse wheel changes ZoomRatio, which that
 * patch applies to the field of view. Releasing or cancelling resets the zoom. A release in
 * recording mode with an atlas in the left hand hands recording to ItemAtlasBase.TryRecordTarget.
 * The tooltip appends the sighted name and coordinates held in stack attributes.
 */
using System;
using System.Text;
using AdAstra.Rendering;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace AdAstra.Items;

public class ItemAstronomicalSextant : Item
{
    public const float TrackDeg = 20f;
    public const float LockDeg = 4f;
    public const float ZoomMin = 0.2f;
    private const float ZoomMax = 1f;
    private const float ZoomStep = 0.05f;

    /// <summary>
    /// A single flag on the item instance, not stored per stack.
    /// </summary>
    public bool IsAiming { get; private set; }

    public override SkillItem[] GetToolModes(ItemSlot slot, IClientPlayer forPlayer, BlockSelection blockSel)
    {
        return new[]
        {
            new SkillItem { Name = "Sighting", Code = new AssetLocation("adastra:sighting") },
            new SkillItem { Name = "Recording", Code = new AssetLocation("adastra:recording"), Linebreak = true }
        };
    }

    public override int GetToolMode(ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel)
    {
        // A missing stack or a missing attribute both read as mode 0, sighting.
        return slot.Itemstack?.Attributes.GetInt("toolMode", 0) ?? 0;
    }

    public override void SetToolMode(ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel, int toolMode)
    {
        slot.Itemstack?.Attributes.SetInt("toolMode", toolMode);
        slot.MarkDirty();
    }

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);

        if (api is ICoreClientAPI clientApi)
        {
            // Subscribed only on the client; OnUnloaded removes the same handler so the event
            // stops holding a reference to this item.
            clientApi.Event.MouseWheelMove += OnMouseWheel;
        }
    }

    public override void OnUnloaded(ICoreAPI api)
    {
        if (api is ICoreClientAPI clientApi)
        {
            clientApi.Event.MouseWheelMove -= OnMouseWheel;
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

        // Wheel up zooms in: a positive delta subtracts 0.05, for example 1.0 to 0.95, and the
        // clamp stops at 0.2 and 1.0. SetHandled marks the wheel event as consumed while aiming.
        float step = args.delta > 0 ? -ZoomStep : ZoomStep;
        SextantZoomPatch.ZoomRatio = Math.Clamp(SextantZoomPatch.ZoomRatio + step, ZoomMin, ZoomMax);
        args.SetHandled(true);
    }

    public override void OnHeldInteractStart(
        ItemSlot slot,
        EntityAgent byEntity,
        BlockSelection blockSel,
        EntitySelection entitySel,
        bool firstEvent,
        ref EnumHandHandling handling)
    {
        // PreventDefault stops the default handling of this held interaction.
        handling = EnumHandHandling.PreventDefault;

        if (firstEvent && api is ICoreClientAPI)
        {
            IsAiming = true;
            SextantZoomPatch.CurrentZoomMin = ZoomMin;
        }
    }

    public override bool OnHeldInteractStep(
        float secondsUsed,
        ItemSlot slot,
        EntityAgent byEntity,
        BlockSelection blockSel,
        EntitySelection entitySel)
    {
        // Reasserted on every step, so aiming and the zoom floor stay set for the whole hold.
        if (api is ICoreClientAPI)
        {
            IsAiming = true;
            SextantZoomPatch.CurrentZoomMin = ZoomMin;
        }

        return true;
    }

    public override void OnHeldInteractStop(
        float secondsUsed,
        ItemSlot slot,
        EntityAgent byEntity,
        BlockSelection blockSel,
        EntitySelection entitySel)
    {
        // Zoom resets on every release, before any mode or atlas check can return.
        StopAiming();

        if (api is not ICoreClientAPI clientApi)
        {
            return;
        }

        // Only recording mode (1) goes on to record.
        if ((slot.Itemstack?.Attributes.GetInt("toolMode", 0) ?? 0) != 1)
        {
            return;
        }

        AdAstraModSystem modSystem = api.ModLoader.GetModSystem<AdAstraModSystem>(true);
        if (modSystem == null)
        {
            return;
        }

        // The atlas must be in the left-hand slot; otherwise the player gets a chat notice and
        // nothing is recorded.
        ItemSlot atlasSlot = byEntity.LeftHandItemSlot;
        if (atlasSlot?.Itemstack?.Collectible is not ItemAtlasBase)
        {
            clientApi.World.Player.ShowChatNotification("[AdAstra] No atlas in the other hand.");
            return;
        }

        ItemAtlasBase.TryRecordTarget(modSystem, clientApi, byEntity, atlasSlot);
    }

    public override bool OnHeldInteractCancel(
        float secondsUsed,
        ItemSlot slot,
        EntityAgent byEntity,
        BlockSelection blockSel,
        EntitySelection entitySel,
        EnumItemUseCancelReason cancelReason)
    {
        StopAiming();
        return base.OnHeldInteractCancel(secondsUsed, slot, byEntity, blockSel, entitySel, cancelReason);
    }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);

        string sightedName = inSlot.Itemstack?.Attributes.GetString("sightedName", null);
        string sightedCoords = inSlot.Itemstack?.Attributes.GetString("sightedCoords", null);

        if (!string.IsNullOrEmpty(sightedName))
        {
            dsc.AppendLine(sightedName);
            if (!string.IsNullOrEmpty(sightedCoords))
            {
                dsc.AppendLine(sightedCoords);
            }
        }
    }

    private void StopAiming()
    {
        IsAiming = false;
        SextantZoomPatch.ZoomRatio = 1f;
        SextantZoomPatch.CurrentZoomMin = 1f;
    }
}
