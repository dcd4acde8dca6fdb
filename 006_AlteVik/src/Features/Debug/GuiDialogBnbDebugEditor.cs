/*
 * Provides an in-game editor for the placement of displayed items and boxes, live in the world. It
 * covers clutter piles on racks, bins, stalls and mushroom baskets, per-class tuning, selection
 * boxes, render fill bounds, bakery ladder pieces, flint storage and block placement offsets. Each
 * tab picks a target from the held item or the looked-at block and reads the stored values into
 * integer sliders. Slider handlers turn the integer back into a real value, write it to a debug
 * state holder, refresh nearby blocks and rewrite the status line. Switching tabs or opening the
 * preset list rebuilds the whole composer, and the Sync methods may only run after that rebuild.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using AlteVik.Features.ClaymakersBench;
using AlteVik.Features.BakeryDisplayLadder;
using AlteVik.Features.MushroomBaskets;
using AlteVik.Features.ProduceBin;
using AlteVik.Features.ProduceStalls;
using AlteVik.Features.VeggieBasketRack;
using AlteVik.Shared.Util;

namespace AlteVik.Features.Debug
{
    /// <summary>
    /// A single dialog with one composed tab at a time. All edits go into external debug state
    /// holders or static block entity stores, so this class keeps only the selection, the working
    /// copies and the current targets.
    /// </summary>
    internal sealed class GuiDialogBnbDebugEditor : GuiDialog
    {
        /// <summary>
        /// The order of these values must match the names in CreateTabs. OnTabClicked casts the
        /// clicked tab index straight to this enum, and ComposeDialog passes the enum value back as
        /// the selected tab index.
        /// </summary>
        private enum DebugTab
        {
            ProduceRack,
            ProduceBins,
            ProduceStalls,
            ClassTuning,
            SelectionBox,
            BakeryLadder,
            MushroomBaskets,
            FlintStorage,
            FillBounds,
            BlockPlacement
        }

        /// <summary>
        /// The dialog width in GUI units. The inset spans 12 to 768 and the Close button ends at
        /// 689 + 75 = 764, so both stay inside it.
        /// </summary>
        private const double PanelWidth = 780;
        /// <summary>
        /// Element keys only need to be unique within one composed tab. Several tabs reuse the same
        /// slider keys: BoxSliderKey is the box index, the fill slot or the bakery shelf depending
        /// on the tab. This works because ComposeDialog disposes the previous tab's elements before
        /// adding new ones.
        /// </summary>
        private const string TabsKey = "tabs";
        private const string StatusKey = "status";
        private const string TargetKey = "target";
        private const string PresetNameKey = "preset-name";
        private const string VisibleCountInputKey = "visible-count";
        private const string PresetScrollSliderKey = "preset-scroll";
        private const string PileSliderKey = "pile-index";
        private const string ScaleSliderKey = "scale";
        private const string SeparationSliderKey = "separation";
        private const string SurfacePitchSliderKey = "surface-pitch";
        private const string WholeXSliderKey = "whole-x";
        private const string WholeYSliderKey = "whole-y";
        private const string WholeZSliderKey = "whole-z";
        private const string WholeRotXSliderKey = "whole-rotx";
        private const string WholeRotYSliderKey = "whole-roty";
        private const string WholeRotZSliderKey = "whole-rotz";
        private const string PileScaleSliderKey = "pile-scale";
        private const string XSliderKey = "pile-x";
        private const string YSliderKey = "pile-y";
        private const string ZSliderKey = "pile-z";
        private const string RotXSliderKey = "pile-rotx";
        private const string RotYSliderKey = "pile-roty";
        private const string RotZSliderKey = "pile-rotz";
        private const string ClassScaleSliderKey = "class-scale";
        private const string ClassSeparationSliderKey = "class-separation";
        private const string ClassSurfacePitchSliderKey = "class-surface-pitch";
        private const string ClassWholeXSliderKey = "class-whole-x";
        private const string ClassWholeYSliderKey = "class-whole-y";
        private const string ClassWholeZSliderKey = "class-whole-z";
        private const string ClassWholeRotXSliderKey = "class-whole-rotx";
        private const string ClassWholeRotYSliderKey = "class-whole-roty";
        private const string ClassWholeRotZSliderKey = "class-whole-rotz";
        private const string BoxSliderKey = "box-index";
        private const string X1SliderKey = "x1";
        private const string Y1SliderKey = "y1";
        private const string Z1SliderKey = "z1";
        private const string X2SliderKey = "x2";
        private const string Y2SliderKey = "y2";
        private const string Z2SliderKey = "z2";
        /// <summary>
        /// The scale and separation sliders work in percent, so 10..1200 is shown as 0.10x..12.00x.
        /// The per-pile scale slider covers 10..600, which is 0.10x..6.00x. ConfigureSlider clamps
        /// any stored value into these ranges for display.
        /// </summary>
        private const int ExtraScaleSliderMin = 10;
        private const int ExtraScaleSliderMax = 1200;
        private const int ExtraSeparationSliderMin = 25;
        private const int ExtraSeparationSliderMax = 1200;
        private const int PileScaleSliderMin = 10;
        private const int PileScaleSliderMax = 600;
        /// <summary>
        /// The number of basket slots. A looked-at selection box index is clamped to 0..19 before
        /// it is used to pick an inventory slot.
        /// </summary>
        private const int MushroomBasketCount = 20;

        /// <summary>
        /// Holds the named clutter presets. Lookups, saves and deletes are keyed by the clutter
        /// profile key, so each clutter tab sees only its own presets.
        /// </summary>
        private readonly DebugPresetStore presetStore;
        /// <summary>
        /// The world overlay for fill bounds. The fill bounds, bakery ladder and flint storage tabs
        /// all share it. It is cleared when a tab that does not use it is composed and when the
        /// dialog closes, and it is disposed with the dialog.
        /// </summary>
        private readonly RenderFillBoundsPreviewRenderer fillPreviewRenderer;
        /// <summary>
        /// The world overlay for the working selection boxes. It is used only on the SelectionBox
        /// tab and is cleared everywhere else.
        /// </summary>
        private readonly SelectionBoxPreviewRenderer selectionPreviewRenderer;
        /// <summary>
        /// Decides which tab ComposeDialog builds. On the clutter tabs it also decides, through
        /// CurrentClutterProfile, which profile the clutter handlers read and write.
        /// </summary>
        private DebugTab activeTab = DebugTab.ProduceRack;
        /// <summary>
        /// The zero-based index of the pile being edited. The Pile slider shows it one-based, so
        /// slider value 3 maps to index 2.
        /// </summary>
        private int selectedPileIndex;
        /// <summary>
        /// The lowercased item code whose clutter values are edited. When HasClutterTarget reports
        /// no target, the clutter edit handlers return without writing anything.
        /// </summary>
        private string targetCode;
        private string presetName = string.Empty;
        private bool showPresetList;
        /// <summary>
        /// The first preset shown on the eight-entry preset page. It is pulled back into 0..count-8
        /// each time the list is drawn or a preset is deleted.
        /// </summary>
        private int presetListStartIndex;
        /// <summary>
        /// The raw text of the Visible input. It is updated on every keystroke, but only parsed
        /// when Set is pressed.
        /// </summary>
        private string visiblePileCountText = string.Empty;
        /// <summary>
        /// Class tuning keeps its own held-item code, separate from the clutter tabs' targetCode.
        /// </summary>
        private string classTargetCode;
        /// <summary>
        /// Selects the profile for class tuning: 0 is the rack, 1 the bin, and any other value the
        /// stall. The start value 2 therefore opens on the stall profile.
        /// </summary>
        private int classProfileIndex = 2;
        private DisplayItemShapeClass selectedClass;
        private SelectionBoxDebugTarget selectionTarget;
        /// <summary>
        /// A working copy of the target's selection boxes. Edits change this list first and reach
        /// the target only through ApplySelectionBoxes.
        /// </summary>
        private readonly List<Cuboidf> selectionBoxes = new List<Cuboidf>();
        private int selectedSelectionBoxIndex;
        /// <summary>
        /// The fill slot being edited. It is clamped to the target's slot count each time a pose is
        /// loaded.
        /// </summary>
        private int fillSlotIndex;
        /// <summary>
        /// The powder row count, 1 or 2. It is used whenever a powder-jar target has to be created
        /// because no fill target is set, and it follows the looked target's row count after a
        /// successful lookup.
        /// </summary>
        private int fillRowCount = 1;
        private RenderFillBoundsTarget fillTarget;
        /// <summary>
        /// The bakery target is used only for its label, the preview and the nearby refresh. The
        /// piece poses themselves are stored by shelf and piece index in the ladder code, not per
        /// block.
        /// </summary>
        private RenderFillBoundsTarget bakeryTarget;
        private int bakeryShelfIndex;
        private int bakeryPieceIndex;
        /// <summary>
        /// The fill pose of the current slot. UpdateFillPose replaces it with an edited clone,
        /// while the FillBounds nudge shifts its box in place.
        /// </summary>
        private RenderFillBoundsPose fillPose = new RenderFillBoundsPose();
        private BakeryPieceDebugPose bakeryPiecePose = new BakeryPieceDebugPose();
        private RenderFillBoundsTarget mushroomFillTarget;
        private int mushroomFillBasketIndex;
        private FillMeshDebugPose mushroomFillPose = new FillMeshDebugPose();
        /// <summary>
        /// The flint target only supplies the label, the preview position and the refresh. The
        /// whole-pile pose and the per-piece poses are static on the claymakers bench and are
        /// reloaded after every write.
        /// </summary>
        private RenderFillBoundsTarget flintFillTarget;
        private int flintPieceIndex;
        private FillMeshDebugPose flintFillPose = new FillMeshDebugPose();
        private FillMeshDebugPose flintPiecePose = new FillMeshDebugPose();
        private BlockPlacementDebugTarget placementTarget;
        /// <summary>
        /// The block placement offset in block units. Every change builds a new Vec3f rather than
        /// mutating this one.
        /// </summary>
        private Vec3f placementOffset = new Vec3f(0, 0, 0);

        /// <summary>
        /// The store and both renderers are created before the first refresh and compose, because
        /// both of those use them. The initial refresh passes false, so opening the dialog prints
        /// no chat hint when nothing suitable is held or looked at.
        /// </summary>
        public GuiDialogBnbDebugEditor(ICoreClientAPI capi)
            : base(capi)
        {
            presetStore = new DebugPresetStore(capi);
            fillPreviewRenderer = new RenderFillBoundsPreviewRenderer(capi);
            selectionPreviewRenderer = new SelectionBoxPreviewRenderer(capi);
            RefreshStateFromContext(false);
            ComposeDialog();
        }

        /// <summary>
        /// Returns an empty code instead of the name of a key combination.
        /// </summary>
        public override string ToggleKeyCombinationCode
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Clears both overlays before the base close logic, so nothing stays drawn in the world
        /// once the dialog is hidden. The renderers themselves remain until Dispose, which lets the
        /// dialog reopen with them.
        /// </summary>
        public override void OnGuiClosed()
        {
            fillPreviewRenderer.Clear();
            selectionPreviewRenderer.Clear();
            base.OnGuiClosed();
        }

        /// <summary>
        /// Releases both preview renderers before the base dialog's own disposal.
        /// </summary>
        public override void Dispose()
        {
            fillPreviewRenderer.Dispose();
            selectionPreviewRenderer.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// The entry point for other code. It re-reads the active tab's target without chat
        /// messages and rebuilds the dialog, so the controls show the current values.
        /// </summary>
        public void RefreshFromContext()
        {
            RefreshStateFromContext(false);
            ComposeDialog();
        }

        /// <summary>
        /// Maps the arrow keys, WASD and PageUp/PageDown to a move of the selected element. Up and
        /// W go toward negative Z, and PageUp raises Y. A key counts as handled only when
        /// ApplyNudge actually moved something on the active tab; every other key, and every key on
        /// tabs without nudging, goes on to the base dialog.
        /// </summary>
        public override void OnKeyDown(KeyEvent args)
        {
            // Ctrl is tested first, so Ctrl+Shift still gives the coarse 0.01 step. Shift alone
            // gives 0.001 and no modifier gives 0.005 blocks per key press.
            float amount = args.CtrlPressed ? 0.01f : args.ShiftPressed ? 0.001f : 0.005f;
            bool handled;

            switch ((GlKeys)args.KeyCode)
            {
                case GlKeys.Left:
                case GlKeys.A:
                    handled = ApplyNudge(-amount, 0, 0);
                    break;
                case GlKeys.Right:
                case GlKeys.D:
                    handled = ApplyNudge(amount, 0, 0);
                    break;
                case GlKeys.Up:
                case GlKeys.W:
                    handled = ApplyNudge(0, 0, -amount);
                    break;
                case GlKeys.Down:
                case GlKeys.S:
                    handled = ApplyNudge(0, 0, amount);
                    break;
                case GlKeys.PageUp:
                    handled = ApplyNudge(0, amount, 0);
                    break;
                case GlKeys.PageDown:
                    handled = ApplyNudge(0, -amount, 0);
                    break;
                default:
                    handled = false;
                    break;
            }

            // Setting Handled keeps a consumed key from also reaching the base dialog's key
            // handling.
            if (handled)
            {
                args.Handled = true;
                return;
            }

            base.OnKeyDown(args);
        }

        /// <summary>
        /// Rebuilds the whole dialog in a fixed order. It disposes the old composer, builds the
        /// frame and the active tab's elements, composes, and only then fills the controls. The
        /// Sync methods look up sliders and text fields by key in SingleComposer, so they cannot
        /// run before the matching tab has been composed here.
        /// </summary>
        private void ComposeDialog()
        {
            SingleComposer?.Dispose();

            // The height depends on the tab and on whether the preset list is open, so it is
            // worked out before the bounds and the bottom-anchored elements are placed.
            double panelHeight = GetPanelHeight();
            ElementBounds dialogBounds = ElementBounds
                .Fixed(0, 0, PanelWidth, panelHeight)
                .WithAlignment(EnumDialogArea.CenterMiddle);

            // The vertical tab strip sits at x -145 with width 145, entirely left of the dialog's
            // own bounds. The inset leaves 48 units at the top for the title and 48 at the bottom
            // for the status line and the Close button.
            GuiComposer composer = capi.Gui
                .CreateCompo("altevik-debug-editor", dialogBounds)
                .AddShadedDialogBG(ElementBounds.Fill)
                .AddDialogTitleBar("AlteVik Debug Editor", OnTitleBarClose)
                .AddVerticalTabs(
                    CreateTabs(),
                    ElementBounds.Fixed(-145, 43, 145, 260),
                    OnTabClicked,
                    TabsKey)
                .AddInset(ElementBounds.Fixed(12, 48, PanelWidth - 24, panelHeight - 96))
                .AddStaticText(GetTabTitle(), CairoFont.WhiteSmallishText(), ElementBounds.Fixed(28, 60, 330, 24));

            // Each overlay is cleared when the new tab does not use it, so switching tabs never
            // leaves an old overlay in the world. The selection overlay belongs to SelectionBox.
            // The fill overlay belongs to FillBounds, BakeryLadder and FlintStorage.
            if (activeTab != DebugTab.SelectionBox)
            {
                selectionPreviewRenderer.Clear();
            }

            if (activeTab != DebugTab.FillBounds && activeTab != DebugTab.BakeryLadder && activeTab != DebugTab.FlintStorage)
            {
                fillPreviewRenderer.Clear();
            }

            // The four clutter tabs, MushroomBaskets included, share one layout. They differ only
            // in the profile chosen by CurrentClutterProfile and in a few button labels.
            switch (activeTab)
            {
                case DebugTab.ProduceRack:
                case DebugTab.ProduceBins:
                case DebugTab.ProduceStalls:
                case DebugTab.MushroomBaskets:
                    ComposeClutterTab(composer);
                    break;
                case DebugTab.ClassTuning:
                    ComposeClassTuningTab(composer);
                    break;
                case DebugTab.SelectionBox:
                    ComposeSelectionBoxTab(composer);
                    break;
                case DebugTab.BakeryLadder:
                    ComposeBakeryLadderTab(composer);
                    break;
                case DebugTab.FlintStorage:
                    ComposeFlintStorageTab(composer);
                    break;
                case DebugTab.FillBounds:
                    ComposeFillBoundsTab(composer);
                    break;
                case DebugTab.BlockPlacement:
                    ComposeBlockPlacementTab(composer);
                    break;
            }

            // The status line and the Close button are placed from the bottom of the panel, so
            // they move with each tab's height. For a panel 545 high, the status text starts at y
            // 502.
            composer.AddDynamicText(string.Empty, CairoFont.WhiteSmallText(), ElementBounds.Fixed(28, panelHeight - 43, 610, 34), StatusKey)
                .AddSmallButton("Close", OnCloseClicked, ElementBounds.Fixed(689, panelHeight - 46, 75, 30), EnumButtonStyle.Normal);

            // Composing must finish before anything below looks up elements by key.
            SingleComposer = composer.Compose();

            // Passing false selects the tab without invoking OnTabClicked again, which would
            // otherwise rebuild the dialog while it is being set up.
            SingleComposer.GetVerticalTab(TabsKey).SetValue((int)activeTab, false);

            switch (activeTab)
            {
                case DebugTab.ProduceRack:
                case DebugTab.ProduceBins:
                case DebugTab.ProduceStalls:
                case DebugTab.MushroomBaskets:
                    // The text inputs are filled first. SyncClutterControls then recomputes
                    // visiblePileCountText and writes it to the Visible input once more.
                    SingleComposer.GetTextInput(PresetNameKey).SetValue(presetName, true);
                    visiblePileCountText = GetVisiblePileCountText();
                    SingleComposer.GetTextInput(VisibleCountInputKey).SetValue(visiblePileCountText, true);
                    SyncClutterControls();
                    break;
                case DebugTab.ClassTuning:
                    SyncClassControls();
                    break;
                case DebugTab.SelectionBox:
                    SyncSelectionBoxControls();
                    break;
                case DebugTab.BakeryLadder:
                    SyncBakeryLadderControls();
                    break;
                case DebugTab.FlintStorage:
                    SyncFlintStorageControls();
                    break;
                case DebugTab.FillBounds:
                    SyncFillBoundsControls();
                    break;
                case DebugTab.BlockPlacement:
                    // BlockPlacement draws no overlay, so the fill preview is cleared here as
                    // well.
                    fillPreviewRenderer.Clear();
                    SyncBlockPlacementControls();
                    break;
                default:
                    fillPreviewRenderer.Clear();
                    break;
            }
        }

        /// <summary>
        /// Builds one tab per name, with DataInt equal to its position, and marks the active one.
        /// The names must stay in DebugTab order. The fifth tab, SelectionBox, gets 18 units of top
        /// padding, which spaces it from the first four.
        /// </summary>
        private GuiTab[] CreateTabs()
        {
            string[] names = new[] { "Produce Rack", "Produce Bins", "Produce Stalls", "Class Tuning", "SelectionBox", "Bakery Ladder", "Mushrooms", "Flint Storage", "FillBounds", "BlockPlacement" };
            GuiTab[] tabs = new GuiTab[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                tabs[i] = new GuiTab
                {
                    Name = names[i],
                    DataInt = i,
                    Active = i == (int)activeTab,
                    PaddingTop = i == 4 ? 18 : 0
                };
            }

            return tabs;
        }

        /// <summary>
        /// Lays out the shared clutter tab from top to bottom. First come the target line and
        /// buttons, then the preset and visible-count row, then the shape class buttons. Below them
        /// are two slider columns: whole-pile values on the left and the selected pile on the
        /// right. On the mushroom tab the first button takes the code from the looked-at basket
        /// instead of the held item, and Copy is labelled Copy All. The preset page is appended
        /// under the right column only while it is open.
        /// </summary>
        private void ComposeClutterTab(GuiComposer composer)
        {
            // Both columns start at y 214 and each row adds 32. The nine whole-pile rows end at
            // 470 and the eight item rows end at 438, both above the preset area at 495.
            double row2 = 214;
            double presetRow2 = 214;

            composer
                .AddDynamicText(string.Empty, CairoFont.WhiteSmallText(), ElementBounds.Fixed(28, 88, 420, 24), TargetKey)
                .AddSmallButton(activeTab == DebugTab.MushroomBaskets ? "Use Looked" : "Use Held Item", activeTab == DebugTab.MushroomBaskets ? new ActionConsumable(OnUseLookedMushroomClutter) : new ActionConsumable(OnUseHeldItem), ElementBounds.Fixed(468, 84, 110, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Reset Item", OnResetClutterItem, ElementBounds.Fixed(586, 84, 95, 28), EnumButtonStyle.Normal)
                .AddSmallButton(activeTab == DebugTab.MushroomBaskets ? "Copy All" : "Copy", OnCopyClutter, ElementBounds.Fixed(690, 84, 72, 28), EnumButtonStyle.Normal)
                .AddStaticText("Preset", CairoFont.WhiteSmallText(), ElementBounds.Fixed(28, 124, 58, 22))
                .AddTextInput(ElementBounds.Fixed(84, 119, 150, 28), value => presetName = value, CairoFont.TextInput(), PresetNameKey)
                .AddSmallButton("Save Preset", OnSavePreset, ElementBounds.Fixed(244, 119, 98, 28), EnumButtonStyle.Normal)
                .AddSmallButton(showPresetList ? "Hide Presets" : "Load Preset", OnTogglePresetList, ElementBounds.Fixed(352, 119, 104, 28), EnumButtonStyle.Normal)
                .AddStaticText("Visible", CairoFont.WhiteSmallText(), ElementBounds.Fixed(466, 124, 55, 22))
                .AddTextInput(ElementBounds.Fixed(522, 119, 78, 28), value => visiblePileCountText = value, CairoFont.TextInput(), VisibleCountInputKey)
                .AddSmallButton("Set", OnApplyVisiblePileCount, ElementBounds.Fixed(610, 119, 48, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Auto", OnAutoVisiblePiles, ElementBounds.Fixed(666, 119, 56, 28), EnumButtonStyle.Normal)
                .AddStaticText("Auto class", CairoFont.WhiteSmallText(), ElementBounds.Fixed(28, 158, 78, 22))
                .AddSmallButton("Auto", OnAutoItemClass, ElementBounds.Fixed(110, 153, 58, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Std", () => OnItemClass(DisplayItemShapeClass.Standard), ElementBounds.Fixed(174, 153, 52, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Tiny", () => OnItemClass(DisplayItemShapeClass.TinyRound), ElementBounds.Fixed(232, 153, 54, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Small", () => OnItemClass(DisplayItemShapeClass.SmallRound), ElementBounds.Fixed(292, 153, 62, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Long", () => OnItemClass(DisplayItemShapeClass.Long), ElementBounds.Fixed(360, 153, 58, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Flat", () => OnItemClass(DisplayItemShapeClass.Flat), ElementBounds.Fixed(424, 153, 54, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Tall", () => OnItemClass(DisplayItemShapeClass.Tall), ElementBounds.Fixed(484, 153, 54, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Large", () => OnItemClass(DisplayItemShapeClass.Large), ElementBounds.Fixed(544, 153, 62, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Mush", () => OnItemClass(DisplayItemShapeClass.Mushroom), ElementBounds.Fixed(612, 153, 62, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Rot", () => OnItemClass(DisplayItemShapeClass.Rot), ElementBounds.Fixed(680, 153, 46, 28), EnumButtonStyle.Normal)
                .AddSmallButton("BdSm", () => OnItemClass(DisplayItemShapeClass.BdSmallRound), ElementBounds.Fixed(730, 153, 46, 28), EnumButtonStyle.Normal)

                .AddStaticText("Whole pile", CairoFont.WhiteSmallishText(), ElementBounds.Fixed(32, row2 - 31, 180, 24))
                .AddStaticText("Individual item", CairoFont.WhiteSmallishText(), ElementBounds.Fixed(420, presetRow2 - 31, 180, 24));

            AddSliderRow(composer, "Scale", ScaleSliderKey, OnScaleChanged, 32, 168, row2, 190);
            AddSliderRow(composer, "Separation", SeparationSliderKey, OnSeparationChanged, 32, 168, row2 += 32, 190);
            AddSliderRow(composer, "Slope", SurfacePitchSliderKey, OnSurfacePitchChanged, 32, 168, row2 += 32, 190);
            AddSliderRow(composer, "X", WholeXSliderKey, OnWholeXChanged, 32, 168, row2 += 32, 190);
            AddSliderRow(composer, "Y", WholeYSliderKey, OnWholeYChanged, 32, 168, row2 += 32, 190);
            AddSliderRow(composer, "Z", WholeZSliderKey, OnWholeZChanged, 32, 168, row2 += 32, 190);
            AddSliderRow(composer, "Rot X", WholeRotXSliderKey, OnWholeRotXChanged, 32, 168, row2 += 32, 190);
            AddSliderRow(composer, "Rot Y", WholeRotYSliderKey, OnWholeRotYChanged, 32, 168, row2 += 32, 190);
            AddSliderRow(composer, "Rot Z", WholeRotZSliderKey, OnWholeRotZChanged, 32, 168, row2 += 32, 190);

            AddSliderRow(composer, "Pile", PileSliderKey, OnPileIndexChanged, 420, 548, presetRow2, 190);
            AddSliderRow(composer, "Scale", PileScaleSliderKey, OnPileScaleChanged, 420, 548, presetRow2 += 32, 190);
            AddSliderRow(composer, "X", XSliderKey, OnXChanged, 420, 548, presetRow2 += 32, 190);
            AddSliderRow(composer, "Y", YSliderKey, OnYChanged, 420, 548, presetRow2 += 32, 190);
            AddSliderRow(composer, "Z", ZSliderKey, OnZChanged, 420, 548, presetRow2 += 32, 190);
            AddSliderRow(composer, "Rot X", RotXSliderKey, OnRotXChanged, 420, 548, presetRow2 += 32, 190);
            AddSliderRow(composer, "Rot Y", RotYSliderKey, OnRotYChanged, 420, 548, presetRow2 += 32, 190);
            AddSliderRow(composer, "Rot Z", RotZSliderKey, OnRotZChanged, 420, 548, presetRow2 += 32, 190);

            // With the list closed, nothing more is added and GetPanelHeight keeps the shorter
            // panel.
            if (!showPresetList)
            {
                return;
            }

            // Presets are read for the current profile key, so each clutter tab lists only the
            // presets saved from it.
            IReadOnlyList<ClutterDebugPreset> presets = presetStore.GetPresets(CurrentClutterProfile.Key);
            double presetY = 495;
            composer.AddStaticText("Saved presets", CairoFont.WhiteSmallishText(), ElementBounds.Fixed(420, presetY, 180, 24));

            if (presets.Count == 0)
            {
                composer.AddStaticText("No saved presets for this tab.", CairoFont.WhiteSmallText(), ElementBounds.Fixed(420, presetY + 30, 260, 24));
                return;
            }

            // Eight presets fit on a page, in two columns of four rows. With 11 presets,
            // maxStartIndex is 11 - 8 = 3, so a stored start of 5 is pulled back to 3 and
            // visibleCount is min(8, 11 - 3) = 8. With 5 presets, the start is forced to 0 and 5
            // are shown.
            const int pageSize = 8;
            int maxStartIndex = Math.Max(0, presets.Count - pageSize);
            presetListStartIndex = GameMath.Clamp(presetListStartIndex, 0, maxStartIndex);
            int visibleCount = Math.Min(pageSize, presets.Count - presetListStartIndex);

            for (int i = 0; i < visibleCount; i++)
            {
                ClutterDebugPreset preset = presets[presetListStartIndex + i];
                // Even positions go to the left column at x 420 and odd positions to x 590. Row r
                // sits at presetY + 32 + 34r, so the fourth row, r = 3, is at 629.
                int column = i % 2;
                int row = i / 2;
                double x = 420 + column * 170;
                double rowY = presetY + 32 + row * 34;
                // The name is declared inside the loop, so each Load and Del lambda captures the
                // name of its own preset.
                string presetNameLocal = preset.Name;
                composer
                    .AddSmallButton(presetNameLocal, () => OnLoadPreset(presetNameLocal), ElementBounds.Fixed(x, rowY, 132, 28), EnumButtonStyle.Normal)
                    .AddSmallButton("Del", () => OnDeletePreset(presetNameLocal), ElementBounds.Fixed(x + 136, rowY, 30, 28), EnumButtonStyle.Normal);
            }

            // Shows a one-based range. With start 3 and eight visible out of 11, it reads Showing
            // 4-11 of 11.
            composer.AddStaticText($"Showing {presetListStartIndex + 1}-{presetListStartIndex + visibleCount} of {presets.Count}", CairoFont.WhiteSmallText(), ElementBounds.Fixed(420, presetY + 172, 260, 22));
            // The scroll slider exists only when there are more than eight presets. Its range is
            // set later, in SyncPresetListControls, under the same condition.
            if (presets.Count > pageSize)
            {
                AddSliderRow(composer, "Scroll", PresetScrollSliderKey, OnPresetScrollChanged, 420, 476, presetY + 196, 280);
            }
        }

        /// <summary>
        /// Class tuning edits values shared by one shape class within one profile; the Rack, Bin
        /// and Stall buttons switch that profile. The rows are 34 apart with 360-wide sliders, so
        /// the last row lands at 174 + 8 * 34 = 446.
        /// </summary>
        private void ComposeClassTuningTab(GuiComposer composer)
        {
            double y = 174;
            composer
                .AddDynamicText(string.Empty, CairoFont.WhiteSmallText(), ElementBounds.Fixed(28, 88, 520, 24), TargetKey)
                .AddSmallButton("Use Held Item", OnClassUseHeldItem, ElementBounds.Fixed(560, 84, 110, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Copy", OnCopyClassTuning, ElementBounds.Fixed(680, 84, 62, 28), EnumButtonStyle.Normal)
                .AddStaticText("Profile", CairoFont.WhiteSmallText(), ElementBounds.Fixed(32, 126, 70, 22))
                .AddSmallButton("Rack", OnClassProfileRack, ElementBounds.Fixed(104, 120, 70, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Bin", OnClassProfileBin, ElementBounds.Fixed(184, 120, 70, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Stall", OnClassProfileStall, ElementBounds.Fixed(264, 120, 70, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Reset Class", OnResetClassTuning, ElementBounds.Fixed(560, 120, 110, 28), EnumButtonStyle.Normal);

            AddSliderRow(composer, "Scale", ClassScaleSliderKey, OnClassScaleChanged, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, "Separation", ClassSeparationSliderKey, OnClassSeparationChanged, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, "Slope", ClassSurfacePitchSliderKey, OnClassSurfacePitchChanged, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, "X", ClassWholeXSliderKey, OnClassWholeXChanged, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, "Y", ClassWholeYSliderKey, OnClassWholeYChanged, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, "Z", ClassWholeZSliderKey, OnClassWholeZChanged, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, "Rot X", ClassWholeRotXSliderKey, OnClassWholeRotXChanged, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, "Rot Y", ClassWholeRotYSliderKey, OnClassWholeRotYChanged, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, "Rot Z", ClassWholeRotZSliderKey, OnClassWholeRotZChanged, 32, 168, y, 360);
        }

        /// <summary>
        /// The corner sliders use their keys as labels. The rows are 38 apart starting at 152, so
        /// Z2 lands at 380 and the nudge hint at 432 sits just below it.
        /// </summary>
        private void ComposeSelectionBoxTab(GuiComposer composer)
        {
            double y = 152;
            composer
                .AddDynamicText(string.Empty, CairoFont.WhiteSmallText(), ElementBounds.Fixed(28, 88, 500, 24), TargetKey)
                .AddSmallButton("Use Looked", OnUseLookedSelectionBox, ElementBounds.Fixed(540, 84, 95, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Use Held Block", OnUseHeldSelectionBox, ElementBounds.Fixed(643, 84, 115, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Add Box", OnAddSelectionBox, ElementBounds.Fixed(540, 119, 80, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Remove Box", OnRemoveSelectionBox, ElementBounds.Fixed(628, 119, 95, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Reset", OnResetSelectionBoxes, ElementBounds.Fixed(540, 154, 80, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Copy", OnCopySelectionBoxes, ElementBounds.Fixed(628, 154, 70, 28), EnumButtonStyle.Normal);

            AddSliderRow(composer, "Box", BoxSliderKey, OnSelectionBoxIndexChanged, 32, 168, y, 360); y += 38;
            AddSliderRow(composer, X1SliderKey, X1SliderKey, OnSelectionX1Changed, 32, 168, y, 360); y += 38;
            AddSliderRow(composer, Y1SliderKey, Y1SliderKey, OnSelectionY1Changed, 32, 168, y, 360); y += 38;
            AddSliderRow(composer, Z1SliderKey, Z1SliderKey, OnSelectionZ1Changed, 32, 168, y, 360); y += 38;
            AddSliderRow(composer, X2SliderKey, X2SliderKey, OnSelectionX2Changed, 32, 168, y, 360); y += 38;
            AddSliderRow(composer, Y2SliderKey, Y2SliderKey, OnSelectionY2Changed, 32, 168, y, 360); y += 38;
            AddSliderRow(composer, Z2SliderKey, Z2SliderKey, OnSelectionZ2Changed, 32, 168, y, 360);

            composer.AddStaticText("Nudge selected box: Arrow/WASD = X/Z, PageUp/PageDown = Y. Ctrl coarse, Shift fine.", CairoFont.WhiteSmallText(), ElementBounds.Fixed(32, 432, 620, 22));
        }

        /// <summary>
        /// Edits the fill box corners, slope and three rotations of the selected fill slot. Powder
        /// 1 and Powder 2 switch to a powder-jar target with one or two rows. The rows are 34 apart
        /// from 140, which puts Rot Z at 480 and the hint at 514.
        /// </summary>
        private void ComposeFillBoundsTab(GuiComposer composer)
        {
            double y = 140;
            composer
                .AddDynamicText(string.Empty, CairoFont.WhiteSmallText(), ElementBounds.Fixed(28, 88, 500, 24), TargetKey)
                .AddSmallButton("Powder 1", OnUseSingleFillRow, ElementBounds.Fixed(540, 84, 90, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Powder 2", OnUseDoubleFillRow, ElementBounds.Fixed(638, 84, 90, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Use Looked", OnUseLookedFillBounds, ElementBounds.Fixed(540, 119, 95, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Reset Slot", OnResetFillSlot, ElementBounds.Fixed(643, 119, 95, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Reset All", OnResetAllFillBounds, ElementBounds.Fixed(540, 154, 90, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Copy", OnCopyFillBounds, ElementBounds.Fixed(638, 154, 70, 28), EnumButtonStyle.Normal);

            AddSliderRow(composer, "Fill Slot", BoxSliderKey, OnFillSlotIndexChanged, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, X1SliderKey, X1SliderKey, OnFillX1Changed, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, Y1SliderKey, Y1SliderKey, OnFillY1Changed, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, Z1SliderKey, Z1SliderKey, OnFillZ1Changed, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, X2SliderKey, X2SliderKey, OnFillX2Changed, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, Y2SliderKey, Y2SliderKey, OnFillY2Changed, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, Z2SliderKey, Z2SliderKey, OnFillZ2Changed, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, "Slope", SurfacePitchSliderKey, OnFillPitchChanged, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, "Rot X", RotXSliderKey, OnFillRotXChanged, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, "Rot Y", RotYSliderKey, OnFillRotYChanged, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, "Rot Z", RotZSliderKey, OnFillRotZChanged, 32, 168, y, 360);

            composer.AddStaticText("Nudge fill slot: Arrow/WASD = X/Z, PageUp/PageDown = Y. Ctrl coarse, Shift fine.", CairoFont.WhiteSmallText(), ElementBounds.Fixed(32, 514, 680, 22));
        }

        /// <summary>
        /// The Shelf slider reuses BoxSliderKey and the Piece slider reuses PileSliderKey. The
        /// piece range depends on the shelf, so it is reconfigured whenever the controls are
        /// synced.
        /// </summary>
        private void ComposeBakeryLadderTab(GuiComposer composer)
        {
            double y = 194;
            composer
                .AddDynamicText(string.Empty, CairoFont.WhiteSmallText(), ElementBounds.Fixed(28, 88, 500, 24), TargetKey)
                .AddSmallButton("Use Looked", OnUseLookedBakeryLadder, ElementBounds.Fixed(540, 84, 95, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Reset Piece", OnResetBakeryPiece, ElementBounds.Fixed(643, 84, 95, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Reset Shelf", OnResetBakeryShelf, ElementBounds.Fixed(540, 119, 95, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Copy Piece", OnCopyBakeryPiece, ElementBounds.Fixed(643, 119, 90, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Copy Shelf", OnCopyBakeryShelf, ElementBounds.Fixed(540, 154, 95, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Copy All", OnCopyAllBakeryPieces, ElementBounds.Fixed(643, 154, 90, 28), EnumButtonStyle.Normal);

            AddSliderRow(composer, "Shelf", BoxSliderKey, OnBakeryShelfChanged, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, "Piece", PileSliderKey, OnBakeryPieceChanged, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, "Scale", PileScaleSliderKey, OnBakeryScaleChanged, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, "X", XSliderKey, OnBakeryXChanged, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, "Y", YSliderKey, OnBakeryYChanged, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, "Z", ZSliderKey, OnBakeryZChanged, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, "Rot X", RotXSliderKey, OnBakeryRotXChanged, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, "Rot Y", RotYSliderKey, OnBakeryRotYChanged, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, "Rot Z", RotZSliderKey, OnBakeryRotZChanged, 32, 168, y, 360);

            composer.AddStaticText("Nudge selected piece: Arrow/WASD = X/Z, PageUp/PageDown = Y. Ctrl coarse, Shift fine.", CairoFont.WhiteSmallText(), ElementBounds.Fixed(32, 490, 680, 22));
        }

        private void ComposeMushroomBasketsTab(GuiComposer composer)
        {
            double y = 146;
            composer
                .AddDynamicText(string.Empty, CairoFont.WhiteSmallText(), ElementBounds.Fixed(28, 88, 500, 24), TargetKey)
                .AddSmallButton("Use Looked", OnUseLookedMushroomBaskets, ElementBounds.Fixed(540, 84, 95, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Reset Basket", OnResetMushroomBasketFill, ElementBounds.Fixed(643, 84, 100, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Reset All", OnResetAllMushroomBasketFills, ElementBounds.Fixed(540, 119, 90, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Copy", OnCopyMushroomBasketFill, ElementBounds.Fixed(643, 119, 70, 28), EnumButtonStyle.Normal);

            AddSliderRow(composer, "Basket", BoxSliderKey, OnMushroomBasketChanged, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, "Scale", PileScaleSliderKey, OnMushroomFillScaleChanged, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, "X", XSliderKey, OnMushroomFillXChanged, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, "Y", YSliderKey, OnMushroomFillYChanged, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, "Z", ZSliderKey, OnMushroomFillZChanged, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, "Rot X", RotXSliderKey, OnMushroomFillRotXChanged, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, "Rot Y", RotYSliderKey, OnMushroomFillRotYChanged, 32, 168, y, 360); y += 34;
            AddSliderRow(composer, "Rot Z", RotZSliderKey, OnMushroomFillRotZChanged, 32, 168, y, 360);

            composer.AddStaticText("Nudge selected basket fill: Arrow/WASD = X/Z, PageUp/PageDown = Y. Ctrl coarse, Shift fine.", CairoFont.WhiteSmallText(), ElementBounds.Fixed(32, 440, 680, 22));
        }

        /// <summary>
        /// Two columns, both starting at y 244. The left column edits the pose of the whole flint
        /// pile; the right column edits one piece chosen with the Piece slider. The whole-pile
        /// sliders reuse the Whole* keys and the piece sliders reuse the Pile* and X/Y/Z/Rot keys.
        /// </summary>
        private void ComposeFlintStorageTab(GuiComposer composer)
        {
            double wholeY = 244;
            double pieceY = 244;
            composer
                .AddDynamicText(string.Empty, CairoFont.WhiteSmallText(), ElementBounds.Fixed(28, 88, 500, 24), TargetKey)
                .AddSmallButton("Use Looked", OnUseLookedFlintStorage, ElementBounds.Fixed(540, 84, 95, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Reset All", OnResetFlintFill, ElementBounds.Fixed(643, 84, 90, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Reset Whole", OnResetFlintWhole, ElementBounds.Fixed(540, 119, 95, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Reset Piece", OnResetFlintPiece, ElementBounds.Fixed(643, 119, 95, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Copy Whole", OnCopyFlintWhole, ElementBounds.Fixed(540, 151, 95, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Copy Piece", OnCopyFlintPiece, ElementBounds.Fixed(643, 151, 90, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Copy All", OnCopyAllFlintPieces, ElementBounds.Fixed(540, 183, 95, 28), EnumButtonStyle.Normal)
                .AddStaticText("Whole pile", CairoFont.WhiteSmallishText(), ElementBounds.Fixed(32, wholeY - 31, 180, 24))
                .AddStaticText("Selected piece", CairoFont.WhiteSmallishText(), ElementBounds.Fixed(420, pieceY - 31, 180, 24));

            AddSliderRow(composer, "Scale", ScaleSliderKey, OnFlintWholeScaleChanged, 32, 168, wholeY, 190); wholeY += 32;
            AddSliderRow(composer, "X", WholeXSliderKey, OnFlintWholeXChanged, 32, 168, wholeY, 190); wholeY += 32;
            AddSliderRow(composer, "Y", WholeYSliderKey, OnFlintWholeYChanged, 32, 168, wholeY, 190); wholeY += 32;
            AddSliderRow(composer, "Z", WholeZSliderKey, OnFlintWholeZChanged, 32, 168, wholeY, 190); wholeY += 32;
            AddSliderRow(composer, "Rot X", WholeRotXSliderKey, OnFlintWholeRotXChanged, 32, 168, wholeY, 190); wholeY += 32;
            AddSliderRow(composer, "Rot Y", WholeRotYSliderKey, OnFlintWholeRotYChanged, 32, 168, wholeY, 190); wholeY += 32;
            AddSliderRow(composer, "Rot Z", WholeRotZSliderKey, OnFlintWholeRotZChanged, 32, 168, wholeY, 190);

            AddSliderRow(composer, "Piece", PileSliderKey, OnFlintPieceChanged, 420, 548, pieceY, 190); pieceY += 32;
            AddSliderRow(composer, "Scale", PileScaleSliderKey, OnFlintPieceScaleChanged, 420, 548, pieceY, 190); pieceY += 32;
            AddSliderRow(composer, "X", XSliderKey, OnFlintPieceXChanged, 420, 548, pieceY, 190); pieceY += 32;
            AddSliderRow(composer, "Y", YSliderKey, OnFlintPieceYChanged, 420, 548, pieceY, 190); pieceY += 32;
            AddSliderRow(composer, "Z", ZSliderKey, OnFlintPieceZChanged, 420, 548, pieceY, 190); pieceY += 32;
            AddSliderRow(composer, "Rot X", RotXSliderKey, OnFlintPieceRotXChanged, 420, 548, pieceY, 190); pieceY += 32;
            AddSliderRow(composer, "Rot Y", RotYSliderKey, OnFlintPieceRotYChanged, 420, 548, pieceY, 190); pieceY += 32;
            AddSliderRow(composer, "Rot Z", RotZSliderKey, OnFlintPieceRotZChanged, 420, 548, pieceY, 190);

            composer.AddStaticText("Nudge selected flint piece: Arrow/WASD = X/Z, PageUp/PageDown = Y. Ctrl coarse, Shift fine.", CairoFont.WhiteSmallText(), ElementBounds.Fixed(32, 532, 680, 22));
        }

        /// <summary>
        /// Three offset sliders spaced 54 apart, at y 152, 206 and 260, above the hint at 326, in a
        /// panel 410 high.
        /// </summary>
        private void ComposeBlockPlacementTab(GuiComposer composer)
        {
            double y = 152;
            composer
                .AddDynamicText(string.Empty, CairoFont.WhiteSmallText(), ElementBounds.Fixed(28, 88, 500, 24), TargetKey)
                .AddSmallButton("Use Looked", OnUseLookedPlacement, ElementBounds.Fixed(540, 84, 95, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Reset", OnResetPlacement, ElementBounds.Fixed(643, 84, 80, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Copy", OnCopyPlacement, ElementBounds.Fixed(540, 119, 70, 28), EnumButtonStyle.Normal);

            AddSliderRow(composer, "Block X", XSliderKey, OnPlacementXChanged, 32, 168, y, 360); y += 54;
            AddSliderRow(composer, "Block Y", YSliderKey, OnPlacementYChanged, 32, 168, y, 360); y += 54;
            AddSliderRow(composer, "Block Z", ZSliderKey, OnPlacementZChanged, 32, 168, y, 360);

            composer.AddStaticText("Nudge block: Arrow/WASD = X/Z, PageUp/PageDown = Y. Ctrl coarse, Shift fine.", CairoFont.WhiteSmallText(), ElementBounds.Fixed(32, 326, 620, 22));
        }

        /// <summary>
        /// Adds a label 130 wide at labelX and a slider at sliderX on the same row. The value range
        /// and tooltip are set later by ConfigureSlider, once the composer has been composed.
        /// </summary>
        private void AddSliderRow(GuiComposer composer, string label, string key, ActionConsumable<int> handler, double labelX, double sliderX, double y, double width)
        {
            composer
                .AddStaticText(label, CairoFont.WhiteSmallText(), ElementBounds.Fixed(labelX, y, 130, 20))
                .AddSlider(handler, ElementBounds.Fixed(sliderX, y, width, 20), key);
        }

        /// <summary>
        /// Casts the tab index straight to DebugTab, returns to the first pile, closes the preset
        /// list, re-reads the target without chat messages and rebuilds. Other per-tab state, such
        /// as the selection boxes or the fill slot, is kept unless the new lookup replaces it.
        /// </summary>
        private void OnTabClicked(int index, GuiTab tab)
        {
            activeTab = (DebugTab)index;
            selectedPileIndex = 0;
            showPresetList = false;
            RefreshStateFromContext(false);
            ComposeDialog();
        }

        /// <summary>
        /// Picks the target for the active tab: the held item for the clutter tabs and class
        /// tuning, and the looked-at block for the rest. With showMessages false, a failed lookup
        /// keeps the previous target without any chat hint. On the clutter tabs an editable
        /// override is ensured for the new code before any slider can write to it.
        /// </summary>
        private void RefreshStateFromContext(bool showMessages)
        {
            switch (activeTab)
            {
                case DebugTab.ProduceRack:
                case DebugTab.ProduceBins:
                case DebugTab.ProduceStalls:
                case DebugTab.MushroomBaskets:
                    targetCode = ClutterDebugState.TryGetHeldItemCode(capi);
                    ClutterDebugState.EnsureEditableOverride(CurrentClutterProfile, targetCode);
                    break;
                case DebugTab.ClassTuning:
                    RefreshClassTargetFromHeld();
                    break;
                case DebugTab.SelectionBox:
                    LoadLookedSelectionBox(showMessages);
                    break;
                case DebugTab.BakeryLadder:
                    UseLookedBakeryLadder(showMessages);
                    break;
                case DebugTab.FlintStorage:
                    UseLookedFlintStorage(showMessages);
                    break;
                case DebugTab.FillBounds:
                    UseLookedFillBounds(showMessages);
                    break;
                case DebugTab.BlockPlacement:
                    LoadLookedPlacement(showMessages);
                    break;
            }
        }

        /// <summary>
        /// Takes the held item's code as the clutter target and starts from pile 1. The sliders are
        /// then re-synced from the stored values for that code, and nearby displays are refreshed.
        /// </summary>
        private bool OnUseHeldItem()
        {
            targetCode = ClutterDebugState.TryGetHeldItemCode(capi);
            ClutterDebugState.EnsureEditableOverride(CurrentClutterProfile, targetCode);
            selectedPileIndex = 0;
            SyncClutterControls();
            RefreshClutter();
            return true;
        }

        private bool OnUseLookedMushroomClutter()
        {
            string lookedCode = TryGetLookedMushroomCode();
            // A basket without mushrooms gives no code. In that case the previous target is
            // kept, and the sliders are not re-synced.
            if (string.IsNullOrWhiteSpace(lookedCode))
            {
                capi.ShowChatMessage("Look at a mushroom basket that contains mushrooms first.");
                return true;
            }

            targetCode = lookedCode;
            ClutterDebugState.EnsureEditableOverride(CurrentClutterProfile, targetCode);
            selectedPileIndex = 0;
            SyncClutterControls();
            RefreshClutter();
            return true;
        }

        /// <summary>
        /// Returns the lowercased code of the item in the looked-at basket slot, or null when
        /// nothing fits. If the looked block has no basket entity but is part of a multiblock, the
        /// lookup moves to that multiblock's control block. The selection box index picks the slot,
        /// clamped to 0..19, so index 23 reads slot 19. An empty slot gives null through the
        /// null-conditional chain.
        /// </summary>
        private string TryGetLookedMushroomCode()
        {
            IClientWorldAccessor world = capi.World;
            BlockSelection selection = world?.Player?.CurrentBlockSelection;
            if (world == null || selection == null)
            {
                return null;
            }

            BlockEntity blockEntity = world.BlockAccessor.GetBlockEntity(selection.Position);
            BlockEntityMushroomBaskets mushroomBaskets = blockEntity as BlockEntityMushroomBaskets;
            // The selection may carry no block, so in that case the block is fetched from the
            // accessor before the multiblock test.
            if (mushroomBaskets == null && ((selection.Block ?? world.BlockAccessor.GetBlock(selection.Position)) is Vintagestory.GameContent.BlockMultiblock multiblock))
            {
                BlockPos controlPos = multiblock.GetControlBlockPos(selection.Position);
                blockEntity = world.BlockAccessor.GetBlockEntity(controlPos);
                mushroomBaskets = blockEntity as BlockEntityMushroomBaskets;
            }

            if (mushroomBaskets == null)
            {
                return null;
            }

            int slot = GameMath.Clamp(selection.SelectionBoxIndex, 0, MushroomBasketCount - 1);
            return mushroomBaskets.Inventory[slot].Itemstack?.Collectible?.Code?.ToString()?.ToLowerInvariant();
        }

        /// <summary>
        /// Auto passes null, which removes any forced class for the item. The other class buttons
        /// force one DisplayItemShapeClass value through OnItemClass.
        /// </summary>
        private bool OnAutoItemClass()
        {
            return OnItemClass(null);
        }

        /// <summary>
        /// Stores or clears the forced shape class for the current item and profile. Afterwards
        /// ResolveClassForItemTarget returns the forced class, or falls back to the last resolved
        /// or computed class when null was passed. The controls are re-synced so the target line
        /// shows the class, marked forced where set.
        /// </summary>
        private bool OnItemClass(DisplayItemShapeClass? shapeClass)
        {
            if (!HasClutterTarget())
            {
                return true;
            }

            ClutterDebugState.SetItemShapeClassOverride(CurrentClutterProfile, targetCode, shapeClass);
            SyncClutterControls();
            RefreshClutter();
            return true;
        }

        /// <summary>
        /// Re-reads the held item for class tuning, resolves its class under the selected profile,
        /// and shows that class's values.
        /// </summary>
        private bool OnClassUseHeldItem()
        {
            RefreshClassTargetFromHeld();
            SyncClassControls();
            RefreshClutter();
            return true;
        }

        private bool OnClassProfileRack()
        {
            return SetClassProfile(0);
        }

        private bool OnClassProfileBin()
        {
            return SetClassProfile(1);
        }

        private bool OnClassProfileStall()
        {
            return SetClassProfile(2);
        }

        /// <summary>
        /// The index is clamped to 0..2, and the class is resolved again because
        /// ResolveClassForItemTarget takes the profile into account. The same item may therefore
        /// land in a different class under another profile.
        /// </summary>
        private bool SetClassProfile(int index)
        {
            classProfileIndex = GameMath.Clamp(index, 0, 2);
            selectedClass = ResolveClassForCurrentTarget();
            SyncClassControls();
            RefreshClutter();
            return true;
        }

        /// <summary>
        /// Resets the stored tuning of the selected class in the selected profile, then reloads the
        /// sliders and redraws nearby displays.
        /// </summary>
        private bool OnResetClassTuning()
        {
            ClutterDebugState.ResetClass(CurrentClassProfile, selectedClass);
            SyncClassControls();
            RefreshClutter();
            return true;
        }

        /// <summary>
        /// Copies the exported tuning of the selected class and profile to the clipboard and
        /// confirms it in chat.
        /// </summary>
        private bool OnCopyClassTuning()
        {
            capi.Input.ClipboardText = ClutterDebugState.ExportClass(CurrentClassProfile, selectedClass);
            capi.ShowChatMessage("Class tuning values copied to clipboard.");
            return true;
        }

        /// <summary>
        /// The slider works in percent, so a value of 150 stores a 1.5 multiplier for the whole
        /// class.
        /// </summary>
        private bool OnClassScaleChanged(int value)
        {
            ClutterDebugState.SetClassExtraScaleMultiplier(CurrentClassProfile, selectedClass, value / 100f);
            RefreshClassTuningAndStatus();
            return true;
        }

        private bool OnClassSeparationChanged(int value)
        {
            ClutterDebugState.SetClassExtraSeparationMultiplier(CurrentClassProfile, selectedClass, value / 100f);
            RefreshClassTuningAndStatus();
            return true;
        }

        private bool OnClassSurfacePitchChanged(int value)
        {
            // The slope is stored in whole degrees, straight from the slider's -45..45 range.
            ClutterDebugState.SetClassSurfacePitchDeg(CurrentClassProfile, selectedClass, value);
            RefreshClassTuningAndStatus();
            return true;
        }

        private bool OnClassWholeXChanged(int value)
        {
            return SetClassWholeOffset(offset => ClutterDebugState.SetClassWholePileXOffset(CurrentClassProfile, selectedClass, offset), value);
        }

        private bool OnClassWholeYChanged(int value)
        {
            return SetClassWholeOffset(offset => ClutterDebugState.SetClassWholePileYOffset(CurrentClassProfile, selectedClass, offset), value);
        }

        private bool OnClassWholeZChanged(int value)
        {
            return SetClassWholeOffset(offset => ClutterDebugState.SetClassWholePileZOffset(CurrentClassProfile, selectedClass, offset), value);
        }

        private bool OnClassWholeRotXChanged(int value)
        {
            return SetClassWholeRotation(rotation => ClutterDebugState.SetClassWholePileRotationX(CurrentClassProfile, selectedClass, rotation), value);
        }

        private bool OnClassWholeRotYChanged(int value)
        {
            return SetClassWholeRotation(rotation => ClutterDebugState.SetClassWholePileRotationY(CurrentClassProfile, selectedClass, rotation), value);
        }

        private bool OnClassWholeRotZChanged(int value)
        {
            return SetClassWholeRotation(rotation => ClutterDebugState.SetClassWholePileRotationZ(CurrentClassProfile, selectedClass, rotation), value);
        }

        /// <summary>
        /// Converts thousandths of a block to blocks before calling the setter, so slider value 250
        /// becomes 0.25. Unlike the per-item version, there is no target check, because class
        /// values exist without a held item.
        /// </summary>
        private bool SetClassWholeOffset(Action<float> setter, int milli)
        {
            setter(milli / 1000f);
            RefreshClassTuningAndStatus();
            return true;
        }

        /// <summary>
        /// Rotations are stored in whole degrees straight from the slider's -180..180 range.
        /// </summary>
        private bool SetClassWholeRotation(Action<float> setter, int degrees)
        {
            setter(degrees);
            RefreshClassTuningAndStatus();
            return true;
        }

        /// <summary>
        /// Converts the one-based slider value to an index clamped by GetPileEditorLimit and
        /// reloads only the per-pile sliders. Nothing is written, so this also works without a
        /// target.
        /// </summary>
        private bool OnPileIndexChanged(int value)
        {
            selectedPileIndex = GameMath.Clamp(value - 1, 0, GetPileEditorLimit() - 1);
            SyncPileControls();
            UpdateClutterStatus();
            return true;
        }

        /// <summary>
        /// Stores the item's extra scale multiplier from percent, so 80 becomes 0.8. Nothing is
        /// written without a target.
        /// </summary>
        private bool OnScaleChanged(int value)
        {
            if (!HasClutterTarget())
            {
                return true;
            }

            ClutterDebugState.SetExtraScaleMultiplier(CurrentClutterProfile, targetCode, value / 100f);
            RefreshClutterAndStatus();
            return true;
        }

        private bool OnSeparationChanged(int value)
        {
            if (!HasClutterTarget())
            {
                return true;
            }

            ClutterDebugState.SetExtraSeparationMultiplier(CurrentClutterProfile, targetCode, value / 100f);
            RefreshClutterAndStatus();
            return true;
        }

        private bool OnSurfacePitchChanged(int value)
        {
            if (!HasClutterTarget())
            {
                return true;
            }

            ClutterDebugState.SetSurfacePitchDeg(CurrentClutterProfile, targetCode, value);
            RefreshClutterAndStatus();
            return true;
        }

        private bool OnWholeXChanged(int value)
        {
            return SetWholeOffset(offset => ClutterDebugState.SetWholePileXOffset(CurrentClutterProfile, targetCode, offset), value);
        }

        private bool OnWholeYChanged(int value)
        {
            return SetWholeOffset(offset => ClutterDebugState.SetWholePileYOffset(CurrentClutterProfile, targetCode, offset), value);
        }

        private bool OnWholeZChanged(int value)
        {
            return SetWholeOffset(offset => ClutterDebugState.SetWholePileZOffset(CurrentClutterProfile, targetCode, offset), value);
        }

        private bool OnWholeRotXChanged(int value)
        {
            return SetWholeRotation(rotation => ClutterDebugState.SetWholePileRotationX(CurrentClutterProfile, targetCode, rotation), value);
        }

        private bool OnWholeRotYChanged(int value)
        {
            return SetWholeRotation(rotation => ClutterDebugState.SetWholePileRotationY(CurrentClutterProfile, targetCode, rotation), value);
        }

        private bool OnWholeRotZChanged(int value)
        {
            return SetWholeRotation(rotation => ClutterDebugState.SetWholePileRotationZ(CurrentClutterProfile, targetCode, rotation), value);
        }

        /// <summary>
        /// Same conversion as SetClassWholeOffset, but first checks that there is an item target,
        /// since these values are stored per item code.
        /// </summary>
        private bool SetWholeOffset(Action<float> setter, int milli)
        {
            if (!HasClutterTarget())
            {
                return true;
            }

            setter(milli / 1000f);
            RefreshClutterAndStatus();
            return true;
        }

        private bool SetWholeRotation(Action<float> setter, int degrees)
        {
            if (!HasClutterTarget())
            {
                return true;
            }

            setter(degrees);
            RefreshClutterAndStatus();
            return true;
        }

        private bool OnIncreaseVisiblePiles()
        {
            if (!HasClutterTarget())
            {
                return true;
            }

            int current = ClutterDebugState.GetVisiblePileCountOverride(CurrentClutterProfile, targetCode);
            current = Math.Max(current, 0) + 1;
            ClutterDebugState.SetVisiblePileCountOverride(CurrentClutterProfile, targetCode, current);
            visiblePileCountText = GetVisiblePileCountText();
            RefreshClutterAndStatus();
            return true;
        }

        private bool OnDecreaseVisiblePiles()
        {
            if (!HasClutterTarget())
            {
                return true;
            }

            int current = ClutterDebugState.GetVisiblePileCountOverride(CurrentClutterProfile, targetCode);
            current = Math.Max(current - 1, 1);
            ClutterDebugState.SetVisiblePileCountOverride(CurrentClutterProfile, targetCode, current);
            visiblePileCountText = GetVisiblePileCountText();
            RefreshClutterAndStatus();
            return true;
        }

        /// <summary>
        /// Parses the Visible text. Blank or auto, in any case, stores 0, which means automatic. A
        /// non-negative whole number is stored as is, so 0 is also shown as auto afterwards.
        /// Negative numbers and other text are rejected with a chat message, and nothing is
        /// written.
        /// </summary>
        private bool OnApplyVisiblePileCount()
        {
            if (!HasClutterTarget())
            {
                return true;
            }

            string text = visiblePileCountText.Trim();
            if (string.IsNullOrWhiteSpace(text) || text.Equals("auto", StringComparison.OrdinalIgnoreCase))
            {
                ClutterDebugState.SetVisiblePileCountOverride(CurrentClutterProfile, targetCode, 0);
                visiblePileCountText = "auto";
                RefreshClutterAndStatus();
                SyncClutterControls();
                return true;
            }

            int value;
            if (!int.TryParse(text, out value) || value < 0)
            {
                capi.ShowChatMessage("Visible count must be 0, auto, or a positive whole number.");
                return true;
            }

            ClutterDebugState.SetVisiblePileCountOverride(CurrentClutterProfile, targetCode, value);
            // The new count can shrink the editor limit, so the selected pile is pulled back into
            // range. With a new limit of 4, index 7 becomes 3.
            selectedPileIndex = GameMath.Clamp(selectedPileIndex, 0, GetPileEditorLimit() - 1);
            visiblePileCountText = GetVisiblePileCountText();
            RefreshClutterAndStatus();
            SyncClutterControls();
            return true;
        }

        /// <summary>
        /// Stores 0, the automatic count, re-clamps the selected pile to the resulting limit and
        /// shows auto in the input.
        /// </summary>
        private bool OnAutoVisiblePiles()
        {
            if (!HasClutterTarget())
            {
                return true;
            }

            ClutterDebugState.SetVisiblePileCountOverride(CurrentClutterProfile, targetCode, 0);
            selectedPileIndex = GameMath.Clamp(selectedPileIndex, 0, GetPileEditorLimit() - 1);
            visiblePileCountText = "auto";
            RefreshClutterAndStatus();
            SyncClutterControls();
            return true;
        }

        /// <summary>
        /// Stores the selected pile's own scale from percent, within the 10..600 slider range, that
        /// is 0.10x to 6.00x.
        /// </summary>
        private bool OnPileScaleChanged(int value)
        {
            if (!HasClutterTarget())
            {
                return true;
            }

            ClutterDebugState.SetPileScale(CurrentClutterProfile, targetCode, selectedPileIndex, value / 100f);
            RefreshClutterAndStatus();
            return true;
        }

        /// <summary>
        /// A pile's offset is a Vec4f: X, Y and Z are block offsets, and W holds the rotation about
        /// Y in degrees. The X and Z rotations are stored separately through their own setters.
        /// </summary>
        private bool OnXChanged(int value)
        {
            return UpdateSelectedPileOffset(offset => offset.X = (float)value / 1000f);
        }

        private bool OnYChanged(int value)
        {
            return UpdateSelectedPileOffset(offset => offset.Y = (float)value / 1000f);
        }

        private bool OnZChanged(int value)
        {
            return UpdateSelectedPileOffset(offset => offset.Z = (float)value / 1000f);
        }

        /// <summary>
        /// Rotation about Y goes into the W component of the pile offset, not into a separate
        /// rotation setter.
        /// </summary>
        private bool OnRotYChanged(int value)
        {
            return UpdateSelectedPileOffset(offset => offset.W = value);
        }

        /// <summary>
        /// Rotation about X is stored per pile through its own setter and is not part of the offset
        /// vector.
        /// </summary>
        private bool OnRotXChanged(int value)
        {
            if (!HasClutterTarget())
            {
                return true;
            }

            ClutterDebugState.SetPileRotationX(CurrentClutterProfile, targetCode, selectedPileIndex, value);
            RefreshClutterAndStatus();
            return true;
        }

        private bool OnRotZChanged(int value)
        {
            if (!HasClutterTarget())
            {
                return true;
            }

            ClutterDebugState.SetPileRotationZ(CurrentClutterProfile, targetCode, selectedPileIndex, value);
            RefreshClutterAndStatus();
            return true;
        }

        /// <summary>
        /// Clears every debug value for this item in the current profile and returns to pile 1. The
        /// controls are then reloaded from what remains stored.
        /// </summary>
        private bool OnResetClutterItem()
        {
            if (!HasClutterTarget())
            {
                return true;
            }

            ClutterDebugState.Reset(CurrentClutterProfile, targetCode);
            selectedPileIndex = 0;
            SyncClutterControls();
            RefreshClutter();
            return true;
        }

        /// <summary>
        /// Copies the export for the current item and profile to the clipboard, followed by a chat
        /// confirmation.
        /// </summary>
        private bool OnCopyClutter()
        {
            capi.Input.ClipboardText = ClutterDebugState.Export(CurrentClutterProfile, targetCode);
            capi.ShowChatMessage("Debug values copied to clipboard.");
            return true;
        }

        /// <summary>
        /// A blank name is saved as Preset. After saving, the list opens on its first page, and the
        /// dialog is rebuilt so the new button appears.
        /// </summary>
        private bool OnSavePreset()
        {
            if (!HasClutterTarget())
            {
                return true;
            }

            string name = string.IsNullOrWhiteSpace(presetName) ? "Preset" : presetName.Trim();
            ClutterDebugPreset preset = ClutterDebugState.CreatePreset(name, CurrentClutterProfile, targetCode);
            presetStore.SavePreset(preset);
            showPresetList = true;
            presetListStartIndex = 0;
            capi.ShowChatMessage("Saved debug preset \"" + name + "\".");
            ComposeDialog();
            return true;
        }

        /// <summary>
        /// Opening the list always starts at the first page. The dialog is rebuilt in both
        /// directions, because the list changes the panel height.
        /// </summary>
        private bool OnTogglePresetList()
        {
            showPresetList = !showPresetList;
            if (showPresetList)
            {
                presetListStartIndex = 0;
            }

            ComposeDialog();
            return true;
        }

        /// <summary>
        /// Slider value v shows presets from index v - 1. The page is redrawn by rebuilding the
        /// whole dialog.
        /// </summary>
        private bool OnPresetScrollChanged(int value)
        {
            presetListStartIndex = Math.Max(value - 1, 0);
            ComposeDialog();
            return true;
        }

        /// <summary>
        /// Does nothing when the store reports that nothing was deleted. Otherwise the start index
        /// is clamped against the new count: with 9 presets and start 1, deleting one leaves 8 and
        /// the start becomes 0.
        /// </summary>
        private bool OnDeletePreset(string name)
        {
            if (!presetStore.DeletePreset(CurrentClutterProfile.Key, name))
            {
                return true;
            }

            IReadOnlyList<ClutterDebugPreset> presets = presetStore.GetPresets(CurrentClutterProfile.Key);
            presetListStartIndex = GameMath.Clamp(presetListStartIndex, 0, Math.Max(0, presets.Count - 8));
            capi.ShowChatMessage("Deleted debug preset \"" + name + "\".");
            ComposeDialog();
            return true;
        }

        /// <summary>
        /// Needs both a target and a preset stored under this profile key and name. The preset's
        /// values are applied to the current item, the view returns to pile 1 and the list closes.
        /// </summary>
        private bool OnLoadPreset(string name)
        {
            if (!HasClutterTarget())
            {
                return true;
            }

            ClutterDebugPreset preset;
            if (!presetStore.TryGetPreset(CurrentClutterProfile.Key, name, out preset))
            {
                return true;
            }

            ClutterDebugState.ApplyPreset(CurrentClutterProfile, targetCode, preset);
            selectedPileIndex = 0;
            showPresetList = false;
            RefreshClutter();
            ComposeDialog();
            return true;
        }

        /// <summary>
        /// Reads the selected pile's current Vec4f, lets the caller change one component, and
        /// writes the whole vector back. The other three components therefore keep their stored
        /// values.
        /// </summary>
        private bool UpdateSelectedPileOffset(Action<Vec4f> update)
        {
            if (!HasClutterTarget())
            {
                return true;
            }

            Vec4f offset = ClutterDebugState.GetPileOffset(CurrentClutterProfile, targetCode, selectedPileIndex);
            update(offset);
            ClutterDebugState.SetPileOffset(CurrentClutterProfile, targetCode, selectedPileIndex, offset);
            RefreshClutterAndStatus();
            return true;
        }

        /// <summary>
        /// Pushes the stored values for the current item and profile into every clutter control.
        /// Without a target, the sliders show neutral values: 1x scale, zero offsets and zero
        /// angles. The pile index is clamped before the Pile slider is configured, because the
        /// limit can change with the target or with the visible count.
        /// </summary>
        private void SyncClutterControls()
        {
            SingleComposer.GetDynamicText(TargetKey).SetNewText(
                HasClutterTarget()
                    ? "Target: " + targetCode + " | class: " + GetClassLabelForItemTarget(CurrentClutterProfile, targetCode)
                    : "Target: hold an item, then click Use Held Item");

            visiblePileCountText = GetVisiblePileCountText();
            SingleComposer.GetTextInput(VisibleCountInputKey).SetValue(visiblePileCountText, true);

            selectedPileIndex = GameMath.Clamp(selectedPileIndex, 0, GetPileEditorLimit() - 1);
            ConfigureSlider(PileSliderKey, selectedPileIndex + 1, 1, GetPileEditorLimit(), value => $"Pile {value}");
            // ToPercent rounds, so a stored 1.234 shows as 123, that is 1.23x. A multiplier above
            // 12 is shown at the 1200 end of the slider.
            ConfigureSlider(ScaleSliderKey, ToPercent(HasClutterTarget() ? ClutterDebugState.GetExtraScaleMultiplier(CurrentClutterProfile, targetCode) : 1f), ExtraScaleSliderMin, ExtraScaleSliderMax, value => $"{value / 100f:0.00}x");
            ConfigureSlider(SeparationSliderKey, ToPercent(HasClutterTarget() ? ClutterDebugState.GetExtraSeparationMultiplier(CurrentClutterProfile, targetCode) : 1f), ExtraSeparationSliderMin, ExtraSeparationSliderMax, value => $"{value / 100f:0.00}x");
            ConfigureSlider(SurfacePitchSliderKey, (int)Math.Round(HasClutterTarget() ? ClutterDebugState.GetSurfacePitchDeg(CurrentClutterProfile, targetCode) : 0f), -45, 45, value => $"{value} deg");
            // Offsets are shown in thousandths of a block between -1000 and 1000. A stored 1.5 is
            // shown at 1000, and moving that slider afterwards writes a value inside the range.
            ConfigureSlider(WholeXSliderKey, ToMilli(HasClutterTarget() ? ClutterDebugState.GetWholePileXOffset(CurrentClutterProfile, targetCode) : 0f), -1000, 1000, FormatMilli);
            ConfigureSlider(WholeYSliderKey, ToMilli(HasClutterTarget() ? ClutterDebugState.GetWholePileYOffset(CurrentClutterProfile, targetCode) : 0f), -1000, 1000, FormatMilli);
            ConfigureSlider(WholeZSliderKey, ToMilli(HasClutterTarget() ? ClutterDebugState.GetWholePileZOffset(CurrentClutterProfile, targetCode) : 0f), -1000, 1000, FormatMilli);
            ConfigureSlider(WholeRotXSliderKey, (int)Math.Round(HasClutterTarget() ? ClutterDebugState.GetWholePileRotationX(CurrentClutterProfile, targetCode) : 0f), -180, 180, value => $"{value} deg");
            ConfigureSlider(WholeRotYSliderKey, (int)Math.Round(HasClutterTarget() ? ClutterDebugState.GetWholePileRotationY(CurrentClutterProfile, targetCode) : 0f), -180, 180, value => $"{value} deg");
            ConfigureSlider(WholeRotZSliderKey, (int)Math.Round(HasClutterTarget() ? ClutterDebugState.GetWholePileRotationZ(CurrentClutterProfile, targetCode) : 0f), -180, 180, value => $"{value} deg");

            SyncPileControls();
            UpdateClutterStatus();
            SyncPresetListControls();
        }

        /// <summary>
        /// Runs only while the list is open with more than eight presets, the same condition under
        /// which ComposeClutterTab adds the scroll slider. Its range is 1..maxStartIndex + 1, so
        /// with 11 presets it is 1..4. TriggerOnlyOnMouseUp makes the handler, which rebuilds the
        /// dialog, run once on release rather than on every drag step.
        /// </summary>
        private void SyncPresetListControls()
        {
            if (!showPresetList)
            {
                return;
            }

            IReadOnlyList<ClutterDebugPreset> presets = presetStore.GetPresets(CurrentClutterProfile.Key);
            const int pageSize = 8;
            int maxStartIndex = Math.Max(0, presets.Count - pageSize);
            presetListStartIndex = GameMath.Clamp(presetListStartIndex, 0, maxStartIndex);
            if (presets.Count > pageSize)
            {
                ConfigureSlider(PresetScrollSliderKey, presetListStartIndex + 1, 1, maxStartIndex + 1, value => $"Start {value}");
                SingleComposer.GetSlider(PresetScrollSliderKey).TriggerOnlyOnMouseUp();
            }
        }

        /// <summary>
        /// Normally this is the profile's MaxDebugPiles, with a minimum of 1. A profile that allows
        /// uncapped counts lets a larger visible-count override raise it: with MaxDebugPiles 12 and
        /// an override of 20, the Pile slider runs from 1 to 20.
        /// </summary>
        private int GetPileEditorLimit()
        {
            if (HasClutterTarget() && CurrentClutterProfile.AllowUncappedVisiblePileCount)
            {
                int visibleCount = ClutterDebugState.GetVisiblePileCountOverride(CurrentClutterProfile, targetCode);
                if (visibleCount > CurrentClutterProfile.MaxDebugPiles)
                {
                    return visibleCount;
                }
            }

            return Math.Max(CurrentClutterProfile.MaxDebugPiles, 1);
        }

        /// <summary>
        /// Returns an empty string without a target, auto for an override of 0 or less, and the
        /// number itself for a positive override.
        /// </summary>
        private string GetVisiblePileCountText()
        {
            if (!HasClutterTarget())
            {
                return string.Empty;
            }

            int visibleCount = ClutterDebugState.GetVisiblePileCountOverride(CurrentClutterProfile, targetCode);
            return visibleCount > 0 ? visibleCount.ToString() : "auto";
        }

        /// <summary>
        /// Loads the selected pile's scale, offset and X/Z rotations. Without a target, the offset
        /// shown is the profile's default offset for that index rather than zero.
        /// </summary>
        private void SyncPileControls()
        {
            float scale = HasClutterTarget() ? ClutterDebugState.GetPileScale(CurrentClutterProfile, targetCode, selectedPileIndex) : 1f;
            Vec4f offset = HasClutterTarget()
                ? ClutterDebugState.GetPileOffset(CurrentClutterProfile, targetCode, selectedPileIndex)
                : CurrentClutterProfile.GetDefaultOffsetForIndex(selectedPileIndex);
            float rotX = HasClutterTarget() ? ClutterDebugState.GetPileRotationX(CurrentClutterProfile, targetCode, selectedPileIndex) : 0f;
            float rotZ = HasClutterTarget() ? ClutterDebugState.GetPileRotationZ(CurrentClutterProfile, targetCode, selectedPileIndex) : 0f;

            ConfigureSlider(PileScaleSliderKey, ToPercent(scale), PileScaleSliderMin, PileScaleSliderMax, value => $"{value / 100f:0.00}x");
            ConfigureSlider(XSliderKey, ToMilli(offset.X), -1000, 1000, FormatMilli);
            ConfigureSlider(YSliderKey, ToMilli(offset.Y), -1000, 1000, FormatMilli);
            ConfigureSlider(ZSliderKey, ToMilli(offset.Z), -1000, 1000, FormatMilli);
            ConfigureSlider(RotXSliderKey, (int)Math.Round(rotX), -180, 180, value => $"{value} deg");
            ConfigureSlider(RotYSliderKey, (int)Math.Round(offset.W), -180, 180, value => $"{value} deg");
            ConfigureSlider(RotZSliderKey, (int)Math.Round(rotZ), -180, 180, value => $"{value} deg");
        }

        /// <summary>
        /// Builds the one-line clutter status from the stored values. The pile number is one-based
        /// and the offsets use three decimals.
        /// </summary>
        private void UpdateClutterStatus()
        {
            if (!HasClutterTarget())
            {
                SingleComposer.GetDynamicText(StatusKey).SetNewText(CurrentClutterProfile.Title + ": no item target selected.");
                return;
            }

            int visibleCount = ClutterDebugState.GetVisiblePileCountOverride(CurrentClutterProfile, targetCode);
            string visibleText = visibleCount <= 0 ? "auto" : visibleCount.ToString();
            Vec4f offset = ClutterDebugState.GetPileOffset(CurrentClutterProfile, targetCode, selectedPileIndex);
            SingleComposer.GetDynamicText(StatusKey).SetNewText(
                $"{CurrentClutterProfile.Title} target {targetCode}. class {GetClassLabelForItemTarget(CurrentClutterProfile, targetCode)}, visible {visibleText}, whole x/y/z {ClutterDebugState.GetWholePileXOffset(CurrentClutterProfile, targetCode):0.000}/{ClutterDebugState.GetWholePileYOffset(CurrentClutterProfile, targetCode):0.000}/{ClutterDebugState.GetWholePileZOffset(CurrentClutterProfile, targetCode):0.000}, pile {selectedPileIndex + 1} x/y/z {offset.X:0.000}/{offset.Y:0.000}/{offset.Z:0.000}.");
        }

        /// <summary>
        /// Resolves the class first, because every slider value below is read for that class and
        /// profile. Without a held item, the label still names the class resolved for an empty
        /// code, and its values stay editable.
        /// </summary>
        private void SyncClassControls()
        {
            selectedClass = ResolveClassForCurrentTarget();
            string targetLabel = ClutterDebugState.HasTarget(classTargetCode)
                ? $"Target: {classTargetCode} | class: {selectedClass} | profile: {CurrentClassProfile.Title}"
                : $"Target: hold an item, then click Use Held Item | class: {selectedClass} | profile: {CurrentClassProfile.Title}";
            SingleComposer.GetDynamicText(TargetKey).SetNewText(targetLabel);

            ConfigureSlider(ClassScaleSliderKey, ToPercent(ClutterDebugState.GetClassExtraScaleMultiplier(CurrentClassProfile, selectedClass)), ExtraScaleSliderMin, ExtraScaleSliderMax, value => $"{value / 100f:0.00}x");
            ConfigureSlider(ClassSeparationSliderKey, ToPercent(ClutterDebugState.GetClassExtraSeparationMultiplier(CurrentClassProfile, selectedClass)), ExtraSeparationSliderMin, ExtraSeparationSliderMax, value => $"{value / 100f:0.00}x");
            ConfigureSlider(ClassSurfacePitchSliderKey, (int)Math.Round(ClutterDebugState.GetClassSurfacePitchDeg(CurrentClassProfile, selectedClass)), -45, 45, value => $"{value} deg");
            ConfigureSlider(ClassWholeXSliderKey, ToMilli(ClutterDebugState.GetClassWholePileXOffset(CurrentClassProfile, selectedClass)), -1000, 1000, FormatMilli);
            ConfigureSlider(ClassWholeYSliderKey, ToMilli(ClutterDebugState.GetClassWholePileYOffset(CurrentClassProfile, selectedClass)), -1000, 1000, FormatMilli);
            ConfigureSlider(ClassWholeZSliderKey, ToMilli(ClutterDebugState.GetClassWholePileZOffset(CurrentClassProfile, selectedClass)), -1000, 1000, FormatMilli);
            ConfigureSlider(ClassWholeRotXSliderKey, (int)Math.Round(ClutterDebugState.GetClassWholePileRotationX(CurrentClassProfile, selectedClass)), -180, 180, value => $"{value} deg");
            ConfigureSlider(ClassWholeRotYSliderKey, (int)Math.Round(ClutterDebugState.GetClassWholePileRotationY(CurrentClassProfile, selectedClass)), -180, 180, value => $"{value} deg");
            ConfigureSlider(ClassWholeRotZSliderKey, (int)Math.Round(ClutterDebugState.GetClassWholePileRotationZ(CurrentClassProfile, selectedClass)), -180, 180, value => $"{value} deg");

            UpdateClassStatus();
        }

        /// <summary>
        /// Writes the class status line: scale and separation to two decimals, and whole-pile
        /// offsets to three.
        /// </summary>
        private void UpdateClassStatus()
        {
            SingleComposer.GetDynamicText(StatusKey).SetNewText(
                $"{CurrentClassProfile.Title} class {selectedClass}. scale {ClutterDebugState.GetClassExtraScaleMultiplier(CurrentClassProfile, selectedClass):0.00}x, separation {ClutterDebugState.GetClassExtraSeparationMultiplier(CurrentClassProfile, selectedClass):0.00}x, whole x/y/z {ClutterDebugState.GetClassWholePileXOffset(CurrentClassProfile, selectedClass):0.000}/{ClutterDebugState.GetClassWholePileYOffset(CurrentClassProfile, selectedClass):0.000}/{ClutterDebugState.GetClassWholePileZOffset(CurrentClassProfile, selectedClass):0.000}.");
        }

        /// <summary>
        /// Syncs even when the lookup fails, so the controls keep showing the previous target.
        /// </summary>
        private bool OnUseLookedSelectionBox()
        {
            LoadLookedSelectionBox(true);
            SyncSelectionBoxControls();
            return true;
        }

        /// <summary>
        /// Takes the target from the held block item and loads its boxes. The overlay is drawn only
        /// for a target with a world position, as decided in SyncSelectionPreview.
        /// </summary>
        private bool OnUseHeldSelectionBox()
        {
            if (!SelectionBoxDebugState.TryCreateHeldBlockTarget(capi, out SelectionBoxDebugTarget heldTarget))
            {
                capi.ShowChatMessage("Hold a block item first.");
                return true;
            }

            selectionTarget = heldTarget;
            LoadSelectionBoxesFromTarget();
            SyncSelectionBoxControls();
            return true;
        }

        /// <summary>
        /// Besides the target, the lookup reports which of the block's boxes is under the cursor,
        /// and that box becomes the selected one.
        /// </summary>
        private void LoadLookedSelectionBox(bool showMessages)
        {
            if (!SelectionBoxDebugState.TryCreateLookedTarget(capi, out SelectionBoxDebugTarget lookedTarget, out int lookedBoxIndex))
            {
                if (showMessages)
                {
                    capi.ShowChatMessage("Look at a block first.");
                }

                return;
            }

            selectionTarget = lookedTarget;
            selectedSelectionBoxIndex = lookedBoxIndex;
            LoadSelectionBoxesFromTarget();
        }

        /// <summary>
        /// Replaces the working list with clones of the target's current boxes and clamps the
        /// selection. With no target, the list ends up empty and the index 0. Every reader of the
        /// list checks its count before indexing into it.
        /// </summary>
        private void LoadSelectionBoxesFromTarget()
        {
            selectionBoxes.Clear();
            if (selectionTarget == null)
            {
                return;
            }

            Cuboidf[] boxes = SelectionBoxDebugState.GetBoxes(capi, selectionTarget);
            for (int i = 0; i < boxes.Length; i++)
            {
                selectionBoxes.Add(boxes[i].Clone());
            }

            selectedSelectionBoxIndex = GameMath.Clamp(selectedSelectionBoxIndex, 0, Math.Max(selectionBoxes.Count - 1, 0));
        }

        /// <summary>
        /// Converts the one-based slider value to an index clamped to the list, then shows that
        /// box's corners without writing anything.
        /// </summary>
        private bool OnSelectionBoxIndexChanged(int value)
        {
            selectedSelectionBoxIndex = GameMath.Clamp(value - 1, 0, Math.Max(selectionBoxes.Count - 1, 0));
            SyncSelectionBoxSliders();
            UpdateSelectionBoxStatus();
            return true;
        }

        /// <summary>
        /// Workbench tool slots keep a fixed four-box layout, so adding is refused for them.
        /// Otherwise the selected box is cloned, or a unit cube when the list is empty. The clone
        /// is moved 0.05 along X, normalized and inserted right after the selection, and the
        /// selection moves to it. With 3 boxes and index 1 selected, the copy goes in at index 2
        /// and index 2 is selected.
        /// </summary>
        private bool OnAddSelectionBox()
        {
            if (selectionTarget?.Kind == SelectionBoxDebugTargetKind.WorkbenchToolSlots)
            {
                capi.ShowChatMessage("Workbench tool selection rows use a fixed 4-box layout (wbtoolrow0..wbtoolrow3).");
                return true;
            }

            Cuboidf source = selectionBoxes.Count > 0 ? selectionBoxes[selectedSelectionBoxIndex] : new Cuboidf(0, 0, 0, 1, 1, 1);
            Cuboidf next = source.Clone();
            next.Offset(0.05f, 0, 0);
            selectionBoxes.Insert(Math.Min(selectedSelectionBoxIndex + 1, selectionBoxes.Count), SelectionBoxDebugState.Normalize(next));
            selectedSelectionBoxIndex = Math.Min(selectedSelectionBoxIndex + 1, selectionBoxes.Count - 1);
            ApplySelectionBoxes();
            SyncSelectionBoxControls();
            return true;
        }

        /// <summary>
        /// Refused for workbench tool slots and when only one box is left. After the removal, the
        /// selection stays at the same index, or moves to the new last box when the removed one was
        /// last.
        /// </summary>
        private bool OnRemoveSelectionBox()
        {
            if (selectionTarget?.Kind == SelectionBoxDebugTargetKind.WorkbenchToolSlots)
            {
                capi.ShowChatMessage("Workbench tool selection rows use a fixed 4-box layout (wbtoolrow0..wbtoolrow3).");
                return true;
            }

            if (selectionBoxes.Count <= 1)
            {
                capi.ShowChatMessage("At least one selection box is required.");
                return true;
            }

            selectionBoxes.RemoveAt(selectedSelectionBoxIndex);
            selectedSelectionBoxIndex = GameMath.Clamp(selectedSelectionBoxIndex, 0, selectionBoxes.Count - 1);
            ApplySelectionBoxes();
            SyncSelectionBoxControls();
            return true;
        }

        /// <summary>
        /// Resets the target's boxes through the state holder, then reloads the working list from
        /// the result.
        /// </summary>
        private bool OnResetSelectionBoxes()
        {
            if (selectionTarget == null)
            {
                return true;
            }

            SelectionBoxDebugState.Reset(capi, selectionTarget);
            LoadSelectionBoxesFromTarget();
            SyncSelectionBoxControls();
            return true;
        }

        private bool OnCopySelectionBoxes()
        {
            capi.Input.ClipboardText = ExportSelectionBoxes();
            capi.ShowChatMessage("Selection boxes copied to clipboard.");
            return true;
        }

        private bool OnSelectionX1Changed(int value)
        {
            return UpdateSelectedSelectionBox(box => box.X1 = value / 1000f);
        }

        private bool OnSelectionY1Changed(int value)
        {
            return UpdateSelectedSelectionBox(box => box.Y1 = value / 1000f);
        }

        private bool OnSelectionZ1Changed(int value)
        {
            return UpdateSelectedSelectionBox(box => box.Z1 = value / 1000f);
        }

        private bool OnSelectionX2Changed(int value)
        {
            return UpdateSelectedSelectionBox(box => box.X2 = value / 1000f);
        }

        private bool OnSelectionY2Changed(int value)
        {
            return UpdateSelectedSelectionBox(box => box.Y2 = value / 1000f);
        }

        private bool OnSelectionZ2Changed(int value)
        {
            return UpdateSelectedSelectionBox(box => box.Z2 = value / 1000f);
        }

        /// <summary>
        /// Edits a clone of the selected box and passes it through Normalize before storing it. The
        /// whole list is then applied to the target. Only the corner sliders and the status are
        /// refreshed; the Box slider is left as it is, since the count did not change.
        /// </summary>
        private bool UpdateSelectedSelectionBox(Action<Cuboidf> update)
        {
            if (selectionTarget == null || selectionBoxes.Count == 0)
            {
                return true;
            }

            Cuboidf box = selectionBoxes[selectedSelectionBoxIndex].Clone();
            update(box);
            selectionBoxes[selectedSelectionBoxIndex] = SelectionBoxDebugState.Normalize(box);
            ApplySelectionBoxes();
            SyncSelectionBoxSliders();
            UpdateSelectionBoxStatus();
            return true;
        }

        /// <summary>
        /// Sends an array built from the working list to the target and updates the overlay.
        /// Without a target, nothing is applied.
        /// </summary>
        private void ApplySelectionBoxes()
        {
            if (selectionTarget == null)
            {
                return;
            }

            SelectionBoxDebugState.ApplyBoxes(capi, selectionTarget, selectionBoxes.ToArray());
            SyncSelectionPreview();
        }

        /// <summary>
        /// Shows the target label, sets the Box slider to 1..count (at least 1), and refreshes the
        /// corners, the status and the overlay.
        /// </summary>
        private void SyncSelectionBoxControls()
        {
            SingleComposer.GetDynamicText(TargetKey).SetNewText(selectionTarget == null ? "Target: look at a block, then click Use Looked" : "Target: " + selectionTarget.Label);
            ConfigureSlider(BoxSliderKey, selectedSelectionBoxIndex + 1, 1, Math.Max(selectionBoxes.Count, 1), value => $"Box {value}");
            SyncSelectionBoxSliders();
            UpdateSelectionBoxStatus();
            SyncSelectionPreview();
        }

        /// <summary>
        /// Draws the working boxes, with the selected index marked, only on the SelectionBox tab,
        /// for a target with a world position and at least one box. Every other case clears the
        /// overlay.
        /// </summary>
        private void SyncSelectionPreview()
        {
            if (activeTab == DebugTab.SelectionBox && selectionTarget?.Position != null && selectionBoxes.Count > 0)
            {
                selectionPreviewRenderer.Set(selectionTarget, selectionBoxes.ToArray(), selectedSelectionBoxIndex);
                return;
            }

            selectionPreviewRenderer.Clear();
        }

        /// <summary>
        /// The corner ranges are -2..3 blocks for X and Z and -1..3 for Y, in thousandths. An empty
        /// list shows a default Cuboidf.
        /// </summary>
        private void SyncSelectionBoxSliders()
        {
            Cuboidf box = selectionBoxes.Count == 0 ? new Cuboidf() : selectionBoxes[selectedSelectionBoxIndex];
            ConfigureSlider(X1SliderKey, ToMilli(box.X1), -2000, 3000, FormatMilli);
            ConfigureSlider(Y1SliderKey, ToMilli(box.Y1), -1000, 3000, FormatMilli);
            ConfigureSlider(Z1SliderKey, ToMilli(box.Z1), -2000, 3000, FormatMilli);
            ConfigureSlider(X2SliderKey, ToMilli(box.X2), -2000, 3000, FormatMilli);
            ConfigureSlider(Y2SliderKey, ToMilli(box.Y2), -1000, 3000, FormatMilli);
            ConfigureSlider(Z2SliderKey, ToMilli(box.Z2), -2000, 3000, FormatMilli);
        }

        /// <summary>
        /// For workbench tool slots, the row id of the selected index is appended; index 2 shows
        /// (wbtoolrow2).
        /// </summary>
        private void UpdateSelectionBoxStatus()
        {
            if (selectionTarget == null || selectionBoxes.Count == 0)
            {
                SingleComposer.GetDynamicText(StatusKey).SetNewText("SelectionBox: no target.");
                return;
            }

            Cuboidf box = selectionBoxes[selectedSelectionBoxIndex];
            string rowSuffix = selectionTarget.Kind == SelectionBoxDebugTargetKind.WorkbenchToolSlots
                ? " (" + GetWorkbenchToolSelectionRowId(selectedSelectionBoxIndex) + ")"
                : string.Empty;
            SingleComposer.GetDynamicText(StatusKey).SetNewText($"{selectionTarget.Label}, box {selectedSelectionBoxIndex + 1}/{selectionBoxes.Count}{rowSuffix}. x1 {box.X1:0.000}, y1 {box.Y1:0.000}, z1 {box.Z1:0.000}, x2 {box.X2:0.000}, y2 {box.Y2:0.000}, z2 {box.Z2:0.000}.");
        }

        /// <summary>
        /// Re-syncs only when a ladder was found, so a miss leaves the previous values on screen
        /// next to the chat hint.
        /// </summary>
        private bool OnUseLookedBakeryLadder()
        {
            if (UseLookedBakeryLadder(true))
            {
                SyncBakeryLadderControls();
            }

            return true;
        }

        /// <summary>
        /// Accepts the looked target only when it is a bakery ladder. The reported shelf is clamped
        /// to the debug shelf count, and the kept piece index to that shelf's capacity, before the
        /// piece pose is loaded. If only 4 shelves exist, a reported 5 becomes index 3.
        /// </summary>
        private bool UseLookedBakeryLadder(bool showMessages)
        {
            RenderFillBoundsTarget target;
            int shelfIndex;
            if (!RenderFillBoundsDebugState.TryCreateLookedTarget(capi, out target, out shelfIndex) || target == null || target.Kind != RenderFillBoundsTargetKind.BakeryLadder)
            {
                if (showMessages)
                {
                    capi.ShowChatMessage("Look at a bakery display ladder first.");
                }

                return false;
            }

            bakeryTarget = target;
            bakeryShelfIndex = GameMath.Clamp(shelfIndex, 0, BlockEntityBakeryDisplayLadder.GetDebugShelfCount() - 1);
            bakeryPieceIndex = GameMath.Clamp(bakeryPieceIndex, 0, BlockEntityBakeryDisplayLadder.GetDebugPieceCapacity(bakeryShelfIndex) - 1);
            LoadBakeryPiecePose();
            return true;
        }

        /// <summary>
        /// Changing the shelf re-clamps the piece index to the new shelf's capacity and moves the
        /// overlay to that shelf's fill bounds.
        /// </summary>
        private bool OnBakeryShelfChanged(int value)
        {
            bakeryShelfIndex = GameMath.Clamp(value - 1, 0, BlockEntityBakeryDisplayLadder.GetDebugShelfCount() - 1);
            bakeryPieceIndex = GameMath.Clamp(bakeryPieceIndex, 0, BlockEntityBakeryDisplayLadder.GetDebugPieceCapacity(bakeryShelfIndex) - 1);
            LoadBakeryPiecePose();
            SyncBakeryPieceSliders();
            UpdateBakeryStatus();
            SyncBakeryPreview();
            return true;
        }

        /// <summary>
        /// Selects a piece on the current shelf and shows its stored pose; nothing is written.
        /// </summary>
        private bool OnBakeryPieceChanged(int value)
        {
            bakeryPieceIndex = GameMath.Clamp(value - 1, 0, BlockEntityBakeryDisplayLadder.GetDebugPieceCapacity(bakeryShelfIndex) - 1);
            LoadBakeryPiecePose();
            SyncBakeryPieceSliders();
            UpdateBakeryStatus();
            return true;
        }

        /// <summary>
        /// Resets the stored pose of one piece on the current shelf, then redraws nearby ladders
        /// and reloads every control.
        /// </summary>
        private bool OnResetBakeryPiece()
        {
            BlockEntityBakeryDisplayLadder.ResetPieceDebugPose(bakeryShelfIndex, bakeryPieceIndex);
            LoadBakeryPiecePose();
            RefreshBakeryLadder();
            SyncBakeryLadderControls();
            return true;
        }

        /// <summary>
        /// Resets every piece pose on the current shelf, then redraws nearby ladders and reloads
        /// every control.
        /// </summary>
        private bool OnResetBakeryShelf()
        {
            BlockEntityBakeryDisplayLadder.ResetShelfDebugPoses(bakeryShelfIndex);
            LoadBakeryPiecePose();
            RefreshBakeryLadder();
            SyncBakeryLadderControls();
            return true;
        }

        private bool OnCopyBakeryPiece()
        {
            capi.Input.ClipboardText = BlockEntityBakeryDisplayLadder.ExportPieceDebugPose(bakeryShelfIndex, bakeryPieceIndex);
            capi.ShowChatMessage("Bakery ladder piece values copied to clipboard.");
            return true;
        }

        private bool OnCopyBakeryShelf()
        {
            capi.Input.ClipboardText = BlockEntityBakeryDisplayLadder.ExportShelfDebugPoses(bakeryShelfIndex);
            capi.ShowChatMessage("Bakery ladder shelf values copied to clipboard.");
            return true;
        }

        /// <summary>
        /// Copies the stored poses of every shelf to the clipboard.
        /// </summary>
        private bool OnCopyAllBakeryPieces()
        {
            capi.Input.ClipboardText = BlockEntityBakeryDisplayLadder.ExportAllDebugPoses();
            capi.ShowChatMessage("Bakery ladder all shelf values copied to clipboard.");
            return true;
        }

        /// <summary>
        /// The scale is in percent, the offsets in thousandths of a block and the rotations in
        /// degrees, as on every other pose slider in this dialog.
        /// </summary>
        private bool OnBakeryScaleChanged(int value)
        {
            return UpdateBakeryPiecePose(pose => pose.Scale = value / 100f);
        }

        private bool OnBakeryXChanged(int value)
        {
            return UpdateBakeryPiecePose(pose => pose.OffsetX = value / 1000f);
        }

        private bool OnBakeryYChanged(int value)
        {
            return UpdateBakeryPiecePose(pose => pose.OffsetY = value / 1000f);
        }

        private bool OnBakeryZChanged(int value)
        {
            return UpdateBakeryPiecePose(pose => pose.OffsetZ = value / 1000f);
        }

        private bool OnBakeryRotXChanged(int value)
        {
            return UpdateBakeryPiecePose(pose => pose.RotX = value);
        }

        private bool OnBakeryRotYChanged(int value)
        {
            return UpdateBakeryPiecePose(pose => pose.RotY = value);
        }

        private bool OnBakeryRotZChanged(int value)
        {
            return UpdateBakeryPiecePose(pose => pose.RotZ = value);
        }

        /// <summary>
        /// Works on a clone of the loaded pose and writes it to the ladder's store for the current
        /// shelf and piece. It then reloads from that store, so the sliders show the stored pose
        /// rather than the local copy. Nearby ladders are refreshed to redraw the piece.
        /// </summary>
        private bool UpdateBakeryPiecePose(Action<BakeryPieceDebugPose> update)
        {
            BakeryPieceDebugPose pose = bakeryPiecePose.Clone();
            update(pose);
            BlockEntityBakeryDisplayLadder.SetPieceDebugPose(bakeryShelfIndex, bakeryPieceIndex, pose);
            LoadBakeryPiecePose();
            RefreshBakeryLadder();
            SyncBakeryPieceSliders();
            UpdateBakeryStatus();
            return true;
        }

        /// <summary>
        /// Clamps both indexes again before reading. The shelf count and the per-shelf capacity
        /// come from the ladder code, and the capacity depends on which shelf is selected.
        /// </summary>
        private void LoadBakeryPiecePose()
        {
            bakeryShelfIndex = GameMath.Clamp(bakeryShelfIndex, 0, BlockEntityBakeryDisplayLadder.GetDebugShelfCount() - 1);
            bakeryPieceIndex = GameMath.Clamp(bakeryPieceIndex, 0, BlockEntityBakeryDisplayLadder.GetDebugPieceCapacity(bakeryShelfIndex) - 1);
            bakeryPiecePose = BlockEntityBakeryDisplayLadder.GetPieceDebugPose(bakeryShelfIndex, bakeryPieceIndex);
        }

        /// <summary>
        /// Reloads the pose, sets the Shelf slider to 1..shelf count and the Piece slider to
        /// 1..capacity of the current shelf, then refreshes the pose sliders, the status and the
        /// overlay.
        /// </summary>
        private void SyncBakeryLadderControls()
        {
            LoadBakeryPiecePose();
            SingleComposer.GetDynamicText(TargetKey).SetNewText(bakeryTarget == null ? "Target: look at a bakery display ladder, then click Use Looked" : "Target: " + bakeryTarget.Label);
            ConfigureSlider(BoxSliderKey, bakeryShelfIndex + 1, 1, BlockEntityBakeryDisplayLadder.GetDebugShelfCount(), value => $"Shelf {value}");
            ConfigureSlider(PileSliderKey, bakeryPieceIndex + 1, 1, BlockEntityBakeryDisplayLadder.GetDebugPieceCapacity(bakeryShelfIndex), value => $"Piece {value}");
            SyncBakeryPieceSliders();
            UpdateBakeryStatus();
            SyncBakeryPreview();
        }

        private void SyncBakeryPieceSliders()
        {
            ConfigureSlider(PileScaleSliderKey, ToPercent(bakeryPiecePose.Scale), PileScaleSliderMin, PileScaleSliderMax, value => $"{value / 100f:0.00}x");
            ConfigureSlider(XSliderKey, ToMilli(bakeryPiecePose.OffsetX), -1000, 1000, FormatMilli);
            ConfigureSlider(YSliderKey, ToMilli(bakeryPiecePose.OffsetY), -1000, 1000, FormatMilli);
            ConfigureSlider(ZSliderKey, ToMilli(bakeryPiecePose.OffsetZ), -1000, 1000, FormatMilli);
            ConfigureSlider(RotXSliderKey, (int)Math.Round(bakeryPiecePose.RotX), -180, 180, value => $"{value} deg");
            ConfigureSlider(RotYSliderKey, (int)Math.Round(bakeryPiecePose.RotY), -180, 180, value => $"{value} deg");
            ConfigureSlider(RotZSliderKey, (int)Math.Round(bakeryPiecePose.RotZ), -180, 180, value => $"{value} deg");
        }

        private void UpdateBakeryStatus()
        {
            SingleComposer.GetDynamicText(StatusKey).SetNewText(
                $"Bakery ladder shelf {bakeryShelfIndex + 1}/{BlockEntityBakeryDisplayLadder.GetDebugShelfCount()}, piece {bakeryPieceIndex + 1}/{BlockEntityBakeryDisplayLadder.GetDebugPieceCapacity(bakeryShelfIndex)}. x/y/z {bakeryPiecePose.OffsetX:0.000}/{bakeryPiecePose.OffsetY:0.000}/{bakeryPiecePose.OffsetZ:0.000}, rot {bakeryPiecePose.RotX:0.#}/{bakeryPiecePose.RotY:0.#}/{bakeryPiecePose.RotZ:0.#}, scale {bakeryPiecePose.Scale:0.00}x.");
        }

        /// <summary>
        /// The overlay shows the fill bounds stored for the current shelf index, not the piece
        /// pose. It acts only on the BakeryLadder tab.
        /// </summary>
        private void SyncBakeryPreview()
        {
            if (activeTab == DebugTab.BakeryLadder && bakeryTarget?.Position != null)
            {
                fillPreviewRenderer.Set(bakeryTarget, RenderFillBoundsDebugState.GetPose(bakeryTarget, bakeryShelfIndex));
                return;
            }

            if (activeTab == DebugTab.BakeryLadder)
            {
                fillPreviewRenderer.Clear();
            }
        }

        /// <summary>
        /// Redraws blocks near the bakery target so that changed piece poses become visible.
        /// </summary>
        private void RefreshBakeryLadder()
        {
            RenderFillBoundsDebugState.RefreshNearby(capi, bakeryTarget);
        }

        private bool OnUseLookedMushroomBaskets()
        {
            if (UseLookedMushroomBaskets(true))
            {
                SyncMushroomBasketsControls();
            }

            return true;
        }

        private bool UseLookedMushroomBaskets(bool showMessages)
        {
            RenderFillBoundsTarget target;
            int basketIndex;
            if (!RenderFillBoundsDebugState.TryCreateLookedTarget(capi, out target, out basketIndex) || target == null || target.Kind != RenderFillBoundsTargetKind.MushroomBaskets)
            {
                if (showMessages)
                {
                    capi.ShowChatMessage("Look at mushroom baskets first.");
                }

                return false;
            }

            mushroomFillTarget = target;
            mushroomFillBasketIndex = GameMath.Clamp(basketIndex, 0, MushroomBasketCount - 1);
            LoadMushroomFillPose();
            return true;
        }

        private bool OnMushroomBasketChanged(int value)
        {
            mushroomFillBasketIndex = GameMath.Clamp(value - 1, 0, MushroomBasketCount - 1);
            LoadMushroomFillPose();
            SyncMushroomFillSliders();
            UpdateMushroomFillStatus();
            SyncMushroomFillPreview();
            return true;
        }

        private bool OnResetMushroomBasketFill()
        {
            BlockEntityMushroomBaskets.ResetFillDebugPose(mushroomFillBasketIndex);
            LoadMushroomFillPose();
            RefreshMushroomBaskets();
            SyncMushroomBasketsControls();
            return true;
        }

        private bool OnResetAllMushroomBasketFills()
        {
            BlockEntityMushroomBaskets.ResetAllFillDebugPoses();
            LoadMushroomFillPose();
            RefreshMushroomBaskets();
            SyncMushroomBasketsControls();
            return true;
        }

        private bool OnCopyMushroomBasketFill()
        {
            capi.Input.ClipboardText = BlockEntityMushroomBaskets.ExportFillDebugPose(mushroomFillBasketIndex);
            capi.ShowChatMessage("Mushroom basket fill values copied to clipboard.");
            return true;
        }

        private bool OnMushroomFillScaleChanged(int value)
        {
            return UpdateMushroomFillPose(pose => pose.Scale = value / 100f);
        }

        private bool OnMushroomFillXChanged(int value)
        {
            return UpdateMushroomFillPose(pose => pose.OffsetX = value / 1000f);
        }

        private bool OnMushroomFillYChanged(int value)
        {
            return UpdateMushroomFillPose(pose => pose.OffsetY = value / 1000f);
        }

        private bool OnMushroomFillZChanged(int value)
        {
            return UpdateMushroomFillPose(pose => pose.OffsetZ = value / 1000f);
        }

        private bool OnMushroomFillRotXChanged(int value)
        {
            return UpdateMushroomFillPose(pose => pose.RotX = value);
        }

        private bool OnMushroomFillRotYChanged(int value)
        {
            return UpdateMushroomFillPose(pose => pose.RotY = value);
        }

        private bool OnMushroomFillRotZChanged(int value)
        {
            return UpdateMushroomFillPose(pose => pose.RotZ = value);
        }

        private bool UpdateMushroomFillPose(Action<FillMeshDebugPose> update)
        {
            FillMeshDebugPose pose = mushroomFillPose.Clone();
            update(pose);
            BlockEntityMushroomBaskets.SetFillDebugPose(mushroomFillBasketIndex, pose);
            LoadMushroomFillPose();
            RefreshMushroomBaskets();
            SyncMushroomFillSliders();
            UpdateMushroomFillStatus();
            return true;
        }

        private void LoadMushroomFillPose()
        {
            mushroomFillBasketIndex = GameMath.Clamp(mushroomFillBasketIndex, 0, MushroomBasketCount - 1);
            mushroomFillPose = BlockEntityMushroomBaskets.GetFillDebugPose(mushroomFillBasketIndex);
        }

        private void SyncMushroomBasketsControls()
        {
            LoadMushroomFillPose();
            SingleComposer.GetDynamicText(TargetKey).SetNewText(mushroomFillTarget == null ? "Target: look at mushroom baskets, then click Use Looked" : "Target: " + mushroomFillTarget.Label);
            ConfigureSlider(BoxSliderKey, mushroomFillBasketIndex + 1, 1, MushroomBasketCount, value => $"Basket {value}");
            SyncMushroomFillSliders();
            UpdateMushroomFillStatus();
            SyncMushroomFillPreview();
        }

        private void SyncMushroomFillSliders()
        {
            ConfigureFillMeshPoseSliders(mushroomFillPose);
        }

        private void UpdateMushroomFillStatus()
        {
            SingleComposer.GetDynamicText(StatusKey).SetNewText(
                $"Mushroom basket {mushroomFillBasketIndex + 1}/{MushroomBasketCount}. x/y/z {mushroomFillPose.OffsetX:0.000}/{mushroomFillPose.OffsetY:0.000}/{mushroomFillPose.OffsetZ:0.000}, rot {mushroomFillPose.RotX:0.#}/{mushroomFillPose.RotY:0.#}/{mushroomFillPose.RotZ:0.#}, scale {mushroomFillPose.Scale:0.00}x.");
        }

        private void SyncMushroomFillPreview()
        {
            if (activeTab == DebugTab.MushroomBaskets && mushroomFillTarget?.Position != null)
            {
                fillPreviewRenderer.Set(mushroomFillTarget, RenderFillBoundsDebugState.GetPose(mushroomFillTarget, mushroomFillBasketIndex));
                return;
            }

            if (activeTab == DebugTab.MushroomBaskets)
            {
                fillPreviewRenderer.Clear();
            }
        }

        private void RefreshMushroomBaskets()
        {
            RenderFillBoundsDebugState.RefreshNearby(capi, mushroomFillTarget);
        }

        /// <summary>
        /// Re-syncs only when a claymakers bench was found, leaving the old values on screen after
        /// a miss.
        /// </summary>
        private bool OnUseLookedFlintStorage()
        {
            if (UseLookedFlintStorage(true))
            {
                SyncFlintStorageControls();
            }

            return true;
        }

        /// <summary>
        /// Accepts only a claymakers bench target and loads the whole-pile pose from the bench
        /// store. The piece pose is loaded when the controls are synced.
        /// </summary>
        private bool UseLookedFlintStorage(bool showMessages)
        {
            RenderFillBoundsTarget target;
            int slotIndex;
            if (!RenderFillBoundsDebugState.TryCreateLookedTarget(capi, out target, out slotIndex) || target == null || target.Kind != RenderFillBoundsTargetKind.ClaymakersBench)
            {
                if (showMessages)
                {
                    capi.ShowChatMessage("Look at a claymakers bench first.");
                }

                return false;
            }

            flintFillTarget = target;
            LoadFlintFillPose();
            return true;
        }

        /// <summary>
        /// Resets both the whole-pile pose and every piece pose, reloads both into the fields and
        /// redraws nearby blocks.
        /// </summary>
        private bool OnResetFlintFill()
        {
            BlockEntityClaymakersBench.ResetFlintFillDebugPose();
            BlockEntityClaymakersBench.ResetAllFlintPieceDebugPoses();
            LoadFlintFillPose();
            LoadFlintPiecePose();
            RefreshFlintStorage();
            SyncFlintStorageControls();
            return true;
        }

        /// <summary>
        /// Resets only the whole-pile pose; the piece poses stay as stored.
        /// </summary>
        private bool OnResetFlintWhole()
        {
            BlockEntityClaymakersBench.ResetFlintFillDebugPose();
            LoadFlintFillPose();
            RefreshFlintStorage();
            SyncFlintStorageControls();
            return true;
        }

        /// <summary>
        /// Resets only the pose of the selected piece.
        /// </summary>
        private bool OnResetFlintPiece()
        {
            BlockEntityClaymakersBench.ResetFlintPieceDebugPose(flintPieceIndex);
            LoadFlintPiecePose();
            RefreshFlintStorage();
            SyncFlintStorageControls();
            return true;
        }

        private bool OnCopyFlintWhole()
        {
            capi.Input.ClipboardText = BlockEntityClaymakersBench.ExportFlintFillDebugPose();
            capi.ShowChatMessage("Flint whole-pile values copied to clipboard.");
            return true;
        }

        private bool OnCopyFlintPiece()
        {
            capi.Input.ClipboardText = BlockEntityClaymakersBench.ExportFlintPieceDebugPose(flintPieceIndex);
            capi.ShowChatMessage("Flint piece values copied to clipboard.");
            return true;
        }

        /// <summary>
        /// Joins the whole-pile export and the export of all pieces, with one blank line between
        /// them.
        /// </summary>
        private bool OnCopyAllFlintPieces()
        {
            capi.Input.ClipboardText = BlockEntityClaymakersBench.ExportFlintFillDebugPose() + Environment.NewLine + Environment.NewLine + BlockEntityClaymakersBench.ExportAllFlintPieceDebugPoses();
            capi.ShowChatMessage("All flint values copied to clipboard.");
            return true;
        }

        /// <summary>
        /// Converts the one-based slider value to a piece index within the bench's debug piece
        /// count, then reloads that piece and both slider columns.
        /// </summary>
        private bool OnFlintPieceChanged(int value)
        {
            flintPieceIndex = GameMath.Clamp(value - 1, 0, BlockEntityClaymakersBench.GetFlintDebugPieceCount() - 1);
            LoadFlintPiecePose();
            SyncFlintFillSliders();
            UpdateFlintFillStatus();
            return true;
        }

        /// <summary>
        /// The whole-pile sliders write the single whole-pile pose, which is separate from the
        /// per-piece poses.
        /// </summary>
        private bool OnFlintWholeScaleChanged(int value)
        {
            return UpdateFlintFillPose(pose => pose.Scale = value / 100f);
        }

        private bool OnFlintWholeXChanged(int value)
        {
            return UpdateFlintFillPose(pose => pose.OffsetX = value / 1000f);
        }

        private bool OnFlintWholeYChanged(int value)
        {
            return UpdateFlintFillPose(pose => pose.OffsetY = value / 1000f);
        }

        private bool OnFlintWholeZChanged(int value)
        {
            return UpdateFlintFillPose(pose => pose.OffsetZ = value / 1000f);
        }

        private bool OnFlintWholeRotXChanged(int value)
        {
            return UpdateFlintFillPose(pose => pose.RotX = value);
        }

        private bool OnFlintWholeRotYChanged(int value)
        {
            return UpdateFlintFillPose(pose => pose.RotY = value);
        }

        private bool OnFlintWholeRotZChanged(int value)
        {
            return UpdateFlintFillPose(pose => pose.RotZ = value);
        }

        private bool OnFlintPieceScaleChanged(int value)
        {
            return UpdateFlintPiecePose(pose => pose.Scale = value / 100f);
        }

        private bool OnFlintPieceXChanged(int value)
        {
            return UpdateFlintPiecePose(pose => pose.OffsetX = value / 1000f);
        }

        private bool OnFlintPieceYChanged(int value)
        {
            return UpdateFlintPiecePose(pose => pose.OffsetY = value / 1000f);
        }

        private bool OnFlintPieceZChanged(int value)
        {
            return UpdateFlintPiecePose(pose => pose.OffsetZ = value / 1000f);
        }

        private bool OnFlintPieceRotXChanged(int value)
        {
            return UpdateFlintPiecePose(pose => pose.RotX = value);
        }

        private bool OnFlintPieceRotYChanged(int value)
        {
            return UpdateFlintPiecePose(pose => pose.RotY = value);
        }

        private bool OnFlintPieceRotZChanged(int value)
        {
            return UpdateFlintPiecePose(pose => pose.RotZ = value);
        }

        /// <summary>
        /// Clones the whole-pile pose, applies the change, stores it on the bench and reloads it,
        /// then redraws nearby blocks and both slider columns.
        /// </summary>
        private bool UpdateFlintFillPose(Action<FillMeshDebugPose> update)
        {
            FillMeshDebugPose pose = flintFillPose.Clone();
            update(pose);
            BlockEntityClaymakersBench.SetFlintFillDebugPose(pose);
            LoadFlintFillPose();
            RefreshFlintStorage();
            SyncFlintFillSliders();
            UpdateFlintFillStatus();
            return true;
        }

        /// <summary>
        /// Same pattern as the whole-pile update, but stored for the selected piece index. The
        /// nudge keys on this tab go through here as well.
        /// </summary>
        private bool UpdateFlintPiecePose(Action<FillMeshDebugPose> update)
        {
            FillMeshDebugPose pose = flintPiecePose.Clone();
            update(pose);
            BlockEntityClaymakersBench.SetFlintPieceDebugPose(flintPieceIndex, pose);
            LoadFlintPiecePose();
            RefreshFlintStorage();
            SyncFlintFillSliders();
            UpdateFlintFillStatus();
            return true;
        }

        private void LoadFlintFillPose()
        {
            flintFillPose = BlockEntityClaymakersBench.GetFlintFillDebugPose();
        }

        /// <summary>
        /// Clamps the piece index to the bench's debug piece count before reading, since the stored
        /// index may come from an earlier state.
        /// </summary>
        private void LoadFlintPiecePose()
        {
            flintPieceIndex = GameMath.Clamp(flintPieceIndex, 0, BlockEntityClaymakersBench.GetFlintDebugPieceCount() - 1);
            flintPiecePose = BlockEntityClaymakersBench.GetFlintPieceDebugPose(flintPieceIndex);
        }

        /// <summary>
        /// Reloads both poses and sets the Piece slider to 1..piece count, then refreshes both
        /// columns, the status and the overlay.
        /// </summary>
        private void SyncFlintStorageControls()
        {
            LoadFlintFillPose();
            LoadFlintPiecePose();
            SingleComposer.GetDynamicText(TargetKey).SetNewText(flintFillTarget == null ? "Target: look at a claymakers bench, then click Use Looked" : "Target: " + flintFillTarget.Label);
            ConfigureSlider(PileSliderKey, flintPieceIndex + 1, 1, BlockEntityClaymakersBench.GetFlintDebugPieceCount(), value => $"Piece {value}");
            SyncFlintFillSliders();
            UpdateFlintFillStatus();
            SyncFlintFillPreview();
        }

        /// <summary>
        /// The whole-pile pose drives the Scale and Whole* sliders, with its scale held to the
        /// 10..600 pile range instead of the 10..1200 clutter range. The piece pose drives the
        /// other column through ConfigureFillMeshPoseSliders.
        /// </summary>
        private void SyncFlintFillSliders()
        {
            ConfigureSlider(ScaleSliderKey, ToPercent(flintFillPose.Scale), PileScaleSliderMin, PileScaleSliderMax, value => $"{value / 100f:0.00}x");
            ConfigureSlider(WholeXSliderKey, ToMilli(flintFillPose.OffsetX), -1000, 1000, FormatMilli);
            ConfigureSlider(WholeYSliderKey, ToMilli(flintFillPose.OffsetY), -1000, 1000, FormatMilli);
            ConfigureSlider(WholeZSliderKey, ToMilli(flintFillPose.OffsetZ), -1000, 1000, FormatMilli);
            ConfigureSlider(WholeRotXSliderKey, (int)Math.Round(flintFillPose.RotX), -180, 180, value => $"{value} deg");
            ConfigureSlider(WholeRotYSliderKey, (int)Math.Round(flintFillPose.RotY), -180, 180, value => $"{value} deg");
            ConfigureSlider(WholeRotZSliderKey, (int)Math.Round(flintFillPose.RotZ), -180, 180, value => $"{value} deg");

            ConfigureFillMeshPoseSliders(flintPiecePose);
        }

        private void UpdateFlintFillStatus()
        {
            SingleComposer.GetDynamicText(StatusKey).SetNewText(
                $"Flint whole x/y/z {flintFillPose.OffsetX:0.000}/{flintFillPose.OffsetY:0.000}/{flintFillPose.OffsetZ:0.000}, rot {flintFillPose.RotX:0.#}/{flintFillPose.RotY:0.#}/{flintFillPose.RotZ:0.#}, scale {flintFillPose.Scale:0.00}x. Piece {flintPieceIndex + 1}/{BlockEntityClaymakersBench.GetFlintDebugPieceCount()} x/y/z {flintPiecePose.OffsetX:0.000}/{flintPiecePose.OffsetY:0.000}/{flintPiecePose.OffsetZ:0.000}, scale {flintPiecePose.Scale:0.00}x.");
        }

        /// <summary>
        /// Shows the fill bounds stored for slot 3 of the bench target, and only on the
        /// FlintStorage tab.
        /// </summary>
        private void SyncFlintFillPreview()
        {
            if (activeTab == DebugTab.FlintStorage && flintFillTarget?.Position != null)
            {
                fillPreviewRenderer.Set(flintFillTarget, RenderFillBoundsDebugState.GetPose(flintFillTarget, 3));
                return;
            }

            if (activeTab == DebugTab.FlintStorage)
            {
                fillPreviewRenderer.Clear();
            }
        }

        /// <summary>
        /// Redraws blocks near the bench so that changed flint poses become visible.
        /// </summary>
        private void RefreshFlintStorage()
        {
            RenderFillBoundsDebugState.RefreshNearby(capi, flintFillTarget);
        }

        /// <summary>
        /// Loads one FillMeshDebugPose into the per-piece slider column: scale in percent within
        /// 10..600, offsets in thousandths within ±1 block, and rotations in degrees.
        /// </summary>
        private void ConfigureFillMeshPoseSliders(FillMeshDebugPose pose)
        {
            ConfigureSlider(PileScaleSliderKey, ToPercent(pose.Scale), PileScaleSliderMin, PileScaleSliderMax, value => $"{value / 100f:0.00}x");
            ConfigureSlider(XSliderKey, ToMilli(pose.OffsetX), -1000, 1000, FormatMilli);
            ConfigureSlider(YSliderKey, ToMilli(pose.OffsetY), -1000, 1000, FormatMilli);
            ConfigureSlider(ZSliderKey, ToMilli(pose.OffsetZ), -1000, 1000, FormatMilli);
            ConfigureSlider(RotXSliderKey, (int)Math.Round(pose.RotX), -180, 180, value => $"{value} deg");
            ConfigureSlider(RotYSliderKey, (int)Math.Round(pose.RotY), -180, 180, value => $"{value} deg");
            ConfigureSlider(RotZSliderKey, (int)Math.Round(pose.RotZ), -180, 180, value => $"{value} deg");
        }

        /// <summary>
        /// Switches to a one-row powder-jar target, replacing any looked target. LoadFillPose then
        /// clamps the slot index to the new target's slot count.
        /// </summary>
        private bool OnUseSingleFillRow()
        {
            fillRowCount = 1;
            fillTarget = RenderFillBoundsDebugState.CreatePowderJarTarget(fillRowCount);
            LoadFillPose();
            SyncFillBoundsControls();
            return true;
        }

        /// <summary>
        /// Same as Powder 1, but with two rows.
        /// </summary>
        private bool OnUseDoubleFillRow()
        {
            fillRowCount = 2;
            fillTarget = RenderFillBoundsDebugState.CreatePowderJarTarget(fillRowCount);
            LoadFillPose();
            SyncFillBoundsControls();
            return true;
        }

        /// <summary>
        /// Re-syncs only after a successful lookup.
        /// </summary>
        private bool OnUseLookedFillBounds()
        {
            if (UseLookedFillBounds(true))
            {
                SyncFillBoundsControls();
            }

            return true;
        }

        /// <summary>
        /// The fields themselves are passed as out arguments, so the lookup writes them even when
        /// it fails. A null fillTarget is replaced with a powder-jar target by LoadFillPose or
        /// SyncFillBoundsControls before it is used.
        /// </summary>
        private bool UseLookedFillBounds(bool showMessages)
        {
            if (!RenderFillBoundsDebugState.TryCreateLookedTarget(capi, out fillTarget, out fillSlotIndex) || fillTarget == null)
            {
                if (showMessages)
                {
                    capi.ShowChatMessage("Look at a powder jar, produce bin, produce rack, produce stall, bakery ladder, or mushroom baskets first.");
                }

                return false;
            }
            // The row count follows the looked target, so a later fallback to a powder jar uses
            // the same number of rows.
            fillRowCount = fillTarget.PowderRowCount;
            LoadFillPose();
            return true;
        }

        /// <summary>
        /// Without a target, the slot count is taken as 1, so the index stays 0. With 6 slots,
        /// slider value 9 is clamped to index 5.
        /// </summary>
        private bool OnFillSlotIndexChanged(int value)
        {
            int slotCount = Math.Max(fillTarget?.SlotCount ?? 1, 1);
            fillSlotIndex = Math.Clamp(value - 1, 0, slotCount - 1);
            LoadFillPose();
            SyncFillBoxSliders();
            UpdateFillBoundsStatus();
            return true;
        }

        /// <summary>
        /// Resets one slot's bounds, reloads the pose, redraws nearby blocks and refreshes every
        /// control.
        /// </summary>
        private bool OnResetFillSlot()
        {
            if (fillTarget == null)
            {
                return true;
            }

            RenderFillBoundsDebugState.ResetSlot(fillTarget, fillSlotIndex);
            LoadFillPose();
            RenderFillBoundsDebugState.RefreshNearby(capi, fillTarget);
            SyncFillBoundsControls();
            return true;
        }

        /// <summary>
        /// Resets every slot of the target back to its defaults.
        /// </summary>
        private bool OnResetAllFillBounds()
        {
            if (fillTarget == null)
            {
                return true;
            }

            RenderFillBoundsDebugState.ResetTarget(fillTarget);
            LoadFillPose();
            RenderFillBoundsDebugState.RefreshNearby(capi, fillTarget);
            SyncFillBoundsControls();
            return true;
        }

        /// <summary>
        /// Copies a placeholder line when there is no target; the chat confirmation is shown either
        /// way.
        /// </summary>
        private bool OnCopyFillBounds()
        {
            capi.Input.ClipboardText = fillTarget == null ? "No render fill bounds target." : RenderFillBoundsDebugState.Export(fillTarget, fillSlotIndex);
            capi.ShowChatMessage("Fill bounds copied to clipboard.");
            return true;
        }

        /// <summary>
        /// Corner values arrive in thousandths of a block and are written through UpdateFillPose,
        /// which normalizes the box.
        /// </summary>
        private bool OnFillX1Changed(int value)
        {
            return UpdateFillPose(pose => pose.Box.X1 = value / 1000f);
        }

        private bool OnFillY1Changed(int value)
        {
            return UpdateFillPose(pose => pose.Box.Y1 = value / 1000f);
        }

        private bool OnFillZ1Changed(int value)
        {
            return UpdateFillPose(pose => pose.Box.Z1 = value / 1000f);
        }

        private bool OnFillX2Changed(int value)
        {
            return UpdateFillPose(pose => pose.Box.X2 = value / 1000f);
        }

        private bool OnFillY2Changed(int value)
        {
            return UpdateFillPose(pose => pose.Box.Y2 = value / 1000f);
        }

        private bool OnFillZ2Changed(int value)
        {
            return UpdateFillPose(pose => pose.Box.Z2 = value / 1000f);
        }

        /// <summary>
        /// The slope slider on this tab runs from -89 to 89 degrees, wider than the ±45 of the
        /// clutter slope.
        /// </summary>
        private bool OnFillPitchChanged(int value)
        {
            return UpdateFillPose(pose => pose.SurfacePitchDeg = value);
        }

        private bool OnFillRotXChanged(int value)
        {
            return UpdateFillPose(pose => pose.RotX = value);
        }

        private bool OnFillRotYChanged(int value)
        {
            return UpdateFillPose(pose => pose.RotY = value);
        }

        private bool OnFillRotZChanged(int value)
        {
            return UpdateFillPose(pose => pose.RotZ = value);
        }

        /// <summary>
        /// Edits a clone of the pose, normalizes its box, keeps the clone as the new fillPose and
        /// stores it for the current slot. Nearby blocks are refreshed, then the overlay, the
        /// sliders and the status. Without a target nothing changes.
        /// </summary>
        private bool UpdateFillPose(Action<RenderFillBoundsPose> update)
        {
            if (fillTarget == null)
            {
                return true;
            }

            RenderFillBoundsPose pose = fillPose.Clone();
            update(pose);
            pose.Box = SelectionBoxDebugState.Normalize(pose.Box);
            fillPose = pose;
            RenderFillBoundsDebugState.SetPose(fillTarget, fillSlotIndex, fillPose);
            RenderFillBoundsDebugState.RefreshNearby(capi, fillTarget);
            SyncFillPreview();
            SyncFillBoxSliders();
            UpdateFillBoundsStatus();
            return true;
        }

        /// <summary>
        /// Makes sure a target exists by creating a powder-jar target with the current row count
        /// when none is set. It then clamps the slot to the target's slot count (at least 1) and
        /// loads that slot's pose.
        /// </summary>
        private void LoadFillPose()
        {
            if (fillTarget == null)
            {
                fillTarget = RenderFillBoundsDebugState.CreatePowderJarTarget(fillRowCount);
            }

            int slotCount = Math.Max(1, fillTarget.SlotCount);
            fillSlotIndex = Math.Clamp(fillSlotIndex, 0, slotCount - 1);
            fillPose = RenderFillBoundsDebugState.GetPose(fillTarget, fillSlotIndex);
            SyncFillPreview();
        }

        /// <summary>
        /// Creates the fallback powder-jar target if needed, then shows its label, sets the Fill
        /// Slot slider to 1..slot count and refreshes the rest.
        /// </summary>
        private void SyncFillBoundsControls()
        {
            if (fillTarget == null)
            {
                fillTarget = RenderFillBoundsDebugState.CreatePowderJarTarget(fillRowCount);
            }

            SyncFillPreview();
            SingleComposer.GetDynamicText(TargetKey).SetNewText("Target: " + fillTarget.Label);
            ConfigureSlider(BoxSliderKey, fillSlotIndex + 1, 1, Math.Max(fillTarget.SlotCount, 1), value => $"Slot {value}");
            SyncFillBoxSliders();
            UpdateFillBoundsStatus();
        }

        /// <summary>
        /// Draws the current slot's pose only on the FillBounds tab for a target with a world
        /// position. Unlike the bakery and flint versions, it clears the overlay in every other
        /// case.
        /// </summary>
        private void SyncFillPreview()
        {
            if (activeTab == DebugTab.FillBounds && fillTarget?.Position != null)
            {
                fillPreviewRenderer.Set(fillTarget, fillPose);
                return;
            }

            fillPreviewRenderer.Clear();
        }

        /// <summary>
        /// The box corners use the same ranges as the selection boxes: -2..3 blocks on X and Z and
        /// -1..3 on Y, in thousandths.
        /// </summary>
        private void SyncFillBoxSliders()
        {
            Cuboidf box = fillPose.Box;
            ConfigureSlider(X1SliderKey, ToMilli(box.X1), -2000, 3000, FormatMilli);
            ConfigureSlider(Y1SliderKey, ToMilli(box.Y1), -1000, 3000, FormatMilli);
            ConfigureSlider(Z1SliderKey, ToMilli(box.Z1), -2000, 3000, FormatMilli);
            ConfigureSlider(X2SliderKey, ToMilli(box.X2), -2000, 3000, FormatMilli);
            ConfigureSlider(Y2SliderKey, ToMilli(box.Y2), -1000, 3000, FormatMilli);
            ConfigureSlider(Z2SliderKey, ToMilli(box.Z2), -2000, 3000, FormatMilli);
            ConfigureSlider(SurfacePitchSliderKey, (int)Math.Round(fillPose.SurfacePitchDeg), -89, 89, value => $"{value} deg");
            ConfigureSlider(RotXSliderKey, (int)Math.Round(fillPose.RotX), -180, 180, value => $"{value} deg");
            ConfigureSlider(RotYSliderKey, (int)Math.Round(fillPose.RotY), -180, 180, value => $"{value} deg");
            ConfigureSlider(RotZSliderKey, (int)Math.Round(fillPose.RotZ), -180, 180, value => $"{value} deg");
        }

        /// <summary>
        /// Shows the target label, the one-based slot, the box corners to three decimals and the
        /// slope.
        /// </summary>
        private void UpdateFillBoundsStatus()
        {
            if (fillTarget == null)
            {
                SingleComposer.GetDynamicText(StatusKey).SetNewText("FillBounds: no target.");
                return;
            }

            Cuboidf box = fillPose.Box;
            SingleComposer.GetDynamicText(StatusKey).SetNewText($"{fillTarget.Label}, slot {fillSlotIndex + 1}/{fillTarget.SlotCount}. x1 {box.X1:0.000}, y1 {box.Y1:0.000}, z1 {box.Z1:0.000}, x2 {box.X2:0.000}, y2 {box.Y2:0.000}, z2 {box.Z2:0.000}, slope {fillPose.SurfacePitchDeg:0.#}.");
        }

        /// <summary>
        /// Syncs even after a failed lookup, so the controls keep the previous target.
        /// </summary>
        private bool OnUseLookedPlacement()
        {
            LoadLookedPlacement(true);
            SyncBlockPlacementControls();
            return true;
        }

        /// <summary>
        /// On success, the looked target and its stored offset replace the current ones. On
        /// failure, both stay as they were.
        /// </summary>
        private void LoadLookedPlacement(bool showMessages)
        {
            if (!BlockPlacementDebugState.TryCreateLookedTarget(capi, out BlockPlacementDebugTarget lookedTarget))
            {
                if (showMessages)
                {
                    capi.ShowChatMessage("Look at a block first.");
                }

                return;
            }

            placementTarget = lookedTarget;

            placementOffset = BlockPlacementDebugState.GetOffset(capi, placementTarget);
        }

        /// <summary>
        /// Resets the stored offset and reads it back, so the sliders show what the state holder
        /// now reports.
        /// </summary>
        private bool OnResetPlacement()
        {
            if (placementTarget == null)
            {
                return true;
            }

            BlockPlacementDebugState.Reset(capi, placementTarget);
            placementOffset = BlockPlacementDebugState.GetOffset(capi, placementTarget);
            SyncBlockPlacementControls();
            return true;
        }

        /// <summary>
        /// Writes the label and then the offset with up to six decimals and an f suffix, for
        /// example x=0.125f.
        /// </summary>
        private bool OnCopyPlacement()
        {
            capi.Input.ClipboardText = placementTarget == null ? "No block placement target." : placementTarget.Label + "\n" + $"x={placementOffset.X:0.######}f, y={placementOffset.Y:0.######}f, z={placementOffset.Z:0.######}f";
            capi.ShowChatMessage("Block placement values copied to clipboard.");
            return true;
        }

        private bool OnPlacementXChanged(int value)
        {
            return UpdatePlacementOffset(offset => offset.X = value / 1000f);
        }

        private bool OnPlacementYChanged(int value)
        {
            return UpdatePlacementOffset(offset => offset.Y = value / 1000f);
        }

        private bool OnPlacementZChanged(int value)
        {
            return UpdatePlacementOffset(offset => offset.Z = value / 1000f);
        }

        /// <summary>
        /// Copies the current offset into a new Vec3f before the change, so the old vector is never
        /// modified. The full vector is then written to the target.
        /// </summary>
        private bool UpdatePlacementOffset(Action<Vec3f> update)
        {
            if (placementTarget == null)
            {
                return true;
            }

            Vec3f offset = new Vec3f(placementOffset.X, placementOffset.Y, placementOffset.Z);
            update(offset);
            placementOffset = offset;
            BlockPlacementDebugState.SetOffset(capi, placementTarget, placementOffset);
            SyncBlockPlacementControls();
            return true;
        }

        /// <summary>
        /// The placement sliders cover ±2 blocks in thousandths, wider than the ±1 used for pile
        /// offsets.
        /// </summary>
        private void SyncBlockPlacementControls()
        {
            SingleComposer.GetDynamicText(TargetKey).SetNewText(placementTarget == null ? "Target: look at a block, then click Use Looked" : "Target: " + placementTarget.Label);
            ConfigureSlider(XSliderKey, ToMilli(placementOffset.X), -2000, 2000, FormatMilli);
            ConfigureSlider(YSliderKey, ToMilli(placementOffset.Y), -2000, 2000, FormatMilli);
            ConfigureSlider(ZSliderKey, ToMilli(placementOffset.Z), -2000, 2000, FormatMilli);
            SingleComposer.GetDynamicText(StatusKey).SetNewText(placementTarget == null ? "BlockPlacement: no target." : $"{placementTarget.Label}. offset x {placementOffset.X:0.000}, y {placementOffset.Y:0.000}, z {placementOffset.Z:0.000}.");
        }

        /// <summary>
        /// Moves the selected element of the active tab by the given step in blocks and returns
        /// whether anything moved; false lets OnKeyDown pass the key on. The clutter and class tabs
        /// have no nudge and always return false.
        /// </summary>
        private bool ApplyNudge(float dx, float dy, float dz)
        {
            switch (activeTab)
            {
                case DebugTab.SelectionBox:
                    if (selectionTarget == null || selectionBoxes.Count == 0)
                    {
                        return false;
                    }

                    // The selected box is moved as a clone, normalized, written back and applied
                    // to the target, so the overlay follows each key press.
                    Cuboidf box = selectionBoxes[selectedSelectionBoxIndex].Clone();
                    box.Offset(dx, dy, dz);
                    selectionBoxes[selectedSelectionBoxIndex] = SelectionBoxDebugState.Normalize(box);
                    ApplySelectionBoxes();
                    SyncSelectionBoxControls();
                    return true;
                case DebugTab.FillBounds:
                    if (fillTarget == null)
                    {
                        return false;
                    }

                    // The fill box is shifted in place on the current fillPose, normalized, and
                    // stored for the current slot before everything is re-synced.
                    fillPose.Box.Offset(dx, dy, dz);
                    fillPose.Box = SelectionBoxDebugState.Normalize(fillPose.Box);
                    RenderFillBoundsDebugState.SetPose(fillTarget, fillSlotIndex, fillPose);
                    RenderFillBoundsDebugState.RefreshNearby(capi, fillTarget);
                    SyncFillPreview();
                    SyncFillBoundsControls();
                    return true;
                case DebugTab.BakeryLadder:
                    // Returns true even without a looked ladder, because the piece pose is stored
                    // by shelf and piece index rather than per block.
                    return UpdateBakeryPiecePose(pose =>
                    {
                        pose.OffsetX += dx;
                        pose.OffsetY += dy;
                        pose.OffsetZ += dz;
                    });
                case DebugTab.FlintStorage:
                    return UpdateFlintPiecePose(pose =>
                    {
                        pose.OffsetX += dx;
                        pose.OffsetY += dy;
                        pose.OffsetZ += dz;
                    });
                case DebugTab.BlockPlacement:
                    if (placementTarget == null)
                    {
                        return false;
                    }

                    // Adds the step to each axis in a new vector and writes it to the placement
                    // target; with 0.005 per press, 40 presses move one block fifth.
                    placementOffset = new Vec3f(placementOffset.X + dx, placementOffset.Y + dy, placementOffset.Z + dz);
                    BlockPlacementDebugState.SetOffset(capi, placementTarget, placementOffset);
                    SyncBlockPlacementControls();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Redraws nearby displays, then rewrites the clutter status line.
        /// </summary>
        private void RefreshClutterAndStatus()
        {
            RefreshClutter();
            UpdateClutterStatus();
        }

        /// <summary>
        /// Redraws nearby displays, then rewrites the class status line.
        /// </summary>
        private void RefreshClassTuningAndStatus()
        {
            RefreshClutter();
            UpdateClassStatus();
        }

        /// <summary>
        /// Asks ClutterDebugState to refresh nearby blocks; neither the profile nor the item code
        /// is passed.
        /// </summary>
        private void RefreshClutter()
        {
            ClutterDebugState.RefreshNearby(capi);
        }

        /// <summary>
        /// Defers to ClutterDebugState.HasTarget, so this check and the class tab label agree on
        /// what counts as a usable code.
        /// </summary>
        private bool HasClutterTarget()
        {
            return ClutterDebugState.HasTarget(targetCode);
        }

        /// <summary>
        /// Maps the clutter tabs to their profiles. ProduceRack and every non-clutter tab fall to
        /// the default, the veggie basket rack profile, which matters only while a clutter handler
        /// runs.
        /// </summary>
        private ClutterDebugProfile CurrentClutterProfile
        {
            get
            {
                switch (activeTab)
                {
                    case DebugTab.ProduceBins:
                        return BlockEntityProduceBin.DebugProfile;
                    case DebugTab.ProduceStalls:
                        return BlockEntityProduceStall.DebugProfile;
                    case DebugTab.MushroomBaskets:
                        return BlockEntityMushroomBaskets.DebugProfile;
                    default:
                        return BlockEntityVeggieBasketRack.DebugProfile;
                }
            }
        }

        /// <summary>
        /// 0 maps to the rack profile and 1 to the bin; any other index, including the default 2,
        /// maps to the stall.
        /// </summary>
        private ClutterDebugProfile CurrentClassProfile
        {
            get
            {
                switch (classProfileIndex)
                {
                    case 0:
                        return BlockEntityVeggieBasketRack.DebugProfile;
                    case 1:
                        return BlockEntityProduceBin.DebugProfile;
                    default:
                        return BlockEntityProduceStall.DebugProfile;
                }
            }
        }

        /// <summary>
        /// Re-reads the held item's code and resolves its class under the selected class profile.
        /// </summary>
        private void RefreshClassTargetFromHeld()
        {
            classTargetCode = ClutterDebugState.TryGetHeldItemCode(capi);
            selectedClass = ResolveClassForCurrentTarget();
        }

        private DisplayItemShapeClass ResolveClassForCurrentTarget()
        {
            return ResolveClassForItemTarget(CurrentClassProfile, classTargetCode);
        }

        /// <summary>
        /// Resolves in a fixed order. First comes a forced override for this profile and code, then
        /// the class last resolved for it. Next is a fresh resolution from the held stack, used
        /// only when its lowercased code matches the target case-insensitively. Otherwise the class
        /// is resolved from the code alone, with no stack.
        /// </summary>
        private DisplayItemShapeClass ResolveClassForItemTarget(ClutterDebugProfile profile, string code)
        {
            DisplayItemShapeClass overrideClass;
            if (ClutterDebugState.TryGetItemShapeClassOverride(profile, code, out overrideClass))
            {
                return overrideClass;
            }

            DisplayItemShapeClass lastResolvedClass;
            if (ClutterDebugState.TryGetLastResolvedClass(profile, code, out lastResolvedClass))
            {
                return lastResolvedClass;
            }

            ItemStack heldStack = capi.World?.Player?.InventoryManager?.ActiveHotbarSlot?.Itemstack;
            string heldCode = heldStack?.Collectible?.Code?.ToString()?.ToLowerInvariant();
            if (heldStack != null && !string.IsNullOrWhiteSpace(code) && string.Equals(heldCode, code, StringComparison.OrdinalIgnoreCase))
            {
                return DisplayItemAutoLayoutResolver.ResolveShapeClassForDebug(heldStack, capi, profile.Key);
            }

            return DisplayItemAutoLayoutResolver.ResolveShapeClassForDebug(null, capi, profile.Key, code);
        }

        /// <summary>
        /// Appends " forced" when the class comes from an override, so the target line separates
        /// chosen classes from resolved ones.
        /// </summary>
        private string GetClassLabelForItemTarget(ClutterDebugProfile profile, string code)
        {
            DisplayItemShapeClass shapeClass = ResolveClassForItemTarget(profile, code);
            return ClutterDebugState.TryGetItemShapeClassOverride(profile, code, out _)
                ? shapeClass + " forced"
                : shapeClass.ToString();
        }

        /// <summary>
        /// Title shown above the tab body. MushroomBaskets is titled Mushroom Baskets, although its
        /// tab is named Mushrooms.
        /// </summary>
        private string GetTabTitle()
        {
            switch (activeTab)
            {
                case DebugTab.ProduceRack:
                    return "Produce Rack";
                case DebugTab.ProduceBins:
                    return "Produce Bins";
                case DebugTab.ProduceStalls:
                    return "Produce Stalls";
                case DebugTab.ClassTuning:
                    return "Class Tuning";
                case DebugTab.SelectionBox:
                    return "SelectionBox";
                case DebugTab.BakeryLadder:
                    return "Bakery Ladder";
                case DebugTab.MushroomBaskets:
                    return "Mushroom Baskets";
                case DebugTab.FlintStorage:
                    return "Flint Storage";
                case DebugTab.FillBounds:
                    return "FillBounds";
                case DebugTab.BlockPlacement:
                    return "BlockPlacement";
                default:
                    return "Debug";
            }
        }

        /// <summary>
        /// Panel height per tab. The clutter tabs grow from 545, or 560 for mushrooms, to 760 when
        /// the preset list is open, which leaves room for the page that starts at y 495.
        /// </summary>
        private double GetPanelHeight()
        {
            if (activeTab == DebugTab.BlockPlacement)
            {
                return 410;
            }

            if (activeTab == DebugTab.SelectionBox)
            {
                return 520;
            }

            if (activeTab == DebugTab.BakeryLadder)
            {
                return 590;
            }

            if (activeTab == DebugTab.MushroomBaskets)
            {
                return showPresetList ? 760 : 560;
            }

            if (activeTab == DebugTab.FlintStorage)
            {
                return 620;
            }

            if (activeTab == DebugTab.FillBounds)
            {
                return 650;
            }

            if (activeTab == DebugTab.ClassTuning)
            {
                return 545;
            }

            return showPresetList ? 760 : 545;
        }

        /// <summary>
        /// Builds one of two text formats. Workbench tool slots print as VoxelBoxWithId lines with
        /// coordinates in sixteenths: boxes 0..1 under the north list and 2..3 under the
        /// north-right list. Other targets list every box in block units with its index. The
        /// trailing newline is trimmed.
        /// </summary>
        private string ExportSelectionBoxes()
        {
            if (selectionTarget == null)
            {
                return "No selection box target.";
            }

            if (selectionTarget.Kind == SelectionBoxDebugTargetKind.WorkbenchToolSlots)
            {
                StringBuilder workbenchBuilder = new StringBuilder();
                workbenchBuilder.AppendLine(selectionTarget.Label);
                workbenchBuilder.AppendLine("NorthToolSelectionBoxes (actual in-game selection rows):");
                // Math.Min keeps the loops within the list when fewer than four boxes exist.
                for (int i = 0; i < Math.Min(2, selectionBoxes.Count); i++)
                {
                    Cuboidf box = selectionBoxes[i];
                    workbenchBuilder.AppendLine($"  VoxelBoxWithId(\"{GetWorkbenchToolSelectionRowId(i)}\", {FormatVoxel(box.X1)}f, {FormatVoxel(box.Y1)}f, {FormatVoxel(box.Z1)}f, {FormatVoxel(box.X2)}f, {FormatVoxel(box.Y2)}f, {FormatVoxel(box.Z2)}f),");
                }

                workbenchBuilder.AppendLine("NorthRightToolSelectionBoxes (actual in-game selection rows):");
                for (int i = 2; i < Math.Min(4, selectionBoxes.Count); i++)
                {
                    Cuboidf box = selectionBoxes[i];
                    workbenchBuilder.AppendLine($"  VoxelBoxWithId(\"{GetWorkbenchToolSelectionRowId(i)}\", {FormatVoxel(box.X1)}f, {FormatVoxel(box.Y1)}f, {FormatVoxel(box.Z1)}f, {FormatVoxel(box.X2)}f, {FormatVoxel(box.Y2)}f, {FormatVoxel(box.Z2)}f),");
                }

                return workbenchBuilder.ToString().TrimEnd();
            }

            StringBuilder builder = new StringBuilder();
            builder.AppendLine(selectionTarget.Label);
            builder.AppendLine("SelectionBoxes:");
            for (int i = 0; i < selectionBoxes.Count; i++)
            {
                Cuboidf box = selectionBoxes[i];
                builder.AppendLine($"  {i}: x1={box.X1:0.######}f, y1={box.Y1:0.######}f, z1={box.Z1:0.######}f, x2={box.X2:0.######}f, y2={box.Y2:0.######}f, z2={box.Z2:0.######}f");
            }
            return builder.ToString().TrimEnd();
        }

        /// <summary>
        /// Clamps the index to 0..3, so any index past 3 still reads wbtoolrow3.
        /// </summary>
        private static string GetWorkbenchToolSelectionRowId(int index)
        {
            return "wbtoolrow" + GameMath.Clamp(index, 0, 3).ToString();
        }

        /// <summary>
        /// Converts block units to sixteenths using invariant formatting with up to six decimals:
        /// 0.5 gives 8, and 0.03125 gives 0.5.
        /// </summary>
        private static string FormatVoxel(float blockUnits)
        {
            return (blockUnits * 16f).ToString("0.######", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Clamps the value into min..max before setting the range with a step of 1, replaces the
        /// tooltip formatter, and keeps the text visible while the slider is idle. The key must
        /// belong to the currently composed tab.
        /// </summary>
        private void ConfigureSlider(string key, int value, int min, int max, SliderTooltipDelegate tooltip)
        {
            GuiElementSlider slider = SingleComposer.GetSlider(key);
            slider.SetValues(GameMath.Clamp(value, min, max), min, max, 1);
            slider.OnSliderTooltip = tooltip;
            slider.ShowTextWhenResting = true;
        }

        /// <summary>
        /// Closes through TryClose, so OnGuiClosed clears the overlays.
        /// </summary>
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
        /// Rounds to the nearest whole percent, with midpoints to even: 1.5 gives 150, and 0.125
        /// gives 12, since 12.5 rounds to 12.
        /// </summary>
        private static int ToPercent(float value)
        {
            return (int)Math.Round(value * 100);
        }

        /// <summary>
        /// Rounds to thousandths with midpoints to even: -0.25 gives -250, and 0.0625 gives 62,
        /// since 62.5 rounds to 62.
        /// </summary>
        private static int ToMilli(float value)
        {
            return (int)Math.Round(value * 1000);
        }

        /// <summary>
        /// Formats thousandths back to blocks with three decimals: 62 gives 0.062, and -250 gives
        /// -0.250.
        /// </summary>
        private static string FormatMilli(int milli)
        {
            return $"{milli / 1000f:0.000}";
        }
    }
}
