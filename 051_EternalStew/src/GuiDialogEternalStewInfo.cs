/*
 * Shows a closable popup with a title bar and a wrapping plain-text body. The constructor and
 * SetText both store the text and rebuild the whole composer, discarding the previous one. Width
 * is chosen before composing by measuring each line of the text. Height starts at a fixed value
 * and is then recomputed from the text element's auto-sized bounds after the first compose.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace EternalStew;

/// <summary>Minimal block info popup: title + plain body text.</summary>
public class GuiDialogEternalStewInfo : GuiDialogGeneric
{
    /// <summary>
    /// These minimums keep the panel usable for very short text or a single line.
    /// </summary>
    private const int MinDialogWidth = 360;
    private const int MinDialogHeight = 80;
    private const int ExtraBottomPad = 6;
    private const string TextElementKey = "infoText";

    private readonly CairoFont bodyFont;
    private string bodyText;

    public GuiDialogEternalStewInfo(ICoreClientAPI capi, string title, string text)
        : base(title ?? "", capi)
    {
        bodyFont = CairoFont.WhiteSmallText().WithLineHeightMultiplier(1.15f);
        bodyText = text ?? string.Empty;
        ComposeDialog();
    }

    public void SetText(string title, string text)
    {
        DialogTitle = title ?? "";
        bodyText = text ?? string.Empty;
        ComposeDialog();
    }

    private void ComposeDialog()
    {
        // The old composer is disposed first because ComposeDialog runs again on every SetText.
        SingleComposer?.Dispose();

        double padX = GuiStyle.ElementToDialogPadding;
        double padY = GuiStyle.ElementToDialogPadding;
        double maxLineW = GetMaxLineWidth(bodyText, bodyFont);

        // If the widest line plus both side paddings comes to less than 360, the minimum width is
        // used instead.
        double dialogWidth = System.Math.Max(MinDialogWidth, maxLineW + padX * 2);
        // This provisional height ignores the text; it is replaced below once the wrapped text
        // height is known.
        double dialogHeight = System.Math.Max(MinDialogHeight, GuiStyle.TitleBarHeight + padY * 2 + 20);
        double innerWidth = dialogWidth - padX * 2;

        ElementBounds dialogBounds = ElementBounds.Fixed(0, 0, dialogWidth, dialogHeight);

        // Centers the popup on screen, shifted left by the screen padding.
        ElementBounds bgDialogBounds = ElementStdBounds.AutosizedMainDialog
            .WithAlignment(EnumDialogArea.CenterMiddle)
            .WithFixedAlignmentOffset(-GuiStyle.DialogToScreenPadding, 0.0);

        ElementBounds textBounds = ElementBounds.Fixed(
            padX,
            GuiStyle.TitleBarHeight + padY,
            innerWidth,
            dialogHeight - GuiStyle.TitleBarHeight - padY * 2);

        GuiComposer compo = capi.Gui
            .CreateCompo("eternalstewinfo", bgDialogBounds)
            .AddShadedDialogBG(dialogBounds)
            .AddDialogTitleBar(DialogTitle, () => TryClose())
            .BeginChildElements(dialogBounds);

        GuiElementDynamicTextHelper.AddDynamicText(compo, bodyText, bodyFont, textBounds, TextElementKey);

        compo.EndChildElements();

        SingleComposer = compo.Compose();

        // Text height depends on wrapping; measure after compose and fit the panel.
        GuiElementDynamicText dyn = GuiElementDynamicTextHelper.GetDynamicText(SingleComposer, TextElementKey);
        if (dyn != null)
        {
            dyn.SetNewText(bodyText, true, true);
            // The new bottom edge is the text top, plus the measured text height, plus the bottom
            // padding and 6 extra pixels.
            dialogBounds.fixedHeight = textBounds.fixedY + textBounds.fixedHeight + padY + ExtraBottomPad;
            dialogBounds.MarkDirtyRecursive();
            dialogBounds.CalcWorldBounds();
            // Recomposing lets the background and title bar pick up the new height.
            SingleComposer.ReCompose();
        }
    }

    /// <summary>
    /// Measures each line on its own, using a fresh 1x1 probe that AutoBoxSize resizes. Carriage
    /// returns are stripped so a CRLF counts as one break. The result is at least 1, which is also
    /// what null or empty text returns.
    /// </summary>
    private static double GetMaxLineWidth(string text, CairoFont font)
    {
        if (string.IsNullOrEmpty(text)) return 1;

        double max = 1;
        string[] lines = text.Replace("\r", "").Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            var probe = ElementBounds.Fixed(0, 0, 1, 1);
            font.AutoBoxSize(lines[i] ?? string.Empty, probe, false);
            max = System.Math.Max(max, probe.fixedWidth);
        }
        return max;
    }
}
