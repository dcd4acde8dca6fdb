// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    public abstract class GuiDialogGeneric : GuiDialog
    {
        public virtual string DialogTitle { get; set; }
        /// <summary>Values the dialog shows, set by its block entity.</summary>
        public Vintagestory.API.Datastructures.SyncedTreeAttribute Attributes = new Vintagestory.API.Datastructures.SyncedTreeAttribute();

        protected GuiDialogGeneric(string dialogTitle, ICoreClientAPI capi) : base(capi) { DialogTitle = dialogTitle; }

        public override string ToggleKeyCombinationCode => null;

        public virtual void OnTitleBarClose() => TryClose();
    }
}
