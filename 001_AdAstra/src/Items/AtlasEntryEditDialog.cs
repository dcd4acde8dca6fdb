/*
 * A small form for renaming one atlas entry and editing its note. Compose lays out a header, two
 * text inputs and Save/Cancel buttons. It fills the inputs from the entry after composing, because
 * the inputs exist only once the composer is built. Save writes the trimmed text straight into the
 * AtlasEntry object it was given, then calls the callback so the owner can persist and redraw.
 * Cancel closes without touching the entry.
 */
using System;
using Vintagestory.API.Client;

namespace AdAstra.Items;

public class AtlasEntryEditDialog : GuiDialog
{
    private readonly AtlasEntry _entry;
    private readonly Action _onSave;

    public override string ToggleKeyCombinationCode => null;

    public AtlasEntryEditDialog(ICoreClientAPI capi, AtlasEntry entry, Action onSave) : base(capi)
    {
        _entry = entry;
        _onSave = onSave;
        Compose();
    }

    private void Compose()
    {
        // Running vertical cursor that starts below the title bar; each row advances it by the
        // row's height plus spacing.
        double y = 40.0;

        ElementBounds dialogBounds = new ElementBounds
        {
            Alignment = EnumDialogArea.CenterMiddle,
            BothSizing = ElementSizing.Fixed,
            fixedWidth = 360.0,
            fixedHeight = 210.0
        };

        string header = (_entry.IsConstellation ? "Constellation" : "Object") + ": " + _entry.Code;

        GuiComposer composer = capi.Gui
            .CreateCompo("adastra:atlas-entry-edit", dialogBounds)
            .AddShadedDialogBG(ElementBounds.Fill, true, 5.0, 0.75f)
            .AddDialogTitleBar("Edit Entry", () => TryClose())
            .BeginChildElements();

        composer.AddStaticText(header, CairoFont.WhiteSmallText().WithColor(new[] { 0.65, 0.65, 0.65, 1.0 }), ElementBounds.Fixed(10.0, y, 340.0, 18.0));
        y += 22.0;

        composer.AddStaticText("Name:", CairoFont.WhiteSmallText(), ElementBounds.Fixed(10.0, y, 60.0, 18.0));
        // The empty change handler means the text is read back only when Save runs.
        composer.AddTextInput(ElementBounds.Fixed(74.0, y - 2.0, 272.0, 28.0), _ => { }, CairoFont.WhiteSmallText(), "name");
        y += 34.0;

        composer.AddStaticText("Note:", CairoFont.WhiteSmallText(), ElementBounds.Fixed(10.0, y, 60.0, 18.0));
        composer.AddTextInput(ElementBounds.Fixed(74.0, y - 2.0, 272.0, 28.0), _ => { }, CairoFont.WhiteSmallText(), "note");
        y += 38.0;

        double buttonWidth = 90.0;
        composer.AddSmallButton("Save", Save, ElementBounds.Fixed(10.0, y, buttonWidth, 26.0), EnumButtonStyle.Normal);
        composer.AddSmallButton("Cancel", () =>
        {
            TryClose();
            return true;
        }, ElementBounds.Fixed(10.0 + buttonWidth + 8.0, y, buttonWidth, 26.0), EnumButtonStyle.Normal);

        SingleComposer = composer.EndChildElements().Compose(true);

        SingleComposer.GetTextInput("name").SetValue(_entry.PlayerName);
        SingleComposer.GetTextInput("note").SetValue(_entry.Note);
    }

    private bool Save()
    {
        string name = SingleComposer.GetTextInput("name").GetText().Trim();
        string note = SingleComposer.GetTextInput("note").GetText().Trim();

        // A name equal to the code is stored as empty, so the list falls back to showing the code.
        // For example, code "X" typed as "X" saves "", while "x" is kept because the comparison is
        // case-sensitive.
        _entry.PlayerName = name == _entry.Code ? string.Empty : name;
        _entry.Note = note;

        _onSave();
        TryClose();
        return true;
    }
}
