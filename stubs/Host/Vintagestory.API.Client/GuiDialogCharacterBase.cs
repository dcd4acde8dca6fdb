// Stand-in for the host game's API.
using System;

namespace Vintagestory.API.Client
{
    /// <summary>The character dialog; other code adds its own rows when ComposeExtraGuis is raised.</summary>
    public abstract class GuiDialogCharacterBase : GuiDialog
    {
        protected GuiDialogCharacterBase(ICoreClientAPI capi) : base(capi) { }

        /// <summary>Raised after the dialog composed its own parts.</summary>
        public event Action ComposeExtraGuis;

        protected void OnComposeExtraGuis() => ComposeExtraGuis?.Invoke();
    }
}
