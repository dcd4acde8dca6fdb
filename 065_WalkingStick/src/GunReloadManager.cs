using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Config;

namespace WalkingStick
{
    /// <summary>
    /// The gun cane's reload dialog: it lists what a reload takes from the hotbar (a slot that the
    /// server's gun settings disable is left out) and raises OnReloadConfirmed when the player
    /// confirms. It opens when made.
    /// </summary>
    public class GunReloadManager : GuiDialog
    {
        public event Action OnReloadConfirmed;

        public override string ToggleKeyCombinationCode => null;

        public GunReloadManager(ICoreClientAPI capi) : base(capi)
        {
            var cfg = WalkingStick.GunConfig;
            var lines = new List<string>();
            if (!cfg.DisablePrimingSlot) lines.Add(Lang.Get("Priming: blasting powder"));
            lines.Add(Lang.Get("Charge: paper cartridge"));
            if (!cfg.DisableWaddingSlot) lines.Add(Lang.Get("Wadding: flax fibers"));

            ElementBounds textBounds = ElementBounds.Fixed(0, 30, 300, 20 * lines.Count);
            ElementBounds buttonBounds = ElementBounds.Fixed(0, 40 + 20 * lines.Count, 120, 25);
            ElementBounds bgBounds = ElementBounds.Fill.WithFixedPadding(GuiStyle.ElementToDialogPadding);
            bgBounds.WithChildren(textBounds, buttonBounds);

            SingleComposer = capi.Gui.CreateCompo("walkingstick-gunreload", ElementStdBounds.AutosizedMainDialog)
                .AddShadedDialogBG(bgBounds)
                .AddDialogTitleBar(Lang.Get("Reload"), () => TryClose())
                .AddStaticText(string.Join("\n", lines), CairoFont.WhiteSmallText(), textBounds)
                .AddSmallButton(Lang.Get("Reload"), OnConfirm, buttonBounds)
                .Compose();
            TryOpen();
        }

        private bool OnConfirm()
        {
            OnReloadConfirmed?.Invoke();
            TryClose();
            return true;
        }

        public override void Dispose()
        {
            TryClose();
            base.Dispose();
        }
    }
}
