/*
 * Shows a small centred dialog titled "Error" with a message and a close button in its title bar.
 * The constructor composes it fully, so a caller only creates it and calls TryOpen, as UrlManager
 * does. The empty toggle key code gives it no hotkey.
 */
using Vintagestory.API.Client;

namespace VSServerPanel.Gui;

public class GuiMessageBox : GuiDialog
{
    public override string ToggleKeyCombinationCode => "";

    public GuiMessageBox(ICoreClientAPI capi, string message) : base(capi)
    {
        SetupMessagePanel(message);
    }

    private void SetupMessagePanel(string message)
    {
        var bounds = ElementStdBounds
            .AutosizedMainDialog
            .WithAlignment(EnumDialogArea.CenterMiddle);

        var textBounds = ElementBounds
            .Fixed(0, 40, 300, 100);

        var backgroundBounds = ElementBounds
            .Fill
            .WithFixedPadding(GuiStyle.ElementToDialogPadding);

        // Fitting the background to its child makes the dialog follow the fixed 300 by 100 text
        // area, set 40 down to clear the title bar.
        backgroundBounds.BothSizing = ElementSizing.FitToChildren;
        backgroundBounds.WithChildren(textBounds);

        SingleComposer = capi.Gui.CreateCompo("Message Box", bounds)
            .AddShadedDialogBG(backgroundBounds)
            .AddDialogTitleBar("Error", OnTitleBarCloseClicked)
            .AddStaticText(message, CairoFont.WhiteDetailText(), textBounds)
            .Compose();
    }

    private void OnTitleBarCloseClicked()
    {
        TryClose();
    }
}
