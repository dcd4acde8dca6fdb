// Stand-in for the host game's API.
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public class EntityControls
    {
        /// <summary>Whether the controls move the entity on their own (not along its view), and whether they changed since sent.</summary>
        public bool DetachedMode;
        public bool Dirty;
        public bool Forward, Backward, Left, Right, Jump, Sprint, Up, Down, FloorSitting, LeftMouseDown, RightMouseDown, CtrlKey, ShiftKey;
        public bool Sneak { get; set; }
        public Vec3d WalkVector = new Vec3d();
        public float MovespeedMultiplier = 1;
        public EnumHandInteract HandUse;
        public bool TriesToMove => Forward || Backward || Left || Right;
        public bool IsFlying, Gliding;
        /// <summary>The entity holds on to a ladder or other climbable block.</summary>
        public bool IsClimbing;
        /// <summary>Called when a control is switched; a handler that sets PreventSubsequent keeps the switch from happening.</summary>
        public OnEntityAction OnAction;

        /// <summary>Switches a control as its driver would: OnAction may refuse it, else the control's flag takes the value.</summary>
        public void PerformAction(EnumEntityAction action, bool on)
        {
            var handled = EnumHandling.PassThrough;
            OnAction?.Invoke(action, on, ref handled);
            if (handled != EnumHandling.PassThrough) return;
            switch (action)
            {
                case EnumEntityAction.Forward: Forward = on; break;
                case EnumEntityAction.Backward: Backward = on; break;
                case EnumEntityAction.Left: Left = on; break;
                case EnumEntityAction.Right: Right = on; break;
                case EnumEntityAction.Jump: Jump = on; break;
                case EnumEntityAction.Sneak: Sneak = on; break;
                case EnumEntityAction.Sprint: Sprint = on; break;
                case EnumEntityAction.Glide: Gliding = on; break;
                case EnumEntityAction.FloorSit: FloorSitting = on; break;
                case EnumEntityAction.LeftMouseDown: LeftMouseDown = on; break;
                case EnumEntityAction.RightMouseDown: RightMouseDown = on; break;
                case EnumEntityAction.Up: Up = on; break;
                case EnumEntityAction.Down: Down = on; break;
                case EnumEntityAction.CtrlKey: CtrlKey = on; break;
                case EnumEntityAction.ShiftKey: ShiftKey = on; break;
            }
        }
    }
}
