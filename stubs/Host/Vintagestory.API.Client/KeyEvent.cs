// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    public class KeyEvent
    {
        public int KeyCode;
        public int KeyCode2;
        public char KeyChar;
        public bool Handled;
        public bool CtrlPressed;
        public bool CommandPressed;
        public bool ShiftPressed;
        public bool AltPressed;
    }

    public class MouseEvent
    {
        public int X;
        public int Y;
        public int DeltaX;
        public int DeltaY;
        public EnumMouseButton Button;
        public bool Handled;
        public MouseEvent() { }
        public MouseEvent(int x, int y, EnumMouseButton button = EnumMouseButton.None) { X = x; Y = y; Button = button; }
    }

    public enum EnumMouseButton { Left = 0, Middle = 1, Right = 2, Button4 = 3, Button5 = 4, None = 255 }
}
