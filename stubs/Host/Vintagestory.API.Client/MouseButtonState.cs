// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>Which mouse buttons are held.</summary>
    public class MouseButtonState
    {
        public bool Left, Middle, Right;
    }
}
