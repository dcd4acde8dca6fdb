/*
 * A client-side debug dialog edits the rendered powder fill box of one jar slot, chosen by row
 * count and zero-based slot index. The dialog keeps its own working copy of the box in `box` and
 * reloads it from PowderJarFillDebugState whenever the row count or slot changes. Every slider
 * edit or key nudge writes the box straight back into that shared state and then refreshes nearby
 * jar block entities, so the change shows at once. The controls are built once in ComposeDialog.
 * After that, SyncAllControls and SyncBoxSliders rewrite the slider positions from the fields, so
 * the fields drive the controls and not the other way round.
 */
using System;
using System.Linq;
using Vintagestory.API.MathTools;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace AlteVik.Features.PowderJar;

internal sealed class GuiDialogPowderJarFillDebug : GuiDialog
{
    /// <summary>
    /// The composer looks up these keys through GetDynamicText and GetSlider, so each one must
    /// match the key passed when its element is added in ComposeDialog.
    /// </summary>
    private const string LayoutKey = "layout";
    private const string SlotSliderKey = "slot-index";
    private const string X1SliderKey = "x1";
    private const string Y1SliderKey = "y1";
    private const string Z1SliderKey = "z1";
    private const string X2SliderKey = "x2";
    private const string Y2SliderKey = "y2";
    private const string Z2SliderKey = "z2";
    private const string StatusKey = "status";

    /// <summary>
    /// This index is zero-based, but the slot slider shows it one-based. LoadBoxFromRuntime keeps
    /// it within 0..slotCount-1.
    /// </summary>
    private int selectedSlotIndex;
    /// <summary>
    /// The row count is set to 1 or 2 by the buttons, or read from the looked-at block by
    /// UseLookedJar. It is never below 1.
    /// </summary>
    private int rowCount = 1;
    /// <summary>
    /// This box is a clone returned by GetBoxForDebug, so changing it in place does not touch the
    /// stored override until ApplyToRuntime stores a normalized copy.
    /// </summary>
    private Cuboidf box = new();

    public GuiDialogPowderJarFillDebug(ICoreClientAPI capi) : base(capi)
    {
        // The box must be loaded before ComposeDialog, because composing ends with
        // SyncAllControls, which reads `box` to position the sliders.
        LoadBoxFromRuntime();
        ComposeDialog();
    }

    public override string ToggleKeyCombinationCode => string.Empty;

    /// <summary>
    /// This re-targets the dialog to the jar under the crosshair without chat messages. If the
    /// player is not looking at a jar, nothing changes.
    /// </summary>
    public void RefreshFromLookedJar()
    {
        UseLookedJar(showMessage: false);
    }

