using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace LoggingMod;

/// <summary>
/// Held right-mouse interaction with nails in hand: plays a hammering
/// animation for the hold duration and then consumes the required number of
/// nails from the active hotbar slot.
/// </summary>
public partial class NailBindInteraction
{
    private readonly Func<string, bool> _isValidMaterial;
    private readonly int _requiredCount;
    private readonly float _holdDuration;
    private readonly EnumTool? _requiredOffhandTool;
    private readonly HeldInteractionProgressBar _progress = new();

    /// <summary>
    /// After a completed hold, OnStart is refused for a short window so the
    /// still-held button doesn't instantly restart the interaction.
    /// </summary>
    private long _suppressStartUntilMs;

    public NailBindInteraction(Func<string, bool> isValidMaterial, int requiredCount, float holdDuration, EnumTool? requiredOffhandTool = EnumTool.Hammer)
    {
        _isValidMaterial = isValidMaterial;
        _requiredCount = requiredCount;
        _holdDuration = holdDuration;
        _requiredOffhandTool = requiredOffhandTool;
    }

    public bool OnStart(IPlayer byPlayer)
    {
        // TickCount64 is monotonic milliseconds, so the 300 ms window is unaffected by wall-clock
        // changes.
        if (Environment.TickCount64 < _suppressStartUntilMs) return false;
        return IsEligible(byPlayer);
    }

    /// <summary>
    /// Called every frame while the hold is active. Re-checks eligibility
    /// each tick (e.g. nail count changed), plays the hammering animation
    /// client-side, and reports 0..1 progress via a ModSystemProgressBar HUD bar.
    /// </summary>
    public bool OnStep(IWorldAccessor world, IPlayer byPlayer, float secondsUsed)
    {
        // Losing eligibility mid-hold (e.g. fewer nails) ends the hold and removes the bar.
        if (!IsEligible(byPlayer))
        {
            _progress.Clear(world);
            return false;
        }

        if (world.Side == EnumAppSide.Client)
            (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
        _progress.Update(world, secondsUsed, _holdDuration);

        // Returning false once the duration is reached ends the hold, which leads on to
        // TryComplete.
        if (secondsUsed >= _holdDuration)
        {
            _progress.Clear(world);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Consumes the nails on success (server only). Always clears the progress
    /// bar, even on an early release, so the HUD element doesn't linger.
    /// </summary>
    public bool TryComplete(IWorldAccessor world, IPlayer byPlayer, float secondsUsed)
    {
        _progress.Clear(world);
        // A 0.1 s tolerance accepts releases just short of the full duration.
        if (secondsUsed < _holdDuration - 0.1f) return false;
        // Set on both sides before the side check, so the client also refuses an immediate
        // restart.
        _suppressStartUntilMs = Environment.TickCount64 + 300;

        if (world.Side != EnumAppSide.Server) return false;
        // Eligibility is re-checked on the server at completion so nails are only taken if still
        // present.
        if (!IsEligible(byPlayer)) return false;

        var slot = byPlayer.InventoryManager.ActiveHotbarSlot;
        slot.TakeOut(_requiredCount);
        slot.MarkDirty();
        return true;
    }

    public void OnCancel(IWorldAccessor world)
    {
        _progress.Clear(world);
    }
}
