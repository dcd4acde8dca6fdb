// Stand-in for the host game's API.
using Vintagestory.API.Client;

namespace Vintagestory.GameContent
{
    /// <summary>The character creation screen.</summary>
    public class GuiDialogCreateCharacter : GuiDialog
    {
        public GuiDialogCreateCharacter(ICoreClientAPI capi) : base(capi) { }

        public override string ToggleKeyCombinationCode => null;

        public override void OnGuiOpened() { }

        public override void OnGuiClosed() { }
    }
}
