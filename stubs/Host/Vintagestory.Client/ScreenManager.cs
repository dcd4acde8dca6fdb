// Stand-in for the host game's API.
namespace Vintagestory.Client
{
    /// <summary>The client's screen manager; here only its hotkey manager, set when the client starts.</summary>
    public class ScreenManager
    {
        public static HotkeyManager hotkeyManager;
    }
}
