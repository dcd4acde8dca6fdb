// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    public abstract class GuiDialogGeneric : GuiDialog
    {
        public virtual string DialogTitle { get; set; }

        protected GuiDialogGeneric(string dialogTitle, ICoreClientAPI capi) : base(capi) { DialogTitle = dialogTitle; }

        public override string ToggleKeyCombinationCode => null;

        public virtual void OnTitleBarClose() => TryClose();
    }
}
