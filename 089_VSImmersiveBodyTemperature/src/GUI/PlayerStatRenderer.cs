/*
 * Adds a felt-temperature row with a hover tooltip to the character dialog's player stats panel.
 * Initialize must run first: it finds the loaded character dialog, hooks its open, close and
 * extra-compose events, and caches a reflected handle to the composer's private static element
 * dictionary. Compose positions the new row from the bounds of the existing stat elements and then
 * recomposes. While the dialog is open, a listener on the bodyTemp watched attribute refreshes the
 * value text and tooltip from the player's temperature tree, and closing the dialog removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;

namespace VS_ImmersiveBodyTemperature.GUI;

public static class PlayerStatRenderer {

    private static FieldInfo _staticElementsField;

    private const string ApparentTemperatureText = "apparentTempText";
    private const string ApparentTemperatureValue = "apparentTempValue";
    private const string ApparentTemperatureTooltip = "apparentTempTooltip";
    private const string PlayerStatComposer = "playerstats";

    private const string BodyTemperatureTreeKey = "bodyTemp";

    private static ICoreClientAPI _capi;
    private static GuiDialogCharacterBase _dialog;

    public static void Initialize(ICoreClientAPI capi) {
        _capi = capi;
        // Takes the first loaded dialog that derives from GuiDialogCharacterBase.
        _dialog = capi.Gui.LoadedGuis.Find(static dlg => dlg is GuiDialogCharacterBase) as GuiDialogCharacterBase;
        _dialog.OnOpened += OnOpened;
        _dialog.OnClosed += OnClosed;
        _dialog.ComposeExtraGuis += Compose;

        // Reflected access to GuiComposer's non-public staticElements dictionary, which Compose
        // reads to locate the existing stat labels.
        _staticElementsField = typeof(GuiComposer)
            .GetField("staticElements", BindingFlags.Instance | BindingFlags.NonPublic);
    }


    private static void OnClosed() {
        // Removing the listener on close stops refreshes while the dialog is hidden.
        _capi.World.Player.Entity.WatchedAttributes.UnregisterListener(UpdateFeltTemperature);
    }

    private static void OnOpened() {
        _capi.World.Player.Entity.WatchedAttributes.RegisterModifiedListener(BodyTemperatureTreeKey, UpdateFeltTemperature);
    }

    // The hack that puts texts under character info!
    private static void Compose() {

        GuiComposer composer = _dialog.Composers[PlayerStatComposer];
        List<GuiElement> staticElements = new(((Dictionary<string, GuiElement>)_staticElementsField?.GetValue(composer)).Values);
        // Sorts bottom rows first by larger absFixedY, and left to right within a row. Index 0 is
        // then the left-most element of the lowest row, and Last() is the right-most element of
        // the top row.
        staticElements = staticElements.OrderByDescending(static x => x.Bounds.absFixedY).ThenBy(static x => x.Bounds.absFixedX).ToList();

        // The value text is placed at a fixed x of 165.
        ElementBounds defaultRightBounds = ElementBounds.Fixed(165, 0, 120, 20);
        ElementBounds lastElementBounds = staticElements.Last().Bounds;

        var leftBounds = staticElements[0].Bounds.FlatCopy()
            .WithFixedX((int)lastElementBounds.fixedX);

        ElementBounds rightBounds = staticElements[1].Bounds.FlatCopy();

        // Composed is cleared before the new elements are added; ReCompose at the end rebuilds the
        // composer with them.
        composer.Composed = false;

        // leftBounds is replaced by a copy one row below, and both the value text and the hover
        // area use this new row.
        composer.AddStaticText(
            Lang.Get("vs_immersivebodytemperature:felt-temperature"),
            CairoFont.WhiteDetailText(), leftBounds = leftBounds.BelowCopy(0, 0, 0, 0),
            key: ApparentTemperatureText
        );

        (string, CairoFont) apparent = GetApparentTemperature();
        // The local function reads leftBounds after that reassignment, so the value lands on the
        // same row as the label.
        ElementBounds textBounds = GetTextBounds();

        composer.AddRichtext(apparent.Item1, apparent.Item2, textBounds, key: ApparentTemperatureValue);

        string[] tooltipFormatted = GetApparentTemperatureTooltip().Split('\n');

        // Allows 20 units of height per tooltip line, with at least 20; a four-line tooltip gives
        // 80.
        double boundsHeight = Math.Max(20.0, tooltipFormatted.Length * 20.0);

        // The hover area spans from the label's x to the right edge of the value text.
        ElementBounds hoverBounds = leftBounds.FlatCopy()
            .WithFixedWidth(textBounds.fixedX + textBounds.fixedWidth - leftBounds.fixedX)
            .WithFixedHeight(boundsHeight);

        composer.AddHoverText(
            GetApparentTemperatureTooltip(),
            CairoFont.WhiteDetailText(), 220,
            hoverBounds, key: ApparentTemperatureTooltip
        );

        composer.ReCompose();
        return;

        ElementBounds GetTextBounds() {
            return rightBounds.FlatCopy().WithFixedPosition(defaultRightBounds.fixedX, leftBounds.fixedY);
        }
    }

    private static void UpdateFeltTemperature() {

        GuiComposer composer = _dialog.Composers[PlayerStatComposer];

        var richtext = composer.GetRichtext(ApparentTemperatureValue);

        (string text, CairoFont font) = GetApparentTemperature();
        // If Compose has not added the element, GetRichtext finds nothing and no update happens.
        richtext?.SetNewText(text, font);

        composer.GetHoverText(ApparentTemperatureTooltip)?.SetNewText(GetApparentTemperatureTooltip());
    }

    private static (string, CairoFont) GetApparentTemperature() {

        // The TryParse result is ignored; a missing or unmatched string leaves temp as Comfy. The
        // language key is the lower-cased name, so Freezing looks up
        // vs_immersivebodytemperature:freezing.
        Enum.TryParse(_capi.World.Player.Entity.GetTempTree().GetString("apparentTemp"), out ApparentTemperature temp);
        var font = CairoFont.WhiteDetailText();
        string lang = Lang.Get($"vs_immersivebodytemperature:{temp.ToString().ToLower()}");
        // Each case sets the RGB channels; Comfy matches no case and keeps the default detail-text
        // colour.
        switch (temp) {
            case ApparentTemperature.Cold:
                font.Color[0] = 0.4;
                font.Color[1] = 0.7;
                font.Color[2] = 1.0;
                return (lang, font);
            case ApparentTemperature.Freezing:
                font.Color[0] = 0.2;
                font.Color[1] = 0.5;
                font.Color[2] = 1.0;
                return (lang, font);
            case ApparentTemperature.Warm:
                font.Color[0] = 1.0;
                font.Color[1] = 0.6;
                font.Color[2] = 0.2;
                return (lang, font);
            case ApparentTemperature.Hot:
                font.Color[0] = 1.0;
                font.Color[1] = 0.2;
                font.Color[2] = 0.0;
                return (lang, font);
        }

        return (lang, font);
    }

    private static string GetApparentTemperatureTooltip() {

        var tempAttributesTree = _capi.World?.Player?.Entity?.GetTempTree();
        var modifiersAttribute = tempAttributesTree?.GetTreeAttribute("modifiers");
        // With no modifiers subtree, or an empty one, the tooltip is just the localized
        // no-modifiers message.
        if (modifiersAttribute == null || modifiersAttribute.Count == 0) return Lang.Get("vs_immersivebodytemperature:no-temperature-modifiers");

        var bodyTempC = tempAttributesTree?.GetFloat("apparentTempC") ?? 20.0f;
        var lines = new List<string>();

        // The felt temperature comes first and is followed by a separator line, ahead of the
        // individual modifiers.
        AddModifier("felt-temperature", bodyTempC, true);
        lines.Add("--------------------------------------------");

        foreach (var (key, attr) in modifiersAttribute) {
            if (attr is FloatAttribute floatAttr) {
                var modifier = floatAttr.value;
                // Modifiers smaller than 0.05 in magnitude are left out; for example, -0.03 is
                // skipped.
                if (Math.Abs(modifier) < 0.05f) continue;

                // The environment modifier is formatted with the same flag as the felt-temperature
                // line, and all others with the default.
                if (key == "modifier-environment") AddModifier(key, modifier, true);
                else AddModifier(key, modifier);
            }
        }

        if (lines.Count == 0) return Lang.Get("vs_immersivebodytemperature:no-temperature-modifiers");

        return string.Join("\n", lines);

        void AddModifier(string key, float modifier, bool isBodyTemp = false) {
            // Only positive values get an explicit plus sign; zero gets none.
            string sign = modifier > 0 ? "+" : "";
            lines.Add($"{Lang.Get($"vs_immersivebodytemperature:{key}")}: {sign}{modifier.ToTemperatureString(isBodyTemp)}");
        }
    }
}
