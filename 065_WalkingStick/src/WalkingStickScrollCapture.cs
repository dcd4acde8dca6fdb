/*
 * An invisible GUI dialog that, while opened, captures mouse-wheel input for
 * ItemPathfinderWalkingStick. When that class's Active flag is set, each wheel step moves
 * FovTarget by 5, kept within 10 to 60, and plays a click.
 */
using System;
using Vintagestory.API.Client;

namespace WalkingStick;

public class WalkingStickScrollCapture : GuiDialog
{
    public WalkingStickScrollCapture(ICoreClientAPI capi) : base(capi) { }

    public override string ToggleKeyCombinationCode => null;
    public override bool UnregisterOnClose => false;
    public override bool PrefersUngrabbedMouse => false;
    public override bool Focusable => false;
    public override double DrawOrder => 0.01;
    public override double InputOrder => 0.01;

    public override void OnRenderGUI(float deltaTime) { }

    /// <summary>
    /// Nothing is drawn and keys are ignored; mouse events arrive only while the dialog is open.
    /// </summary>
    public override bool ShouldReceiveRenderEvents() => false;
    public override bool ShouldReceiveKeyboardEvents() => false;
    public override bool ShouldReceiveMouseEvents() => IsOpened();

    /// <summary>
    /// Example: FovTarget 30 with delta 1 gives 25. At 10, a further step clamps back to 10, so
    /// nothing changes and no click plays, but the wheel event is still marked handled. When Active
    /// is false, the event is left unhandled.
    /// </summary>
    public override void OnMouseWheel(MouseWheelEventArgs args)
    {
        if (!ItemPathfinderWalkingStick.Active) return;
        float target = Vintagestory.API.MathTools.GameMath.Clamp(
            ItemPathfinderWalkingStick.FovTarget - args.delta * 5f, 10f, 60f);
        if (Math.Abs(target - ItemPathfinderWalkingStick.FovTarget) > 0.01f)
        {
            ItemPathfinderWalkingStick.FovTarget = target;
            ItemPathfinderWalkingStick.PlayClick();
        }
        args.SetHandled(true);
    }

    public override void OnMouseDown(MouseEvent args) { }
    public override void OnMouseUp(MouseEvent args) { }
    public override void OnMouseMove(MouseEvent args) { }
}
