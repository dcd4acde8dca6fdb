// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public class EntityControls
    {
        public bool Forward, Backward, Left, Right, Jump, Sneak, Sprint, Up, Down, FloorSitting, LeftMouseDown, RightMouseDown, CtrlKey, ShiftKey;
        public float MovespeedMultiplier = 1;
        public EnumHandInteract HandUse;
        public bool TriesToMove => Forward || Backward || Left || Right;
    }
}