    private void ComposeDialog()
    {
        // The first slider row sits at y = 150. Each `y += 52` inside a label's arguments runs
        // before the slider on the same row reads y, so label and slider line up. The rows land at
        // 150, 202, 254, 306, 358, 410 and 462, and the status text at 514 is 56 tall, ending at
        // 570 where the button row starts.
        var dialogBounds = ElementBounds.Fixed(0, 0, 660, 620)
            .WithAlignment(EnumDialogArea.CenterMiddle);
        var contentBounds = ElementBounds.Fixed(20, 45, 620, 20);
        float y = 150;

        SingleComposer = capi.Gui.CreateCompo("altevik-powderjar-fill-debug", dialogBounds)
            .AddShadedDialogBG(ElementBounds.Fill)
            .AddDialogTitleBar("Powder Jar Fill Debug", OnTitleBarClose)
            .AddStaticText(
                "Client-only fill-box editor. This changes rendered powder fill bounds only; jar selection boxes stay unchanged.",
                CairoFont.WhiteSmallText(),
                contentBounds)
            .AddDynamicText(string.Empty, CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, 72, 320, 24), LayoutKey)
            .AddSmallButton("Single Row", OnUseSingleRow, ElementBounds.Fixed(360, 68, 85, 30), EnumButtonStyle.Small)
            .AddSmallButton("Double Row", OnUseDoubleRow, ElementBounds.Fixed(450, 68, 85, 30), EnumButtonStyle.Small)
            .AddSmallButton("Use Looked Jar", OnUseLookedJar, ElementBounds.Fixed(540, 68, 110, 30), EnumButtonStyle.Small)
            .AddStaticText("Nudge keys: Arrow/WASD = X/Z, PageUp/PageDown = Y. Ctrl = coarse, Shift = fine.", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, 105, 620, 20))
            .AddStaticText("Fill Slot", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y, 130, 20))
            .AddSlider(OnSlotIndexChanged, ElementBounds.Fixed(170, y, 320, 20), SlotSliderKey)
            .AddStaticText("x1", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y += 52, 130, 20))
            .AddSlider(OnX1Changed, ElementBounds.Fixed(170, y, 320, 20), X1SliderKey)
            .AddStaticText("y1", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y += 52, 130, 20))
            .AddSlider(OnY1Changed, ElementBounds.Fixed(170, y, 320, 20), Y1SliderKey)
            .AddStaticText("z1", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y += 52, 130, 20))
            .AddSlider(OnZ1Changed, ElementBounds.Fixed(170, y, 320, 20), Z1SliderKey)
            .AddStaticText("x2", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y += 52, 130, 20))
            .AddSlider(OnX2Changed, ElementBounds.Fixed(170, y, 320, 20), X2SliderKey)
            .AddStaticText("y2", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y += 52, 130, 20))
            .AddSlider(OnY2Changed, ElementBounds.Fixed(170, y, 320, 20), Y2SliderKey)
            .AddStaticText("z2", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y += 52, 130, 20))
            .AddSlider(OnZ2Changed, ElementBounds.Fixed(170, y, 320, 20), Z2SliderKey)
            .AddDynamicText(string.Empty, CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y += 52, 620, 56), StatusKey)
            .AddSmallButton("Apply", OnApply, ElementBounds.Fixed(20, 570, 80, 30), EnumButtonStyle.Small)
            .AddSmallButton("Reset Slot", OnResetSlot, ElementBounds.Fixed(110, 570, 95, 30), EnumButtonStyle.Small)
            .AddSmallButton("Reset All", OnResetAll, ElementBounds.Fixed(215, 570, 90, 30), EnumButtonStyle.Small)
            .AddSmallButton("Copy To Clipboard", OnCopyToClipboard, ElementBounds.Fixed(315, 570, 140, 30), EnumButtonStyle.Small)
            .AddSmallButton("Close", OnCloseClicked, ElementBounds.Fixed(560, 570, 80, 30), EnumButtonStyle.Small)
            .Compose();

        // AddSlider is given no value or range, so this call sets every slider's range and
        // position from the current fields.
        SyncAllControls();
    }

    public override void OnKeyDown(KeyEvent args)
    {
        // Ctrl takes precedence over Shift, so pressing both gives the coarse step of 0.010. Up
        // and W move toward negative Z.
        float increment = args.CtrlPressed ? 0.010f : args.ShiftPressed ? 0.001f : 0.005f;
        bool handled = args.KeyCode switch
        {
            (int)GlKeys.Left or (int)GlKeys.A => ApplyNudge(-increment, 0, 0),
            (int)GlKeys.Right or (int)GlKeys.D => ApplyNudge(increment, 0, 0),
            (int)GlKeys.Up or (int)GlKeys.W => ApplyNudge(0, 0, -increment),
            (int)GlKeys.Down or (int)GlKeys.S => ApplyNudge(0, 0, increment),
            (int)GlKeys.PageUp => ApplyNudge(0, increment, 0),
            (int)GlKeys.PageDown => ApplyNudge(0, -increment, 0),
            _ => false
        };

        // Handled keys are marked handled and return before base.OnKeyDown. Any other key falls
        // through to the base handler.
        if (handled)
        {
            args.Handled = true;
            return;
        }

        base.OnKeyDown(args);
    }

    private bool OnUseSingleRow()
    {
        // A slot index valid in the double-row layout may be past the end of the single-row
        // layout, so it is clamped before the box for the new row-count key is loaded.
        rowCount = 1;
        selectedSlotIndex = Math.Clamp(selectedSlotIndex, 0, PowderJarFillDebugState.GetSlotCount(rowCount) - 1);
        LoadBoxFromRuntime();
        SyncAllControls();
        return true;
    }

    private bool OnUseDoubleRow()
    {
        rowCount = 2;
        selectedSlotIndex = Math.Clamp(selectedSlotIndex, 0, PowderJarFillDebugState.GetSlotCount(rowCount) - 1);
        LoadBoxFromRuntime();
        SyncAllControls();
        return true;
    }

    private bool OnUseLookedJar()
    {
        return UseLookedJar(showMessage: true);
    }

    /// <summary>
    /// Every path returns true, matching the button-handler signature. A block counts as a jar if
    /// it is a BlockPowderJar or if its code path starts with "powderjar", ignoring case.
    /// </summary>
    private bool UseLookedJar(bool showMessage)
    {
        var world = capi.World;
        var selection = world?.Player?.CurrentBlockSelection;
        if (world == null || selection == null)
        {
            if (showMessage)
            {
                capi.ShowChatMessage("Look at a powder jar first.");
            }

            return true;
        }

        var block = world.BlockAccessor.GetBlock(selection.Position);
        var blockPath = block?.Code?.Path ?? string.Empty;
        if (block is not BlockPowderJar && !blockPath.StartsWith("powderjar", StringComparison.OrdinalIgnoreCase))
        {
            if (showMessage)
            {
                capi.ShowChatMessage("Look at a powder jar first.");
            }

            return true;
        }

        // The jar's "powderJarRows" attribute gives the row count, defaulting to 1 and floored at
        // 1.
        rowCount = Math.Max(1, block?.Attributes?["powderJarRows"].AsInt(1) ?? 1);
        int slotCount = PowderJarFillDebugState.GetSlotCount(rowCount);
        // The selection box index under the crosshair becomes the slot index. A negative index
        // selects slot 0, and one past the last slot clamps to the last slot.
        selectedSlotIndex = selection.SelectionBoxIndex >= 0
            ? Math.Clamp(selection.SelectionBoxIndex, 0, slotCount - 1)
            : 0;
        LoadBoxFromRuntime();
        SyncAllControls();
        return true;
    }

    private bool OnSlotIndexChanged(int value)
    {
        // The slider runs from 1 to slotCount, so 1 is subtracted to get the zero-based index.
        // Only the box sliders and the status are resynced, since the slot slider already shows
        // the value.
        selectedSlotIndex = Math.Clamp(value - 1, 0, PowderJarFillDebugState.GetSlotCount(rowCount) - 1);
        LoadBoxFromRuntime();
        SyncBoxSliders();
        UpdateStatus();
        return true;
    }

    /// <summary>
    /// Box sliders work in thousandths, so a slider value of 255 stores 0.255. Their range of
    /// -500..1500 covers -0.5..1.5.
    /// </summary>
    private bool OnX1Changed(int value) => UpdateBox(updated => updated.X1 = value / 1000f);
    private bool OnY1Changed(int value) => UpdateBox(updated => updated.Y1 = value / 1000f);
    private bool OnZ1Changed(int value) => UpdateBox(updated => updated.Z1 = value / 1000f);
    private bool OnX2Changed(int value) => UpdateBox(updated => updated.X2 = value / 1000f);
    private bool OnY2Changed(int value) => UpdateBox(updated => updated.Y2 = value / 1000f);
    private bool OnZ2Changed(int value) => UpdateBox(updated => updated.Z2 = value / 1000f);

    /// <summary>
    /// Slider edits and nudges already store the box. Apply stores the current box again and
    /// refreshes nearby jars.
    /// </summary>
    private bool OnApply()
    {
        ApplyToRuntime();
        UpdateStatus();
        return true;
    }

    private bool OnResetSlot()
    {
        // Removing the override makes the following reload return the layout default, and the
        // refresh then redraws nearby jars with it.
        PowderJarFillDebugState.ResetSlot(rowCount, selectedSlotIndex);
        LoadBoxFromRuntime();
        PowderJarFillDebugState.RefreshNearby(capi);
        SyncAllControls();
        return true;
    }

    private bool OnResetAll()
    {
        PowderJarFillDebugState.ResetAll();
        LoadBoxFromRuntime();
        PowderJarFillDebugState.RefreshNearby(capi);
        SyncAllControls();
        return true;
    }

    private bool OnCopyToClipboard()
    {
        // The export covers only the current row count and slot.
        capi.Input.ClipboardText = PowderJarFillDebugState.Export(rowCount, selectedSlotIndex);
        capi.ShowChatMessage("Powder jar fill debug copied to clipboard.");
        return true;
    }

    private bool OnCloseClicked()
    {
        TryClose();
        return true;
    }

    private void OnTitleBarClose()
    {
        TryClose();
    }

    /// <summary>
    /// The edit is made on a clone, and Normalize then reorders each axis so the min is in
    /// X1/Y1/Z1. For example, dragging x1 to 0.600 while x2 is 0.433 stores x1 0.433 and x2 0.600.
    /// SyncBoxSliders then moves the two sliders to match, so they effectively swap roles.
    /// </summary>
    private bool UpdateBox(Action<Cuboidf> update)
    {
        var updated = CloneBox(box);
        update(updated);
        box = Normalize(updated);
        ApplyToRuntime();
        SyncBoxSliders();
        UpdateStatus();
        return true;
    }

    private void LoadBoxFromRuntime()
    {
        // The count is floored at 1 so the clamp range stays 0..0 even when the layout has no
        // slots. GetBoxForDebug returns the stored override if there is one, otherwise the layout
        // default.
        int slotCount = Math.Max(1, PowderJarFillDebugState.GetSlotCount(rowCount));
        selectedSlotIndex = Math.Clamp(selectedSlotIndex, 0, slotCount - 1);
        box = PowderJarFillDebugState.GetBoxForDebug(rowCount, selectedSlotIndex);
    }

    private void SyncAllControls()
    {
        var layoutText = SingleComposer.GetDynamicText(LayoutKey);
        layoutText.SetNewText($"Editing: {rowCount} row{(rowCount == 1 ? string.Empty : "s")}", false, false, false);

        // The slot slider runs from 1 to the slot count, or from 1 to 1 if the layout is empty.
        ConfigureSlider(SlotSliderKey, selectedSlotIndex + 1, 1, Math.Max(PowderJarFillDebugState.GetSlotCount(rowCount), 1), value => $"Slot {value}");
        SyncBoxSliders();
        UpdateStatus();
    }

    /// <summary>
    /// ConfigureSlider clamps to -500..1500, so a coordinate outside -0.5..1.5 shows pinned at the
    /// limit. It keeps its real value in `box` until that coordinate's slider is moved.
    /// </summary>
    private void SyncBoxSliders()
    {
        ConfigureSlider(X1SliderKey, ToMilli(box.X1), -500, 1500, value => FormatMilli(value));
        ConfigureSlider(Y1SliderKey, ToMilli(box.Y1), -500, 1500, value => FormatMilli(value));
        ConfigureSlider(Z1SliderKey, ToMilli(box.Z1), -500, 1500, value => FormatMilli(value));
        ConfigureSlider(X2SliderKey, ToMilli(box.X2), -500, 1500, value => FormatMilli(value));
        ConfigureSlider(Y2SliderKey, ToMilli(box.Y2), -500, 1500, value => FormatMilli(value));
        ConfigureSlider(Z2SliderKey, ToMilli(box.Z2), -500, 1500, value => FormatMilli(value));
    }

    private void UpdateStatus()
    {
        // The status shows the layout default Z range next to the edited box, for comparison.
        var defaultBox = PowderJarFillDebugState.GetDefaultBoxForDebug(rowCount, selectedSlotIndex);
        var statusText = SingleComposer.GetDynamicText(StatusKey);
        statusText.SetNewText(
            $"row {rowCount}, slot {selectedSlotIndex + 1}/{PowderJarFillDebugState.GetSlotCount(rowCount)}. " +
            $"x1 {box.X1:0.000}, y1 {box.Y1:0.000}, z1 {box.Z1:0.000}, x2 {box.X2:0.000}, y2 {box.Y2:0.000}, z2 {box.Z2:0.000}. " +
            $"default z {defaultBox.Z1:0.000}-{defaultBox.Z2:0.000}.",
            false,
            false,
            false
        );
    }

    private void ApplyToRuntime()
    {
        PowderJarFillDebugState.SetBoxForDebug(rowCount, selectedSlotIndex, box);
        PowderJarFillDebugState.RefreshNearby(capi);
    }

    private bool ApplyNudge(float dx, float dy, float dz)
    {
        // Offset shifts the box by the delta on the dialog's own copy. For example, Shift+Right
        // adds 0.001 to the X coordinates. The result is then normalized, stored and fully
        // resynced.
        box.Offset(dx, dy, dz);
        box = Normalize(box);
        ApplyToRuntime();
        SyncAllControls();
        return true;
    }

    private static Cuboidf CloneBox(Cuboidf source)
    {
        return new Cuboidf(source.X1, source.Y1, source.Z1, source.X2, source.Y2, source.Z2);
    }

    private static Cuboidf Normalize(Cuboidf source)
    {
        return new Cuboidf(
            Math.Min(source.X1, source.X2),
            Math.Min(source.Y1, source.Y2),
            Math.Min(source.Z1, source.Z2),
            Math.Max(source.X1, source.X2),
            Math.Max(source.Y1, source.Y2),
            Math.Max(source.Z1, source.Z2)
        );
    }

    /// <summary>
    /// The float is scaled and rounded to the nearest thousandth, so 0.2554 becomes 255.
    /// </summary>
    private static int ToMilli(float value)
    {
        return (int)Math.Round(value * 1000f);
    }

    /// <summary>
    /// This is the inverse of ToMilli for the tooltip: 255 formats as 0.255 with three decimals.
    /// </summary>
    private static string FormatMilli(int milli)
    {
        return (milli / 1000f).ToString("0.000");
    }

    private void ConfigureSlider(string key, int value, int min, int max, SliderTooltipDelegate tooltip)
    {
        var slider = SingleComposer.GetSlider(key);
        // The value is clamped into min..max before it is set, and the step is 1.
        slider.SetValues(Math.Clamp(value, min, max), min, max, 1, "");
        slider.OnSliderTooltip = tooltip;
        slider.ShowTextWhenResting = true;
    }
}
