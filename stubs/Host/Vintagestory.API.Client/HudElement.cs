// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>A dialog drawn as part of the HUD.</summary>
    public abstract class HudElement : GuiDialog
    {
        protected HudElement(ICoreClientAPI capi) : base(capi) { }
        public override EnumDialogType DialogType => EnumDialogType.HUD;
        public override bool Focusable => false;
        public override string ToggleKeyCombinationCode => null;
    }
}
