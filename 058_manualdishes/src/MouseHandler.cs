using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace manualdishes;

/// <summary>
/// Turns a one-second right-click hold into a single wash request. Releasing early cancels the
/// request, and each press sends at most one request.
/// </summary>
public sealed class MouseHandler : IDisposable
{
    private readonly ICoreClientAPI capi;

    private bool rightMouseDown;

    private bool messageShownThisHold;

    private long holdCallbackId;

    public MouseHandler(ICoreClientAPI capi)
    {
        this.capi = capi;

        capi.Event.MouseDown += OnMouseDown;
        capi.Event.MouseUp += OnMouseUp;
    }

    private void OnMouseDown(MouseEvent e)
    {
        if (e.Button != EnumMouseButton.Right) return;

        // only intercept clicks when the player is looking at a water source
        if (!AvailableContainers.CanWashNow(capi)) return;

        // The event is marked handled before the repeat check, so repeated down events during a
        // hold still stay away from normal right-click use.
        e.Handled = true;

        if (rightMouseDown) return;   // ignore repeated key-repeat events

        rightMouseDown = true;
        messageShownThisHold = false;

        Effects.PlayWaterFill(capi);
        Animation.StartDishwash(capi);

        // Register a one-shot callback for the timer.
        CancelHoldCallback();
        holdCallbackId = capi.Event.RegisterCallback(OnHoldTimerElapsed, 1000);
    }

    private void OnMouseUp(MouseEvent e)
    {
        if (e.Button != EnumMouseButton.Right) return;

        // Stop regardless of whether the wash was triggered, so the animation
        // is always cleaned up when the button is released.
        rightMouseDown = false;
        messageShownThisHold = false;

        Animation.StopDishwash(capi);
        CancelHoldCallback();
    }

    /// <summary>
    /// The id is cleared first because the callback is now spent. Cancelling it again later would
    /// target a stale id.
    /// </summary>
    private void OnHoldTimerElapsed(float dt)
    {
        holdCallbackId = 0;

        if (!rightMouseDown) return;   // released before timer fired
        if (messageShownThisHold) return;

        messageShownThisHold = true;

        // Button still held after 1 second: fire the server request
        Animation.StopDishwash(capi);
        WashDish.RequestWash(capi);
    }

    /// <summary>Unregisters the pending hold-timer callback if one is active.</summary>
    private void CancelHoldCallback()
    {
        if (holdCallbackId != 0)
        {
            capi.Event.UnregisterCallback(holdCallbackId);
            holdCallbackId = 0;
        }
    }

    public void Dispose()
    {
        CancelHoldCallback();
        capi.Event.MouseDown -= OnMouseDown;
        capi.Event.MouseUp -= OnMouseUp;
        rightMouseDown = false;
        messageShownThisHold = false;
    }
}
