/*
 * Draws a small, non-focusable HUD panel listing the local player's active stew effects. It reads
 * four watched attributes: a warmth bonus and a hunger-rate bonus, each with an expiry in Unix
 * milliseconds. An effect counts only while its bonus is nonzero (positive for warmth) and its
 * expiry lies after the current UTC time. HasActiveEffects lets a caller decide whether to open
 * the panel. UpdateHud then rebuilds the text, resizes the panel by a fixed step per line, and
 * recomposes only when the text or height changed. The composer is built once in the constructor,
 * and later updates only resize its bounds and swap its text.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace EternalStew;

public class GuiHudEternalStewBuffs : HudElement
{
    public override bool Focusable => false;

    /// <summary>
    /// Expiries are compared against wall-clock Unix milliseconds, not game time.
    /// </summary>
    private const string WarmHudBonusAttrKey = "esStewWarmBonusC";
    private const string WarmHudExpiryAttrKey = "esStewWarmExpiryMs";
    private const string HungerHudBonusAttrKey = "esStewHungerRateBonus";
    private const string HungerHudExpiryAttrKey = "esStewHungerRateExpiryMs";

    private const string TextElementKey = "stewbuffs";

    private const int HudWidth = 240;
    /// <summary>
    /// One line uses 80 px, and each extra line adds 18, so two lines give 98.
    /// </summary>
    private const int HudHeightSingleLine = 80;
    private const int HudExtraLineHeight = 18;

    private readonly ICoreClientAPI capi;
    private ElementBounds hudBounds;
    private ElementBounds bgBounds;
    private ElementBounds textBounds;
    private double padX;
    private double padY;
    private double textTop;
    /// <summary>
    /// Holds the last text pushed to the element, letting UpdateHud skip a recompose when nothing
    /// changed.
    /// </summary>
    private string lastText;

    public GuiHudEternalStewBuffs(ICoreClientAPI capi) : base(capi)
    {
        this.capi = capi;
        SetupDialog();
    }

    public bool HasActiveEffects()
    {
        EntityPlayer player = capi?.World?.Player?.Entity;
        if (player == null) return false;

        // Uses the same tests as BuildHudText, so the panel opens when the text would be
        // non-empty.
        DateTimeOffset now = DateTimeOffset.UtcNow;
        long nowMs = now.ToUnixTimeMilliseconds();

        float warmBonus = player.WatchedAttributes.GetFloat(WarmHudBonusAttrKey, 0f);
        long warmExpiry = player.WatchedAttributes.GetLong(WarmHudExpiryAttrKey, 0);
        bool warmActive = warmBonus > 0 && warmExpiry > nowMs;

        float hungerBonus = player.WatchedAttributes.GetFloat(HungerHudBonusAttrKey, 0f);
        long hungerExpiry = player.WatchedAttributes.GetLong(HungerHudExpiryAttrKey, 0L);
        // The hunger bonus may be negative, and magnitudes at or below 0.0001 count as no effect.
        bool hungerActive = Math.Abs(hungerBonus) > 0.0001f && hungerExpiry > nowMs;

        return warmActive || hungerActive;
    }

    public void UpdateHud()
    {
        // Nothing is done until the composer from SetupDialog has been composed.
        if (SingleComposer == null || !SingleComposer.Composed) return;

        string text = BuildHudText(out int lineCount);
        // Bounds are resized before the comparison, so a line-count change forces a recompose even
        // when the text is identical.
        bool layoutChanged = UpdateBoundsForLineCount(lineCount);
        if (text == lastText && !layoutChanged) return;

        lastText = text;
        GuiElementDynamicText dynText = GuiElementDynamicTextHelper.GetDynamicText(SingleComposer, TextElementKey);
        dynText?.SetNewText(text, true);
        SingleComposer.ReCompose();
    }

    private void SetupDialog()
    {
        hudBounds = ElementBounds.Fixed(10, 80, HudWidth, HudHeightSingleLine);
        bgBounds = ElementBounds.Fixed(0, 0, HudWidth, HudHeightSingleLine);

        padX = GuiStyle.ElementToDialogPadding;
        padY = GuiStyle.ElementToDialogPadding;
        // The text starts 2 px below the title bar plus padding, and textTop is reused when
        // resizing.
        textTop = GuiStyle.TitleBarHeight + padY + 2;

        textBounds = ElementBounds.Fixed(
            padX,
            textTop,
            HudWidth - padX * 2,
            HudHeightSingleLine - textTop - padY
        );

        CairoFont titleFont = CairoFont.WhiteSmallText();
        CairoFont bodyFont = CairoFont.WhiteSmallText()
            .WithLineHeightMultiplier(1.15f);

        // The text starts empty and is filled in by the first UpdateHud.
        SingleComposer = capi.Gui
            .CreateCompo("eternalstewhud", hudBounds)
            .AddShadedDialogBG(bgBounds, true, 3, 0.85f)
            .AddDialogTitleBar("Eternal Stew", null, titleFont)
            .AddDynamicText("", bodyFont, textBounds, TextElementKey)
            .Compose();
    }

    private string BuildHudText(out int lineCount)
    {
        EntityPlayer player = capi?.World?.Player?.Entity;
        if (player == null)
        {
            lineCount = 0;
            return string.Empty;
        }

        DateTimeOffset now = DateTimeOffset.UtcNow;
        long nowMs = now.ToUnixTimeMilliseconds();
        List<string> lines = new List<string>();

        float warmBonus = player.WatchedAttributes.GetFloat(WarmHudBonusAttrKey, 0f);
        long warmExpiry = player.WatchedAttributes.GetLong(WarmHudExpiryAttrKey, 0);
        if (warmExpiry > nowMs && warmBonus > 0)
        {
            // The 0.# format drops a trailing zero, so 1.5 shows as "+1.5 C" and 2.0 as "+2 C".
            lines.Add($"Warmth +{warmBonus:0.#} C");
        }

        float hungerBonus = player.WatchedAttributes.GetFloat(HungerHudBonusAttrKey, 0f);
        long hungerExpiry = player.WatchedAttributes.GetLong(HungerHudExpiryAttrKey, 0L);
        if (hungerExpiry > nowMs && Math.Abs(hungerBonus) > 0.0001f)
        {
            // Rounding up means 1200 ms left shows as 2s, and the countdown never reads 0 before
            // expiry.
            int durationSec = (int)Math.Ceiling((hungerExpiry - nowMs) / 1000.0);
            string durationStr = FormatDurationShort(durationSec);
            // The fraction becomes a signed whole percent, so 0.1 shows "+10%" and -0.25 shows
            // "-25%".
            float pct = hungerBonus * 100f;
            lines.Add($"Hunger rate {pct:+0;-0;0}% ({durationStr})");
        }

        lineCount = lines.Count;
        if (lines.Count == 0) return string.Empty;

        var sb = new System.Text.StringBuilder();
        for (int i = 0; i < lines.Count; i++) sb.AppendLine(lines[i]);
        return sb.ToString().TrimEnd();
    }

    private bool UpdateBoundsForLineCount(int lineCount)
    {
        if (hudBounds == null || bgBounds == null || textBounds == null) return false;

        // Zero lines are treated as one so the panel never drops below its single-line height.
        int lines = Math.Max(1, lineCount);
        int height = HudHeightSingleLine + (lines - 1) * HudExtraLineHeight;

        // Avoid unnecessary rebounds/relayout.
        if (Math.Abs(hudBounds.fixedHeight - height) < 0.1) return false;

        hudBounds.fixedHeight = height;
        bgBounds.fixedHeight = height;
        // The text area follows the panel height, less the top offset and the bottom padding.
        textBounds.fixedHeight = height - textTop - padY;

        hudBounds.MarkDirtyRecursive();
        hudBounds.CalcWorldBounds();
        bgBounds.MarkDirtyRecursive();
        bgBounds.CalcWorldBounds();
        textBounds.MarkDirtyRecursive();
        textBounds.CalcWorldBounds();
        return true;
    }

    /// <summary>
    /// Formats a duration as "45s" under a minute and m:ss otherwise (125 gives "2:05"). Zero or
    /// negative input gives "0s".
    /// </summary>
    private static string FormatDurationShort(int durationSec)
    {
        if (durationSec <= 0) return "0s";
        if (durationSec < 60) return $"{durationSec}s";
        int mins = durationSec / 60;
        int secs = durationSec % 60;
        return $"{mins}:{secs:00}";
    }
}
