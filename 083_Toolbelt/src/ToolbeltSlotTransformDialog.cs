/*
 * Runs a draggable in-game editor for one toolbelt slot's position and rotation offsets, reading
 * and writing them through ToolbeltSlotTransformManager. Three flags and indexes
 * (editingLanternTarget, editingToolOverride, toolIndex) pick which transform the six sliders
 * edit: the slot default, the override for the tool picked from ToolValues, or the "lantern" item
 * override. Each button handler changes that state and then calls ComposeDialog, which rebuilds
 * the whole composer so labels and slider values match the new target. Slider callbacks write one
 * axis at a time by reading the current transform and passing the other two axes back unchanged.
 * Dragging moves the dialog by its fixed offsets, which are kept in fields so they survive each
 * rebuild, and Dispose saves the client config.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;

namespace Toolbelt;

public sealed class ToolbeltSlotTransformDialog : GuiDialog
{
    private readonly ToolbeltSlotTransformManager slotTransformManager;
    /// <summary>
    /// Stays within [0, SlotCount): the constructor throws outside that range and SetSlotIndex
    /// ignores such values.
    /// </summary>
    private int slotIndex;

    /// <summary>
    /// Same object as SingleComposer once ComposeDialog finishes; OnGuiOpened checks it to decide
    /// whether a rebuild is needed.
    /// </summary>
    private GuiComposer? composer;

    /// <summary>
    /// Every ComposeDialog call replaces these through BuildLayout's out parameters; this class
    /// only stores them and clears them in Dispose.
    /// </summary>
    private GuiElementSlider? sPosX;
    private GuiElementSlider? sPosY;
    private GuiElementSlider? sPosZ;

    private GuiElementSlider? sRotX;
    private GuiElementSlider? sRotY;
    private GuiElementSlider? sRotZ;

    /// <summary>
    /// Index into ToolValues, wrapped by OnPrevTool and OnNextTool; every read also applies %
    /// ToolValues.Length as a second guard.
    /// </summary>
    private int toolIndex;
    /// <summary>
    /// False edits the slot default transform; true edits the override for the current tool, or the
    /// lantern item override when editingLanternTarget is set.
    /// </summary>
    private bool editingToolOverride;

    /// <summary>
    /// Item key passed to the manager's item-override methods for the lantern target.
    /// </summary>
    private const string LanternOverrideKey = "lantern";

    // Backward compatible naming kept for existing behavior: editing lantern overrides.
    private bool editingLanternTarget;

    /// <summary>
    /// Height of the strip at the top of the dialog that starts a drag, measured in the composer's
    /// local coordinates returned by PositionInside.
    /// </summary>
    private const double DragBarHeight = 32;
    private bool isDragging;
    private int dragStartMouseX;
    private int dragStartMouseY;
    private double dragStartOffsetX;
    private double dragStartOffsetY;
    /// <summary>
    /// Offsets in unscaled GUI units, not screen pixels. ComposeDialog reapplies them so a rebuild
    /// keeps the position the user dragged to.
    /// </summary>
    private double dialogOffsetX;
    private double dialogOffsetY;

    /// <summary>
    /// Position sliders work in integers, so a slider value of 125 stands for 0.125 and the range
    /// -800..800 covers -0.8..+0.8.
    /// </summary>
    private const float PosScale = 1000f;
    private const int PosMin = -800;   // -0.800
    private const int PosMax = 800;    // +0.800
    private const int PosStep = 1;

    /// <summary>
    /// Rotation sliders use whole degrees; fractional rotations are rounded when loaded into the
    /// slider.
    /// </summary>
    private const int RotMin = -360;
    private const int RotMax = 360;
    private const int RotStep = 1;

    /// <summary>
    /// Minimum size; ComputeLayout raises the height if the slider rows and bottom buttons need
    /// more room.
    /// </summary>
    private const double DialogWidth = 720;
    private const double DialogHeight = 400;

    private const double ButtonW = 140;
    private const double ButtonH = 24;
    private const double ButtonPad = 12;
    /// <summary>
    /// Lowest Y allowed for the bottom button row; ComputeLayout may push it further down.
    /// </summary>
    private const double ButtonY = 330;
    private const double CenterButtonW = 200;

    /// <summary>
    /// Returning null binds no hotkey, so the dialog opens only when other code calls it.
    /// </summary>
    public override string ToggleKeyCombinationCode => null;

    /// <summary>
    /// Validates the slot before building, so BuildLayout never asks the manager for a slot outside
    /// its range; the dialog is composed right away but not opened.
    /// </summary>
    public ToolbeltSlotTransformDialog(ICoreClientAPI capi, ToolbeltSlotTransformManager slotTransformManager, int slotIndex)
        : base(capi)
    {
        this.slotTransformManager = slotTransformManager ?? throw new ArgumentNullException(nameof(slotTransformManager));

        if (slotIndex < 0 || slotIndex >= this.slotTransformManager.SlotCount)
        {
            throw new ArgumentOutOfRangeException(nameof(slotIndex), $"slotIndex must be within [0..{this.slotTransformManager.SlotCount - 1}]");
        }

        this.slotIndex = slotIndex;

        ComposeDialog();
    }

    public override void OnGuiOpened()
    {
        // The composer can be missing or no longer composed when the dialog is reopened, for
        // example after Dispose cleared it, so it is rebuilt here.
        if (composer == null || !composer.Composed)
        {
            ComposeDialog();
        }

        // Reloads the drag offsets from the real bounds so a later drag starts from where the
        // dialog actually is.
        SyncOffsetsFromBounds();
    }

    public override void OnMouseDown(MouseEvent args)
    {
        if (args.Handled) return;

        // Snapshot taken before dispatch: a button callback calls ComposeDialog, which clears and
        // replaces the composers while this loop is still running.
        var composers = Composers.ToArray();
        foreach (GuiComposer composer in composers)
        {
            composer.OnMouseDown(args);
            if (args.Handled) return;
        }

        // Controls get the first chance at the click; only clicks none of them took can start a
        // drag or be swallowed.
        if (!IsOpened()) return;

        if (SingleComposer != null)
        {
            Vec2d pos = SingleComposer.Bounds.PositionInside(args.X, args.Y);
            // PositionInside is null for clicks outside the dialog; inside, only the top
            // DragBarHeight units start a drag.
            if (pos != null && pos.Y >= 0 && pos.Y <= DragBarHeight)
            {
                BeginDrag(args.X, args.Y);
                args.Handled = true;
                return;
            }
        }

        // Marks any remaining click inside the dialog as handled so it does not pass through to
        // whatever lies behind the dialog.
        foreach (GuiComposer composer in composers)
        {
            if (composer.Bounds.PointInside(args.X, args.Y))
            {
                args.Handled = true;
                return;
            }
        }
    }

    public override void OnMouseMove(MouseEvent args)
    {
        if (args.Handled) return;

        if (isDragging)
        {
            // Mouse deltas are screen pixels while fixed offsets are unscaled units, so the delta
            // is divided by the GUI scale; a 0 or negative scale falls back to 1.
            double scale = RuntimeEnv.GUIScale;
            if (scale <= 0) scale = 1;

            int dx = args.X - dragStartMouseX;
            int dy = args.Y - dragStartMouseY;
            // Offset comes from the drag start plus the total delta rather than adding per-event
            // deltas. At scale 2, a 100-pixel move gives start + 50.
            dialogOffsetX = dragStartOffsetX + (dx / scale);
            dialogOffsetY = dragStartOffsetY + (dy / scale);
            // Clamping runs on every move, so the dialog cannot be dragged past the parent's
            // edges.
            ApplyDialogOffset(clampToWindow: true);
            args.Handled = true;
            return;
        }

        var composers = Composers.ToArray();
        foreach (GuiComposer composer in composers)
        {
            composer.OnMouseMove(args);
            if (args.Handled) return;
        }

        if (!IsOpened()) return;

        foreach (GuiComposer composer in composers)
        {
            if (composer.Bounds.PointInside(args.X, args.Y))
            {
                args.Handled = true;
                return;
            }
        }
    }

    public override void OnMouseUp(MouseEvent args)
    {
        if (args.Handled) return;

        if (isDragging)
        {
            // Ends the drag before composers see the release, so controls do not also react to the
            // button-up that ends a drag.
            isDragging = false;
            args.Handled = true;
            return;
        }

        var composers = Composers.ToArray();
        foreach (GuiComposer composer in composers)
        {
            composer.OnMouseUp(args);
            if (args.Handled) return;
        }

        // Same swallowing as in OnMouseDown, so a release inside the dialog is not passed on.
        foreach (GuiComposer composer in composers)
        {
            if (composer.Bounds.PointInside(args.X, args.Y))
            {
                args.Handled = true;
                return;
            }
        }
    }

    private void BeginDrag(int mouseX, int mouseY)
    {
        // Reads the current offsets first so the drag uses the real position as its base, even if
        // the bounds moved since the last sync.
        SyncOffsetsFromBounds();
        isDragging = true;
        dragStartMouseX = mouseX;
        dragStartMouseY = mouseY;
        dragStartOffsetX = dialogOffsetX;
        dragStartOffsetY = dialogOffsetY;
    }

    private void SyncOffsetsFromBounds()
    {
        var composer = SingleComposer;
        if (composer == null) return;

        // fixedOffsetX/Y are the values WithFixedAlignmentOffset sets in ComposeDialog, so this
        // keeps the fields and the bounds in step.
        dialogOffsetX = composer.Bounds.fixedOffsetX;
        dialogOffsetY = composer.Bounds.fixedOffsetY;
    }

    private void ApplyDialogOffset(bool clampToWindow)
    {
        var composer = SingleComposer;
        if (composer == null) return;

        var bounds = composer.Bounds;
        bounds.fixedOffsetX = dialogOffsetX;
        bounds.fixedOffsetY = dialogOffsetY;
        // Marking dirty and recalculating updates absX/absY, which the clamping below reads.
        bounds.MarkDirtyRecursive();
        bounds.CalcWorldBounds();

        if (!clampToWindow) return;

        var parent = bounds.ParentBounds;
        if (parent == null) return;
        // The parent's absolute position and size must be calculated before they can serve as
        // clamp limits.
        if (!parent.Initialized)
        {
            parent.CalcWorldBounds();
        }

        // Valid range for the dialog's top-left corner in screen pixels. The max is the parent's
        // far edge minus the dialog size, so the whole dialog stays inside.
        double minX = parent.absX;
        double minY = parent.absY;
        double maxX = parent.absX + parent.OuterWidth - bounds.OuterWidth;
        double maxY = parent.absY + parent.OuterHeight - bounds.OuterHeight;

        // When the dialog is bigger than its parent the range would be empty; pinning max to min
        // keeps the dialog at the parent's top-left corner.
        if (maxX < minX) maxX = minX;
        if (maxY < minY) maxY = minY;

        double clampedX = bounds.absX;
        double clampedY = bounds.absY;
        if (clampedX < minX) clampedX = minX;
        if (clampedX > maxX) clampedX = maxX;
        if (clampedY < minY) clampedY = minY;
        if (clampedY > maxY) clampedY = maxY;

        double deltaX = clampedX - bounds.absX;
        double deltaY = clampedY - bounds.absY;
        // Already inside the limits, so there is no need to move the bounds again.
        if (deltaX == 0 && deltaY == 0) return;

        double scale = RuntimeEnv.GUIScale;
        if (scale <= 0) scale = 1;

        // The pixel correction is turned back into unscaled units. At scale 2, a dialog 40 pixels
        // past the right edge moves its offset by -20.
        dialogOffsetX = dialogOffsetX + (deltaX / scale);
        dialogOffsetY = dialogOffsetY + (deltaY / scale);
        bounds.fixedOffsetX = dialogOffsetX;
        bounds.fixedOffsetY = dialogOffsetY;
        bounds.MarkDirtyRecursive();
        bounds.CalcWorldBounds();
    }

    private void ComposeDialog()
    {
        // Every rebuild starts from an empty composer list, so only the newest composer receives
        // input and is drawn.
        ClearComposers();

        ComputeLayout(
            out double dialogHeight,
            out double topRowY,
            out double toolLabelY,
            out double rowStartY,
            out double rowStepY,
            out double buttonY);

        // Centered, then shifted by the stored drag offsets, so rebuilding after a button press
        // does not move the dialog back to the center.
        ElementBounds dialogBounds = ElementBounds.Fixed(EnumDialogArea.CenterMiddle, 0, 0, DialogWidth, dialogHeight);
        dialogBounds.WithFixedAlignmentOffset(dialogOffsetX, dialogOffsetY);

        GuiComposer newComposer = GuiComposer.CreateEmpty(capi);
        newComposer.Clear(dialogBounds);
        newComposer.Color = new Vec4f(1f, 1f, 1f, 1f);

        ElementBounds bgBounds = ElementBounds.Fixed(0, 0, DialogWidth, dialogHeight);
        newComposer.AddShadedDialogBG(bgBounds, false);
        BuildLayout(newComposer, topRowY, toolLabelY, rowStartY, rowStepY, buttonY);

        // The returned composer is stored and made the SingleComposer, which the drag and mouse
        // code read; syncing afterwards keeps the offset fields equal to the new bounds.
        composer = newComposer.Compose();
        SingleComposer = composer;
        SyncOffsetsFromBounds();
    }

    private void ComputeLayout(
        out double dialogHeight,
        out double topRowY,
        out double toolLabelY,
        out double rowStartY,
        out double rowStepY,
        out double buttonY)
    {
        // With these constants toolLabelY = 34 + 22 + 6 + 10 = 72 and rowStartY = 72 + 16 + 8 =
        // 96.
        topRowY = 34;
        double topHeight = 22;
        double topGap = 6;
        toolLabelY = topRowY + topHeight + topGap + 10;

        rowStartY = toolLabelY + 16 + 8;
        rowStepY = 38;
        const int rows = 6;

        const double sliderH = 20;
        // Bottom of the sixth slider row: 96 + 5 × 38 + 20 = 306.
        double lastRowBottom = rowStartY + (rows - 1) * rowStepY + sliderH;

        // 306 + 12 = 318 is below 330, so buttonY stays 330; the bottom row moves down only if the
        // rows grow.
        buttonY = Math.Max(ButtonY, lastRowBottom + ButtonPad);
        double bottomPad = ButtonPad;
        double bottomNeeded = buttonY + ButtonH + bottomPad;

        // Needed height is 330 + 24 + 12 = 366, under the 400 minimum, so the dialog stays 400
        // high unless the layout grows.
        dialogHeight = Math.Max(DialogHeight, bottomNeeded);
    }

    private void BuildLayout(
        GuiComposer composer,
        double topRowY,
        double toolLabelY,
        double rowStartY,
        double rowStepY,
        double buttonY)
    {
        // The lantern target has no tool, but currentTool is still worked out for the label and is
        // ignored while useLanternOverride is true.
        bool useLanternOverride = editingLanternTarget;
        // Falls back to Knife when ToolValues is empty so the label always has a tool name; the
        // modulo keeps the index in range.
        EnumTool currentTool = (EnumTool)(ToolValues.Length > 0
            ? (int)ToolValues[toolIndex % ToolValues.Length]
            : (int)EnumTool.Knife);
        // Only says whether an override exists, which chooses between the "(Override)" and
        // "(Default Fallback)" label text.
        bool editingOverride = useLanternOverride
            ? slotTransformManager.HasItemOverride(slotIndex, LanternOverrideKey)
            : slotTransformManager.HasToolOverride(slotIndex, currentTool);

        // The sliders start from the transform that the Set* methods will write, so the first drag
        // does not jump from another transform's values.
        ToolbeltSlotTransformManager.SlotTransform current = editingToolOverride
            ? (useLanternOverride
                ? slotTransformManager.GetSlotTransformForItemKey(slotIndex, LanternOverrideKey)
                : slotTransformManager.GetSlotTransformForTool(slotIndex, currentTool))
            : slotTransformManager.GetSlotTransform(slotIndex);

        ElementBounds titleBounds = ElementBounds.Fixed(0, 10, DialogWidth, 20);
        composer!.AddStaticElement(new GuiElementStaticText(capi,
            $"Toolbelt Slot {slotIndex} Transforms",
            EnumTextOrientation.Center,
            titleBounds,
            CairoFont.WhiteSmallText()));

        const double topHeight = 22;
        const double minGap = 14;
        double labelW = 230;
        double smallW = 160;
        const double smallButtonW = 120;
        double leftX = ButtonPad;
        // Top row: toggle at 12, clear at 12 + 230 + 14 = 256, tool buttons at 454 and 588 on a
        // 720-wide dialog, so with these widths the branch below is not taken.
        double smallX = leftX + labelW + minGap;
        double rightX = DialogWidth - ButtonPad - smallButtonW;
        double prevToolX = rightX - minGap - smallButtonW;

        if (smallX + smallW + minGap > prevToolX)
        {
            // If the clear button would crowd the Prev Tool button, the toggle label is narrowed
            // to the space left, but never below ButtonW.
            double availableW = prevToolX - minGap - (leftX + minGap + smallW);
            double desiredLabelW = Math.Max(ButtonW, availableW);
            labelW = desiredLabelW;
            smallX = leftX + labelW + minGap;
        }

        ElementBounds toggleEditButtonBounds = ElementBounds.Fixed(leftX, topRowY, labelW, topHeight);
        ElementBounds resetButtonBounds = ElementBounds.Fixed(smallX, topRowY, smallW, topHeight);
        ElementBounds prevToolButtonBounds = ElementBounds.Fixed(prevToolX, topRowY, smallButtonW, topHeight);
        ElementBounds nextToolButtonBounds = ElementBounds.Fixed(rightX, topRowY, smallButtonW, topHeight);

        // The toggle's caption shows the current edit target, and it is rebuilt on every
        // ComposeDialog so it stays current.
        string buttonLabel = editingToolOverride ? (useLanternOverride ? "Edit: Lantern Override" : "Edit: Tool Override") : "Edit: Slot Default";
        composer.AddButton(buttonLabel, OnToggleEditMode, toggleEditButtonBounds);
        composer.AddButton("Clear Override", OnClearOverride, resetButtonBounds);
        composer.AddButton("Prev Tool", OnPrevTool, prevToolButtonBounds);
        composer.AddButton("Next Tool", OnNextTool, nextToolButtonBounds);

        // While editing the slot default the label shows the tool name without an override state,
        // because the sliders then ignore the tool.
        string toolText = useLanternOverride
            ? (editingToolOverride ? $"Item: Lantern {(editingOverride ? "(Override)" : "(Default Fallback)")}" : "Item: Lantern (Slot Default)")
            : (editingToolOverride ? $"Tool: {currentTool} {(editingOverride ? "(Override)" : "(Default Fallback)")}" : $"Tool: {currentTool}");
        ElementBounds toolLabelBounds = ElementBounds.Fixed(0, toolLabelY, DialogWidth, 18);
        composer.AddStaticElement(new GuiElementStaticText(capi,
            toolText,
            EnumTextOrientation.Center,
            toolLabelBounds,
            CairoFont.WhiteSmallText()));

        // bottom controls - slot switching + lantern target toggle
        ElementBounds prevSlotBounds = ElementBounds.Fixed(ButtonPad, buttonY, ButtonW, ButtonH);
        // Next Slot sits at 568 so its 140-wide button ends 12 from the 720 right edge, the same
        // padding as Prev Slot on the left.
        ElementBounds nextSlotBounds = ElementBounds.Fixed(568, buttonY, ButtonW, ButtonH);
        double targetButtonX = 260;
        ElementBounds targetBounds = ElementBounds.Fixed(targetButtonX, buttonY, CenterButtonW, ButtonH);

        composer.AddButton("Prev Slot", OnPrevSlot, prevSlotBounds);
        composer.AddButton(editingLanternTarget ? "Editing: Lantern" : "Edit Lantern", OnToggleLanternTarget, targetBounds);
        composer.AddButton("Next Slot", OnNextSlot, nextSlotBounds);

        // layout
        double leftLabelX = ButtonPad;
        // Slider rows use their own widths: labels 110 wide, sliders from x 132 to 12 short of the
        // right edge, so 720 − 132 − 12 = 576 wide.
        double sliderX = 132;
        labelW = 110;
        double sliderW = DialogWidth - sliderX - ButtonPad;
        double sliderH = 20;

        void AddPosRow(string label, int row, out GuiElementSlider slider, int initial, ActionConsumable<int> onChange, SliderTooltipDelegate tooltip)
        {
            // Row 0 is at 96 and each row adds 38, so the Rot Z row (row 5) is at 286.
            double y = rowStartY + row * rowStepY;

            // The label sits 2 units above the slider's top so the text lines up with the slider
            // track.
            ElementBounds labelBounds = ElementBounds.Fixed(leftLabelX, y - 2, labelW, 18);
            composer!.AddStaticElement(new GuiElementStaticText(capi, label, EnumTextOrientation.Center, labelBounds, CairoFont.WhiteSmallText()));

            ElementBounds sliderBounds = ElementBounds.Fixed(sliderX, y, sliderW, sliderH);
            slider = new GuiElementSlider(capi, onChange, sliderBounds)
            {
                ShowTextWhenResting = true
            };
            slider.OnSliderTooltip = tooltip;
            // Integer slider range -800..800 in thousandths; the value passed in is already scaled
            // by ToPosSlider.
            slider.SetValues(initial, PosMin, PosMax, PosStep, "");
            composer.AddInteractiveElement(slider);
        }

        void AddRotRow(string label, int row, out GuiElementSlider slider, int initial, ActionConsumable<int> onChange, SliderTooltipDelegate tooltip)
        {
            double y = rowStartY + row * rowStepY;

            ElementBounds labelBounds = ElementBounds.Fixed(leftLabelX, y - 2, labelW, 18);
            composer!.AddStaticElement(new GuiElementStaticText(capi, label, EnumTextOrientation.Center, labelBounds, CairoFont.WhiteSmallText()));

            ElementBounds sliderBounds = ElementBounds.Fixed(sliderX, y, sliderW, sliderH);
            slider = new GuiElementSlider(capi, onChange, sliderBounds)
            {
                ShowTextWhenResting = true
            };
            slider.OnSliderTooltip = tooltip;
            // Whole degrees from -360 to 360, so a full turn is possible in both directions.
            slider.SetValues(initial, RotMin, RotMax, RotStep, "°");
            composer.AddInteractiveElement(slider);
        }

        // Each callback turns the integer back into a float before storing it, and the tooltip
        // shows three decimals, e.g. 125 as 0.125.
        AddPosRow("Pos X", 0, out sPosX!, ToPosSlider(current.PosX), (int val) =>
        {
            SetPosX(FromPosSlider(val));
            return true;
        }, val => $"{(FromPosSlider(val)):0.000}");

        AddPosRow("Pos Y", 1, out sPosY!, ToPosSlider(current.PosY), (int val) =>
        {
            SetPosY(FromPosSlider(val));
            return true;
        }, val => $"{(FromPosSlider(val)):0.000}");

        AddPosRow("Pos Z", 2, out sPosZ!, ToPosSlider(current.PosZ), (int val) =>
        {
            SetPosZ(FromPosSlider(val));
            return true;
        }, val => $"{(FromPosSlider(val)):0.000}");

        // Stored rotations can be fractional, so they are rounded to the nearest whole degree to
        // fit the integer slider.
        AddRotRow("Rot X", 3, out sRotX!, (int)System.Math.Round(current.RotXDeg), (int val) =>
        {
            SetRotX(val);
            return true;
        }, val => $"{val}°");

        AddRotRow("Rot Y", 4, out sRotY!, (int)System.Math.Round(current.RotYDeg), (int val) =>
        {
            SetRotY(val);
            return true;
        }, val => $"{val}°");

        AddRotRow("Rot Z", 5, out sRotZ!, (int)System.Math.Round(current.RotZDeg), (int val) =>
        {
            SetRotZ(val);
            return true;
        }, val => $"{val}°");
    }

    private bool OnPrevSlot()
    {
        int slotCount = slotTransformManager.SlotCount;
        // With one slot or none there is nothing to switch to.
        if (slotCount <= 1) return true;

        int next = slotIndex - 1;
        // Wraps from the first slot to the last; OnNextSlot wraps the other way back to 0.
        if (next < 0) next = slotCount - 1;
        SetSlotIndex(next);
        return true;
    }

    private bool OnNextSlot()
    {
        int slotCount = slotTransformManager.SlotCount;
        if (slotCount <= 1) return true;

        int next = slotIndex + 1;
        if (next >= slotCount) next = 0;
        SetSlotIndex(next);
        return true;
    }

    /// <summary>
    /// Rebuilding makes the sliders load the lantern transform (or the slot default) and updates
    /// the button captions.
    /// </summary>
    private bool OnToggleLanternTarget()
    {
        editingLanternTarget = !editingLanternTarget;
        ComposeDialog();
        return true;
    }

    private void SetSlotIndex(int newSlotIndex)
    {
        // Out-of-range indexes are ignored so slotIndex keeps its range rule.
        if (newSlotIndex < 0 || newSlotIndex >= slotTransformManager.SlotCount) return;

        slotIndex = newSlotIndex;
        ComposeDialog();
    }

    private bool OnPrevTool()
    {
        // The tool buttons do nothing in lantern mode because the lantern override does not depend
        // on a tool.
        if (editingLanternTarget) return true;

        if (ToolValues.Length == 0) return true;
        toolIndex = toolIndex - 1;
        // Wraps from the first tool to the last, so with 40 tools index 0 goes to 39.
        if (toolIndex < 0) toolIndex = ToolValues.Length - 1;
        ComposeDialog();
        return true;
    }

    private bool OnNextTool()
    {
        if (editingLanternTarget) return true;

        if (ToolValues.Length == 0) return true;
        toolIndex = toolIndex + 1;
        if (toolIndex >= ToolValues.Length) toolIndex = 0;
        ComposeDialog();
        return true;
    }

    private bool OnToggleEditMode()
    {
        // The rebuild reloads the sliders from the newly chosen transform, so slider values never
        // carry over between the default and an override.
        editingToolOverride = !editingToolOverride;
        ComposeDialog();
        return true;
    }

    private bool OnClearOverride()
    {
        // While editing the slot default there is no override to clear, so the button has no
        // effect.
        if (!editingToolOverride)
        {
            return true;
        }

        // In lantern mode this clears the lantern item override, whatever tool is selected.
        if (editingLanternTarget)
        {
            slotTransformManager.ClearItemOverride(slotIndex, LanternOverrideKey);
            ComposeDialog();
            return true;
        }

        // No tool list means no current tool to clear, so nothing is done.
        if (ToolValues.Length == 0) return true;

        EnumTool currentTool = ToolValues[toolIndex % ToolValues.Length];
        slotTransformManager.ClearToolOverride(slotIndex, currentTool);
        ComposeDialog();
        return true;
    }

    private static int ToPosSlider(float pos)
    {
        // Rounds to the nearest thousandth step, e.g. 0.1234 × 1000 = 123.4 becomes 123.
        return (int)System.Math.Round(pos * PosScale);
    }

    private static float FromPosSlider(int sliderValue)
    {
        // Float division keeps the fraction: 123 becomes 0.123.
        return sliderValue / PosScale;
    }

    /// <summary>
    /// Writes one axis of the active transform. The other two axes are read back so they are
    /// written unchanged, and the target is picked the same way BuildLayout picks what the sliders
    /// show.
    /// </summary>
    private void SetPosX(float x)
    {
        if (editingLanternTarget)
        {
            if (editingToolOverride)
            {
                ToolbeltSlotTransformManager.SlotTransform t = slotTransformManager.GetSlotTransformForItemKey(slotIndex, LanternOverrideKey);
                slotTransformManager.SetItemPosition(slotIndex, LanternOverrideKey, x, t.PosY, t.PosZ);
            }
            else
            {
                ToolbeltSlotTransformManager.SlotTransform t = slotTransformManager.GetSlotTransform(slotIndex);
                slotTransformManager.SetSlotPosition(slotIndex, x, t.PosY, t.PosZ);
            }
            return;
        }

        // Outside lantern mode an empty tool list stops this write, including for the slot
        // default, before any tool is looked up.
        if (ToolValues.Length == 0) return;

        // The tool is read again from toolIndex at write time, so the edit goes to the tool shown
        // in the label at the last rebuild.
        if (editingToolOverride)
        {
            EnumTool currentTool = ToolValues[toolIndex % ToolValues.Length];
            ToolbeltSlotTransformManager.SlotTransform t = slotTransformManager.GetSlotTransformForTool(slotIndex, currentTool);
            slotTransformManager.SetToolPosition(slotIndex, currentTool, x, t.PosY, t.PosZ);
        }
        else
        {
            ToolbeltSlotTransformManager.SlotTransform t = slotTransformManager.GetSlotTransform(slotIndex);
            slotTransformManager.SetSlotPosition(slotIndex, x, t.PosY, t.PosZ);
        }
    }

    /// <summary>
    /// Same target choice as SetPosX; only the Y axis takes the new value.
    /// </summary>
    private void SetPosY(float y)
    {
        if (editingLanternTarget)
        {
            if (editingToolOverride)
            {
                ToolbeltSlotTransformManager.SlotTransform t = slotTransformManager.GetSlotTransformForItemKey(slotIndex, LanternOverrideKey);
                slotTransformManager.SetItemPosition(slotIndex, LanternOverrideKey, t.PosX, y, t.PosZ);
            }
            else
            {
                ToolbeltSlotTransformManager.SlotTransform t = slotTransformManager.GetSlotTransform(slotIndex);
                slotTransformManager.SetSlotPosition(slotIndex, t.PosX, y, t.PosZ);
            }
            return;
        }

        if (ToolValues.Length == 0) return;

        if (editingToolOverride)
        {
            EnumTool currentTool = ToolValues[toolIndex % ToolValues.Length];
            ToolbeltSlotTransformManager.SlotTransform t = slotTransformManager.GetSlotTransformForTool(slotIndex, currentTool);
            slotTransformManager.SetToolPosition(slotIndex, currentTool, t.PosX, y, t.PosZ);
        }
        else
        {
            ToolbeltSlotTransformManager.SlotTransform t = slotTransformManager.GetSlotTransform(slotIndex);
            slotTransformManager.SetSlotPosition(slotIndex, t.PosX, y, t.PosZ);
        }
    }

    /// <summary>
    /// Same target choice as SetPosX; only the Z axis takes the new value.
    /// </summary>
    private void SetPosZ(float z)
    {
        if (editingLanternTarget)
        {
            if (editingToolOverride)
            {
                ToolbeltSlotTransformManager.SlotTransform t = slotTransformManager.GetSlotTransformForItemKey(slotIndex, LanternOverrideKey);
                slotTransformManager.SetItemPosition(slotIndex, LanternOverrideKey, t.PosX, t.PosY, z);
            }
            else
            {
                ToolbeltSlotTransformManager.SlotTransform t = slotTransformManager.GetSlotTransform(slotIndex);
                slotTransformManager.SetSlotPosition(slotIndex, t.PosX, t.PosY, z);
            }
            return;
        }

        if (ToolValues.Length == 0) return;

        if (editingToolOverride)
        {
            EnumTool currentTool = ToolValues[toolIndex % ToolValues.Length];
            ToolbeltSlotTransformManager.SlotTransform t = slotTransformManager.GetSlotTransformForTool(slotIndex, currentTool);
            slotTransformManager.SetToolPosition(slotIndex, currentTool, t.PosX, t.PosY, z);
        }
        else
        {
            ToolbeltSlotTransformManager.SlotTransform t = slotTransformManager.GetSlotTransform(slotIndex);
            slotTransformManager.SetSlotPosition(slotIndex, t.PosX, t.PosY, z);
        }
    }

    /// <summary>
    /// Rotation version of SetPosX: the value arrives in whole degrees from the slider and the
    /// other two angles are passed through unchanged.
    /// </summary>
    private void SetRotX(float xDeg)
    {
        if (editingLanternTarget)
        {
            if (editingToolOverride)
            {
                ToolbeltSlotTransformManager.SlotTransform t = slotTransformManager.GetSlotTransformForItemKey(slotIndex, LanternOverrideKey);
                slotTransformManager.SetItemRotationDegrees(slotIndex, LanternOverrideKey, xDeg, t.RotYDeg, t.RotZDeg);
            }
            else
            {
                ToolbeltSlotTransformManager.SlotTransform t = slotTransformManager.GetSlotTransform(slotIndex);
                slotTransformManager.SetSlotRotationDegrees(slotIndex, xDeg, t.RotYDeg, t.RotZDeg);
            }
            return;
        }

        if (ToolValues.Length == 0) return;

        if (editingToolOverride)
        {
            EnumTool currentTool = ToolValues[toolIndex % ToolValues.Length];
            ToolbeltSlotTransformManager.SlotTransform t = slotTransformManager.GetSlotTransformForTool(slotIndex, currentTool);
            slotTransformManager.SetToolRotationDegrees(slotIndex, currentTool, xDeg, t.RotYDeg, t.RotZDeg);
        }
        else
        {
            ToolbeltSlotTransformManager.SlotTransform t = slotTransformManager.GetSlotTransform(slotIndex);
            slotTransformManager.SetSlotRotationDegrees(slotIndex, xDeg, t.RotYDeg, t.RotZDeg);
        }
    }

    /// <summary>
    /// Same as SetRotX with the Y angle replaced.
    /// </summary>
    private void SetRotY(float yDeg)
    {
        if (editingLanternTarget)
        {
            if (editingToolOverride)
            {
                ToolbeltSlotTransformManager.SlotTransform t = slotTransformManager.GetSlotTransformForItemKey(slotIndex, LanternOverrideKey);
                slotTransformManager.SetItemRotationDegrees(slotIndex, LanternOverrideKey, t.RotXDeg, yDeg, t.RotZDeg);
            }
            else
            {
                ToolbeltSlotTransformManager.SlotTransform t = slotTransformManager.GetSlotTransform(slotIndex);
                slotTransformManager.SetSlotRotationDegrees(slotIndex, t.RotXDeg, yDeg, t.RotZDeg);
            }
            return;
        }

        if (ToolValues.Length == 0) return;

        if (editingToolOverride)
        {
            EnumTool currentTool = ToolValues[toolIndex % ToolValues.Length];
            ToolbeltSlotTransformManager.SlotTransform t = slotTransformManager.GetSlotTransformForTool(slotIndex, currentTool);
            slotTransformManager.SetToolRotationDegrees(slotIndex, currentTool, t.RotXDeg, yDeg, t.RotZDeg);
        }
        else
        {
            ToolbeltSlotTransformManager.SlotTransform t = slotTransformManager.GetSlotTransform(slotIndex);
            slotTransformManager.SetSlotRotationDegrees(slotIndex, t.RotXDeg, yDeg, t.RotZDeg);
        }
    }

    /// <summary>
    /// Same as SetRotX with the Z angle replaced.
    /// </summary>
    private void SetRotZ(float zDeg)
    {
        if (editingLanternTarget)
        {
            if (editingToolOverride)
            {
                ToolbeltSlotTransformManager.SlotTransform t = slotTransformManager.GetSlotTransformForItemKey(slotIndex, LanternOverrideKey);
                slotTransformManager.SetItemRotationDegrees(slotIndex, LanternOverrideKey, t.RotXDeg, t.RotYDeg, zDeg);
            }
            else
            {
                ToolbeltSlotTransformManager.SlotTransform t = slotTransformManager.GetSlotTransform(slotIndex);
                slotTransformManager.SetSlotRotationDegrees(slotIndex, t.RotXDeg, t.RotYDeg, zDeg);
            }
            return;
        }

        if (ToolValues.Length == 0) return;

        if (editingToolOverride)
        {
            EnumTool currentTool = ToolValues[toolIndex % ToolValues.Length];
            ToolbeltSlotTransformManager.SlotTransform t = slotTransformManager.GetSlotTransformForTool(slotIndex, currentTool);
            slotTransformManager.SetToolRotationDegrees(slotIndex, currentTool, t.RotXDeg, t.RotYDeg, zDeg);
        }
        else
        {
            ToolbeltSlotTransformManager.SlotTransform t = slotTransformManager.GetSlotTransform(slotIndex);
            slotTransformManager.SetSlotRotationDegrees(slotIndex, t.RotXDeg, t.RotYDeg, zDeg);
        }
    }

    public override void Dispose()
    {
        try
        {
            // Slider edits go to the manager as they happen; closing is when they are saved to the
            // client config.
            slotTransformManager.SaveClientConfig();
        }
        catch
        {
            // ignore
        }

        // Because failures in the save are caught above, base.Dispose still runs even when saving
        // fails.
        base.Dispose();

        // Clearing the composer makes OnGuiOpened rebuild it if this instance is opened again.
        composer = null;

        sPosX = null;
        sPosY = null;
        sPosZ = null;

        sRotX = null;
        sRotY = null;
        sRotZ = null;
    }

    private static EnumTool[] GetToolValuesHardcoded()
    {
        // Builds the list that the tool buttons cycle through, in the order Enum.GetValues
        // returns.
        Array values = Enum.GetValues(typeof(EnumTool));
        if (values == null || values.Length == 0) return Array.Empty<EnumTool>();

        var list = new List<EnumTool>(values.Length);
        for (int i = 0; i < values.Length; i++)
        {
            var value = values.GetValue(i);
            if (value is not EnumTool tool) continue;

            // These two numeric values are left out, so the tool buttons never select them.
            if (tool == (EnumTool)23 || tool == (EnumTool)24) continue;

            list.Add(tool);
        }
        return list.ToArray();
    }

    /// <summary>
    /// A static initializer runs before any instance is built, so the constructor's first
    /// ComposeDialog already sees the filled list.
    /// </summary>
    private static readonly EnumTool[] ToolValues = GetToolValuesHardcoded();
}
