/*
 * Lists an atlas's entries as buttons, with an optional remove button on each row and a capacity
 * line at the top. Clicking an entry opens AtlasEntryEditDialog on that same entry object.
 * Removals and edits both call the owner's save callback and then Recompose, which disposes the
 * composer and rebuilds the whole layout from the changed data. Removal is refused while the sun
 * is above the horizon at the player's position.
 */
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;

namespace AdAstra.Items;

public class AtlasGuiDialog : GuiDialog
{
    private readonly AtlasData _data;
    private readonly string _title;
    private readonly Action _save;

    public override string ToggleKeyCombinationCode => null;

    public AtlasGuiDialog(ICoreClientAPI capi, AtlasData data, string title, Action save) : base(capi)
    {
        _data = data;
        _title = title;
        _save = save;
        Compose();
    }

    private void Compose()
    {
        int entryCount = _data.Entries.Count;
        // The list grows by 28 per entry after a 32 header band; for example, 10 entries give 312,
        // and the dialog is 40+312+10=362. The clamp to 120–560 raises an empty atlas from 82 to
        // 120 and holds the height at 560 from 18 entries on.
        double listHeight = 32.0 + entryCount * 28.0;
        double dialogHeight = 40.0 + listHeight + 10.0;
        dialogHeight = GameMath.Clamp(dialogHeight, 120.0, 560.0);

        ElementBounds dialogBounds = new ElementBounds
        {
            Alignment = EnumDialogArea.CenterMiddle,
            BothSizing = ElementSizing.Fixed,
            fixedWidth = 400.0,
            fixedHeight = dialogHeight
        };

        GuiComposer composer = capi.Gui
            .CreateCompo("adastra:atlas-contents", dialogBounds)
            .AddShadedDialogBG(ElementBounds.Fill, true, 5.0, 0.75f)
            .AddDialogTitleBar(_title, () => TryClose())
            .BeginChildElements();

        string capacityText = BuildCapacityText();
        composer.AddStaticText(capacityText, CairoFont.WhiteSmallText().WithColor(new[] { 0.75, 0.75, 0.75, 1.0 }), ElementBounds.Fixed(10.0, 40.0, 380.0, 22.0));

        if (entryCount == 0)
        {
            composer.AddStaticText("No entries yet. Shift+right-click a star or constellation.", CairoFont.WhiteSmallText().WithColor(new[] { 0.6, 0.6, 0.6, 1.0 }), ElementBounds.Fixed(10.0, 72.0, 380.0, 56.0));
        }
        else
        {
            double y = 72.0;
            // When removal is allowed, entry buttons are 30 narrower to fit the 26-wide remove
            // button plus a 4 gap.
            double entryWidth = 380.0 - (_data.CanRemove ? 30.0 : 0.0);

            for (int i = 0; i < _data.Entries.Count; i++)
            {
                AtlasEntry entry = _data.Entries[i];
                string label = string.IsNullOrEmpty(entry.PlayerName) ? entry.Code : entry.PlayerName;
                if (entry.IsConstellation)
                {
                    label += "  ★";
                }

                ElementBounds entryBounds = ElementBounds.Fixed(10.0, y, entryWidth, 24.0);
                // Copies the loop index so each lambda captures its own row rather than the single
                // shared loop variable.
                int capturedIndex = i;

                composer.AddSmallButton(label, () =>
                {
                    OpenEntryEditor(_data.Entries[capturedIndex]);
                    return true;
                }, entryBounds, EnumButtonStyle.Small);

                if (_data.CanRemove)
                {
                    ElementBounds removeBounds = ElementBounds.Fixed(10.0 + entryWidth + 4.0, y, 26.0, 24.0);
                    composer.AddSmallButton("×", () =>
                    {
                        if (IsDaytime())
                        {
                            capi.World.Player.ShowChatNotification("[AdAstra] Stars aren't visible during the day.");
                            return true;
                        }

                        // The entry is read by index at click time; every change rebuilds the
                        // buttons, which keeps the indices in step with the list.
                        _data.Remove(_data.Entries[capturedIndex].Code);
                        _save();
                        Recompose();
                        return true;
                    }, removeBounds, EnumButtonStyle.Small);
                }

                y += 28.0;
            }
        }

        SingleComposer = composer.EndChildElements().Compose(true);
    }

    private void Recompose()
    {
        SingleComposer?.Dispose();
        Compose();
    }

    private void OpenEntryEditor(AtlasEntry entry)
    {
        new AtlasEntryEditDialog(capi, entry, () =>
        {
            _save();
            Recompose();
        }).TryOpen();
    }

    private bool IsDaytime()
    {
        Vec3d playerPos = capi.World.Player?.Entity?.Pos?.XYZ ?? new Vec3d();
        // It counts as daytime when the sun vector's Y is positive at the player's position,
        // falling back to the origin when there is no player entity.
        return capi.World.Calendar.GetSunPosition(playerPos, capi.World.Calendar.TotalDays).Y > 0f;
    }

    private string BuildCapacityText()
    {
        var text = new StringBuilder();

        // A finite total cap is shown on its own. Otherwise each finite per-kind cap is shown, and
        // when all are unlimited the text is empty. Trim drops the trailing spaces left when only
        // the star cap appears.
        if (_data.MaxTotal != int.MaxValue)
        {
            text.Append($"Entries: {_data.TotalCount} / {_data.MaxTotal}");
        }
        else
        {
            if (_data.MaxStars != int.MaxValue)
            {
                text.Append($"Stars: {_data.StarCount}/{_data.MaxStars}  ");
            }
            if (_data.MaxConstellations != int.MaxValue)
            {
                text.Append($"Constellations: {_data.ConstellationCount}/{_data.MaxConstellations}");
            }
        }

        return text.ToString().Trim();
    }
}
