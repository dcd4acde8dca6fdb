/*
 * Runs an in-game editor for the selection/collision boxes and the per-facing block offset of the
 * 2-slot stall, the 3-slot stall and the large barrel spout. It copies the current boxes from the
 * static debug getters on BlockProduceStall or BlockLargeBarrelSpout into a local list. It then
 * changes that list through sliders, buttons and nudge keys. After each change it pushes the whole
 * list and the offset back through ApplyToRuntime, then redraws the controls from the same fields.
 * The fields editBarrel, threeSlots, selectedFacing, selectedBoxIndex, boxes and blockOffset are
 * shared by every handler, and the export to the clipboard reads them as JSON text.
 */
using AlteVik.Features.LargeBarrelSpout;
using AlteVik.Shared.Util;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace AlteVik.Features.ProduceStalls
{
    /// <summary>
    /// The working state lives in this dialog. The block classes are read when a layout or facing
    /// is chosen and written after every edit, so the game shows changes at once.
    /// </summary>
    internal sealed class GuiDialogProduceStallBoxDebug : GuiDialog
    {
        /// <summary>
        /// Keys used to find composed elements again through GetDynamicText and GetSlider, so each
        /// must match the key passed when the element was added in ComposeDialog.
        /// </summary>
        private const string LayoutKey = "layout";
        private const string NudgeModeKey = "nudge-mode";
        private const string FaceKey = "face";
        private const string BoxSliderKey = "box-index";
        private const string X1SliderKey = "x1";
        private const string Y1SliderKey = "y1";
        private const string Z1SliderKey = "z1";
        private const string X2SliderKey = "x2";
        private const string Y2SliderKey = "y2";
        private const string Z2SliderKey = "z2";
        private const string StatusKey = "status";

        /// <summary>
        /// Local copy of the edited layout. Every entry that an edit, a nudge or an added box
        /// writes is normalized so that X1&lt;=X2, Y1&lt;=Y2 and Z1&lt;=Z2.
        /// </summary>
        private readonly List<Cuboidf> boxes = new List<Cuboidf>();
        private bool editBarrel;
        /// <summary>
        /// Zero-based index into boxes, while the box slider shows it one-based. It is clamped
        /// after loading, adding and removing boxes.
        /// </summary>
        private int selectedBoxIndex;
        /// <summary>
        /// Chooses the 3-slot or 2-slot stall layout and is read only while editBarrel is false.
        /// </summary>
        private bool threeSlots = true;
        /// <summary>
        /// True makes nudge keys move blockOffset. False makes them shift every box in the list by
        /// the same amount.
        /// </summary>
        private bool nudgeWholeStall = true;
        private string selectedFacing = "north";
        /// <summary>
        /// Offset for the current layout and selectedFacing. It is read again whenever the layout
        /// or facing changes.
        /// </summary>
        private Vec3f blockOffset = new Vec3f(0f, 0f, 0f);

        /// <summary>
        /// The layout must be loaded before composing, because ComposeDialog ends with
        /// SyncAllControls, which reads boxes and selectedBoxIndex.
        /// </summary>
        public GuiDialogProduceStallBoxDebug(ICoreClientAPI capi) : base(capi)
        {
            LoadLayoutFromRuntime();
            ComposeDialog();
        }

        /// <summary>
        /// An empty code means no key combination toggles this dialog.
        /// </summary>
        public override string ToggleKeyCombinationCode => string.Empty;

        private void ComposeDialog()
        {
            // Rows start at y=190, and each `y += 52` inside the call chain moves the next row
            // down. X1 lands at 242 and Z2 at 502, and the 60-high status text at 554 ends at 614,
            // above the buttons at 700.
            ElementBounds dialogBounds = ElementBounds.Fixed(0, 0, 680, 760).WithAlignment(EnumDialogArea.CenterMiddle);
            ElementBounds textBounds = ElementBounds.Fixed(20, 45, 640, 20);
            double y = 190;

            base.SingleComposer = capi.Gui.CreateCompo("altevik-stallbox-debug", dialogBounds)
                .AddShadedDialogBG(ElementBounds.Fill)
                .AddDialogTitleBar("Storage Box Debug", OnTitleBarClose)
                .AddStaticText("Client-only selection/collision box editor for produce stalls and large barrels. Copy the export and paste it here.", CairoFont.WhiteSmallText(), textBounds)
                .AddDynamicText("", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, 72, 320, 28), LayoutKey)
                .AddDynamicText("", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, 100, 220, 24), NudgeModeKey)
                .AddSmallButton("2 Slot", OnUse2Slot, ElementBounds.Fixed(300, 68, 75, 30), EnumButtonStyle.Normal)
                .AddSmallButton("3 Slot", OnUse3Slot, ElementBounds.Fixed(380, 68, 75, 30), EnumButtonStyle.Normal)
                .AddSmallButton("Barrel", OnUseBarrel, ElementBounds.Fixed(460, 68, 75, 30), EnumButtonStyle.Normal)
                .AddSmallButton("Use Looked Block", OnUseLookedBlock, ElementBounds.Fixed(540, 68, 120, 30), EnumButtonStyle.Normal)
                .AddSmallButton("Nudge Block", OnUseNudgeStall, ElementBounds.Fixed(250, 96, 110, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Nudge Boxes", OnUseNudgeBoxes, ElementBounds.Fixed(365, 96, 110, 28), EnumButtonStyle.Normal)
                .AddDynamicText("", CairoFont.WhiteSmallText(), ElementBounds.Fixed(480, 100, 180, 24), FaceKey)
                .AddSmallButton("Face N", OnFaceNorth, ElementBounds.Fixed(480, 128, 42, 24), EnumButtonStyle.Normal)
                .AddSmallButton("Face E", OnFaceEast, ElementBounds.Fixed(525, 128, 42, 24), EnumButtonStyle.Normal)
                .AddSmallButton("Face S", OnFaceSouth, ElementBounds.Fixed(570, 128, 42, 24), EnumButtonStyle.Normal)
                .AddSmallButton("Face W", OnFaceWest, ElementBounds.Fixed(615, 128, 42, 24), EnumButtonStyle.Normal)
                .AddStaticText("Nudge keys: Arrow/WASD = X/Z, PageUp/PageDown = Y. Ctrl = coarse, Shift = fine.", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, 158, 640, 20))
                .AddStaticText("Selection Box", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y, 150, 20))
                .AddSlider(OnBoxIndexChanged, ElementBounds.Fixed(190, y, 320, 20), BoxSliderKey)
                .AddSmallButton("Add Box", OnAddBox, ElementBounds.Fixed(530, y - 4, 60, 28), EnumButtonStyle.Normal)
                .AddSmallButton("Remove Box", OnRemoveBox, ElementBounds.Fixed(595, y - 4, 65, 28), EnumButtonStyle.Normal)
                .AddStaticText("X1", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y += 52, 150, 20))
                .AddSlider(OnX1Changed, ElementBounds.Fixed(190, y, 320, 20), X1SliderKey)
                .AddStaticText("Y1", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y += 52, 150, 20))
                .AddSlider(OnY1Changed, ElementBounds.Fixed(190, y, 320, 20), Y1SliderKey)
                .AddStaticText("Z1", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y += 52, 150, 20))
                .AddSlider(OnZ1Changed, ElementBounds.Fixed(190, y, 320, 20), Z1SliderKey)
                .AddStaticText("X2", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y += 52, 150, 20))
                .AddSlider(OnX2Changed, ElementBounds.Fixed(190, y, 320, 20), X2SliderKey)
                .AddStaticText("Y2", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y += 52, 150, 20))
                .AddSlider(OnY2Changed, ElementBounds.Fixed(190, y, 320, 20), Y2SliderKey)
                .AddStaticText("Z2", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y += 52, 150, 20))
                .AddSlider(OnZ2Changed, ElementBounds.Fixed(190, y, 320, 20), Z2SliderKey)
                .AddDynamicText("", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y += 52, 640, 60), StatusKey)
                .AddSmallButton("Apply", OnApply, ElementBounds.Fixed(20, 700, 80, 30), EnumButtonStyle.Normal)
                .AddSmallButton("Reset Defaults", OnResetDefaults, ElementBounds.Fixed(110, 700, 120, 30), EnumButtonStyle.Normal)
                .AddSmallButton("Copy To Clipboard", OnCopyToClipboard, ElementBounds.Fixed(240, 700, 140, 30), EnumButtonStyle.Normal)
                .AddSmallButton("Close", OnCloseClicked, ElementBounds.Fixed(580, 700, 80, 30), EnumButtonStyle.Normal)
                .Compose();

            // Runs after Compose, because the sliders and dynamic texts only exist once composed.
            // Until then they carry no range, value or text.
            SyncAllControls();
        }

        public override void OnKeyDown(KeyEvent args)
        {
            // Ctrl gives 0.01 blocks per press, Shift gives 0.001 and no modifier gives 0.005. If
            // both are held, Ctrl wins because it is tested first.
            float smallStep = args.CtrlPressed ? 0.01f : args.ShiftPressed ? 0.001f : 0.005f;
            bool handled = false;
            switch ((GlKeys)args.KeyCode)
            {
                case GlKeys.Left:
                case GlKeys.A:
                    handled = ApplyNudge(-smallStep, 0f, 0f);
                    break;
                case GlKeys.Right:
                case GlKeys.D:
                    handled = ApplyNudge(smallStep, 0f, 0f);
                    break;
                case GlKeys.Up:
                case GlKeys.W:
                    handled = ApplyNudge(0f, 0f, -smallStep);
                    break;
                case GlKeys.Down:
                case GlKeys.S:
                    handled = ApplyNudge(0f, 0f, smallStep);
                    break;
                case GlKeys.PageUp:
                    handled = ApplyNudge(0f, smallStep, 0f);
                    break;
                case GlKeys.PageDown:
                    handled = ApplyNudge(0f, -smallStep, 0f);
                    break;
            }

            // A consumed key stops here. Other keys, and nudges refused because there are no
            // boxes, go on to the base dialog handling.
            if (handled)
            {
                args.Handled = true;
                return;
            }

            base.OnKeyDown(args);
        }

        /// <summary>
        /// Clones the runtime boxes so the local list never holds the block class's Cuboidf
        /// objects. If the runtime list is empty, it falls back to the defaults. The offset is
        /// fetched for the facing chosen at that moment.
        /// </summary>
        private void LoadLayoutFromRuntime()
        {
            boxes.Clear();
            Cuboidf[] runtimeBoxes = editBarrel ? BlockLargeBarrelSpout.GetBoxesForDebug() : BlockProduceStall.GetNorthBoxesForDebug(threeSlots);
            for (int i = 0; i < runtimeBoxes.Length; i++)
            {
                boxes.Add(CloneBox(runtimeBoxes[i]));
            }

            if (boxes.Count == 0)
            {
                Cuboidf[] defaults = editBarrel ? BlockLargeBarrelSpout.GetDefaultBoxesForDebug() : BlockProduceStall.GetDefaultNorthBoxesForDebug(threeSlots);
                for (int i = 0; i < defaults.Length; i++)
                {
                    boxes.Add(CloneBox(defaults[i]));
                }
            }

            blockOffset = editBarrel ? BlockLargeBarrelSpout.GetBlockOffsetForDebug(selectedFacing) : BlockProduceStall.GetBlockOffsetForDebug(threeSlots, selectedFacing);
            // Keeps an older index valid for the new list. For example, an index of 5 with 3
            // loaded boxes becomes 2.
            selectedBoxIndex = GameMath.Clamp(selectedBoxIndex, 0, boxes.Count - 1);
        }

        /// <summary>
        /// Each layout switch resets the selection to the first box before reloading, so no index
        /// from the previous layout carries over.
        /// </summary>
        private bool OnUse2Slot()
        {
            editBarrel = false;
            threeSlots = false;
            selectedBoxIndex = 0;
            LoadLayoutFromRuntime();
            SyncAllControls();
            return true;
        }

        private bool OnUse3Slot()
        {
            editBarrel = false;
            threeSlots = true;
            selectedBoxIndex = 0;
            LoadLayoutFromRuntime();
            SyncAllControls();
            return true;
        }

        /// <summary>
        /// Leaves threeSlots as it was, so switching back with the stall buttons sets it again
        /// explicitly.
        /// </summary>
        private bool OnUseBarrel()
        {
            editBarrel = true;
            selectedBoxIndex = 0;
            LoadLayoutFromRuntime();
            SyncAllControls();
            return true;
        }

        /// <summary>
        /// With nothing targeted it returns quietly. Otherwise it tells the block kind by type or
        /// by code path prefix, and the barrel test runs first. It then switches layout and facing
        /// to match, or posts a chat hint for any other block.
        /// </summary>
        private bool OnUseLookedBlock()
        {
            IClientWorldAccessor world = capi.World;
            BlockSelection selection = world?.Player?.CurrentBlockSelection;
            if (selection == null)
            {
                return true;
            }

            Block lookedBlock = world.BlockAccessor.GetBlock(selection.Position);
            string blockPath = lookedBlock?.Code?.Path ?? string.Empty;
            // The last code variant goes through NormalizeFacing, so any value that is not east,
            // south or west becomes north.
            string blockFacing = NormalizeFacing(lookedBlock?.Code?.EndVariant());
            if (lookedBlock is BlockLargeBarrelSpout || blockPath.StartsWith("largebarrelspout", StringComparison.OrdinalIgnoreCase))
            {
                editBarrel = true;
                // The barrel's facing comes from its own helper reading the world at that
                // position, not from the block code.
                selectedFacing = BlockLargeBarrelSpout.GetFacingCodeForDebug(world.BlockAccessor, selection.Position);
                selectedBoxIndex = 0;
                LoadLayoutFromRuntime();
                SyncAllControls();
                return true;
            }

            if (blockPath.StartsWith("producestall3", StringComparison.OrdinalIgnoreCase))
            {
                editBarrel = false;
                threeSlots = true;
                selectedFacing = blockFacing;
                selectedBoxIndex = 0;
                LoadLayoutFromRuntime();
                SyncAllControls();
                return true;
            }

            if (blockPath.StartsWith("producestall2", StringComparison.OrdinalIgnoreCase))
            {
                editBarrel = false;
                threeSlots = false;
                selectedFacing = blockFacing;
                selectedBoxIndex = 0;
                LoadLayoutFromRuntime();
                SyncAllControls();
                return true;
            }

            capi.ShowChatMessage("Look at a produce stall or large barrel first.");
            return true;
        }

        private bool OnUseNudgeStall()
        {
            nudgeWholeStall = true;
            SyncAllControls();
            return true;
        }

        private bool OnUseNudgeBoxes()
        {
            nudgeWholeStall = false;
            SyncAllControls();
            return true;
        }

        private bool OnFaceNorth()
        {
            return SetSelectedFacing("north");
        }

        private bool OnFaceEast()
        {
            return SetSelectedFacing("east");
        }

        private bool OnFaceSouth()
        {
            return SetSelectedFacing("south");
        }

        private bool OnFaceWest()
        {
            return SetSelectedFacing("west");
        }

        /// <summary>
        /// The slider is one-based, so a value of 1 selects index 0. Only the box sliders and
        /// status change, and nothing is sent to the runtime.
        /// </summary>
        private bool OnBoxIndexChanged(int value)
        {
            selectedBoxIndex = GameMath.Clamp(value - 1, 0, boxes.Count - 1);
            SyncBoxSliders();
            UpdateStatus();
            return true;
        }

        /// <summary>
        /// Copies the selected box shifted 0.05 along X and inserts it right after it, then selects
        /// the copy. For example, a box spanning X 0.0–0.5 gives a new box spanning X 0.05–0.55.
        /// With no boxes the seed is the unit cube.
        /// </summary>
        private bool OnAddBox()
        {
            Cuboidf seed = boxes.Count > 0 ? CloneBox(boxes[selectedBoxIndex]) : new Cuboidf(0, 0, 0, 1, 1, 1);
            seed.Offset(0.05f, 0f, 0f);
            boxes.Insert(selectedBoxIndex + 1, Normalize(seed));
            selectedBoxIndex = GameMath.Clamp(selectedBoxIndex + 1, 0, boxes.Count - 1);
            ApplyToRuntime();
            SyncAllControls();
            return true;
        }

        /// <summary>
        /// Refuses to drop the last box. Removing the final entry moves the selection to the new
        /// last box by clamping.
        /// </summary>
        private bool OnRemoveBox()
        {
            if (boxes.Count <= 1)
            {
                capi.ShowChatMessage("At least one selection box is required.");
                return true;
            }

            boxes.RemoveAt(selectedBoxIndex);
            selectedBoxIndex = GameMath.Clamp(selectedBoxIndex, 0, boxes.Count - 1);
            ApplyToRuntime();
            SyncAllControls();
            return true;
        }

        /// <summary>
        /// Slider values are integer thousandths of a block, so 250 becomes 0.25. If a change
        /// crosses the pair, Normalize swaps it. For example, setting X1 to 0.8 while X2 is 0.6
        /// stores X1 0.6 and X2 0.8, and the sliders then show those values.
        /// </summary>
        private bool OnX1Changed(int value) => UpdateSelectedBox(box => box.X1 = value / 1000f);
        private bool OnY1Changed(int value) => UpdateSelectedBox(box => box.Y1 = value / 1000f);
        private bool OnZ1Changed(int value) => UpdateSelectedBox(box => box.Z1 = value / 1000f);
        private bool OnX2Changed(int value) => UpdateSelectedBox(box => box.X2 = value / 1000f);
        private bool OnY2Changed(int value) => UpdateSelectedBox(box => box.Y2 = value / 1000f);
        private bool OnZ2Changed(int value) => UpdateSelectedBox(box => box.Z2 = value / 1000f);

        /// <summary>
        /// Edits are already pushed as they happen. This pushes the current state again and
        /// refreshes the status.
        /// </summary>
        private bool OnApply()
        {
            ApplyToRuntime();
            UpdateStatus();
            return true;
        }

        /// <summary>
        /// Restores both the default boxes and the default offset for the current facing, then
        /// writes them to the runtime. LoadLayoutFromRuntime only reads the current values.
        /// </summary>
        private bool OnResetDefaults()
        {
            boxes.Clear();
            Cuboidf[] defaults = editBarrel ? BlockLargeBarrelSpout.GetDefaultBoxesForDebug() : BlockProduceStall.GetDefaultNorthBoxesForDebug(threeSlots);
            for (int i = 0; i < defaults.Length; i++)
            {
                boxes.Add(CloneBox(defaults[i]));
            }

            blockOffset = editBarrel ? BlockLargeBarrelSpout.GetDefaultBlockOffsetForDebug(selectedFacing) : BlockProduceStall.GetDefaultBlockOffsetForDebug(threeSlots, selectedFacing);
            selectedBoxIndex = 0;
            ApplyToRuntime();
            SyncAllControls();
            return true;
        }

        /// <summary>
        /// Replaces the clipboard text with the JSON built from the local list and offset, not from
        /// the runtime.
        /// </summary>
        private bool OnCopyToClipboard()
        {
            capi.Input.ClipboardText = ExportBoxesJson();
            capi.ShowChatMessage("Storage selection/collision boxes copied to clipboard.");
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
        /// Edits a clone and stores the normalized result back at the selected index, then applies
        /// it live. The sliders are synced again so that swapped coordinates show their final
        /// places.
        /// </summary>
        private bool UpdateSelectedBox(Action<Cuboidf> update)
        {
            if (boxes.Count == 0)
            {
                return true;
            }

            Cuboidf box = CloneBox(boxes[selectedBoxIndex]);
            update(box);
            boxes[selectedBoxIndex] = Normalize(box);
            ApplyToRuntime();
            SyncBoxSliders();
            UpdateStatus();
            return true;
        }

        /// <summary>
        /// Redraws every control from the fields. The box slider runs from 1 to at least 1, so an
        /// empty list still gets a valid range.
        /// </summary>
        private void SyncAllControls()
        {
            string layoutName = GetLayoutName();
            GuiElementDynamicText layoutText = SingleComposer.GetDynamicText(LayoutKey);
            layoutText.SetNewText($"Editing: {layoutName}");

            GuiElementDynamicText nudgeModeText = SingleComposer.GetDynamicText(NudgeModeKey);
            nudgeModeText.SetNewText(nudgeWholeStall ? $"Nudge mode: {GetBlockNudgeName()}" : "Nudge mode: Boxes");

            GuiElementDynamicText faceText = SingleComposer.GetDynamicText(FaceKey);
            faceText.SetNewText($"Face: {selectedFacing}");

            ConfigureSlider(BoxSliderKey, selectedBoxIndex + 1, 1, Math.Max(boxes.Count, 1), value => $"Box {value}");
            SyncBoxSliders();
            UpdateStatus();
        }

        /// <summary>
        /// Ranges are -2..3 blocks for X and Z and -1..3 for Y. A coordinate outside these limits
        /// shows at the clamped end, but the stored value stays the same until that slider is
        /// moved. The status line shows the real value.
        /// </summary>
        private void SyncBoxSliders()
        {
            Cuboidf box = boxes.Count == 0 ? new Cuboidf() : boxes[selectedBoxIndex];
            ConfigureSlider(X1SliderKey, ToMilli(box.X1), -2000, 3000, value => FormatMilli(value));
            ConfigureSlider(Y1SliderKey, ToMilli(box.Y1), -1000, 3000, value => FormatMilli(value));
            ConfigureSlider(Z1SliderKey, ToMilli(box.Z1), -2000, 3000, value => FormatMilli(value));
            ConfigureSlider(X2SliderKey, ToMilli(box.X2), -2000, 3000, value => FormatMilli(value));
            ConfigureSlider(Y2SliderKey, ToMilli(box.Y2), -1000, 3000, value => FormatMilli(value));
            ConfigureSlider(Z2SliderKey, ToMilli(box.Z2), -2000, 3000, value => FormatMilli(value));
        }

        /// <summary>
        /// Shows the selected box and the offset at three decimals, so values set by fine nudges of
        /// 0.001 stay visible.
        /// </summary>
        private void UpdateStatus()
        {
            if (boxes.Count == 0)
            {
                SingleComposer.GetDynamicText(StatusKey).SetNewText("No selection boxes.");
                return;
            }

            Cuboidf box = boxes[selectedBoxIndex];
            string layoutName = editBarrel ? "barrel" : threeSlots ? "3-slot" : "2-slot";
            SingleComposer.GetDynamicText(StatusKey).SetNewText($"{layoutName} face {selectedFacing} box {selectedBoxIndex + 1}/{boxes.Count}. nudge {(nudgeWholeStall ? GetBlockNudgeName().ToLowerInvariant() : "boxes")}. offset x {blockOffset.X:0.000}, y {blockOffset.Y:0.000}, z {blockOffset.Z:0.000}. x1 {box.X1:0.000}, y1 {box.Y1:0.000}, z1 {box.Z1:0.000}, x2 {box.X2:0.000}, y2 {box.Y2:0.000}, z2 {box.Z2:0.000}.");
        }

        /// <summary>
        /// Sends a fresh array of normalized clones, so the runtime and the local list never share
        /// Cuboidf instances. Stall boxes are always stored as the north layout for the chosen slot
        /// count, while the offset is stored per facing. ClutterDebugState.RefreshNearby is called
        /// afterwards.
        /// </summary>
        private void ApplyToRuntime()
        {
            Cuboidf[] runtimeBoxes = new Cuboidf[boxes.Count];
            for (int i = 0; i < boxes.Count; i++)
            {
                runtimeBoxes[i] = Normalize(CloneBox(boxes[i]));
            }

            if (editBarrel)
            {
                BlockLargeBarrelSpout.SetBoxesFromDebug(runtimeBoxes);
                BlockLargeBarrelSpout.SetBlockOffsetFromDebug(selectedFacing, blockOffset);
            }
            else
            {
                BlockProduceStall.SetNorthBoxesFromDebug(threeSlots, runtimeBoxes);
                BlockProduceStall.SetBlockOffsetFromDebug(threeSlots, selectedFacing, blockOffset);
            }
            ClutterDebugState.RefreshNearby(capi);
        }

        /// <summary>
        /// Returns false for an empty list, so OnKeyDown leaves the key unhandled. Otherwise it
        /// shifts every box and applies the result.
        /// </summary>
        private bool ApplyAllBoxesOffset(float dx, float dy, float dz)
        {
            if (boxes.Count == 0)
            {
                return false;
            }

            for (int i = 0; i < boxes.Count; i++)
            {
                Cuboidf box = CloneBox(boxes[i]);
                box.Offset(dx, dy, dz);
                boxes[i] = Normalize(box);
            }

            ApplyToRuntime();
            SyncAllControls();
            return true;
        }

        /// <summary>
        /// Builds the JSON by hand. The Target line is written only for the barrel, and the offset
        /// key is BoxOffset for the barrel and BlockOffset for stalls. Numbers use the invariant
        /// culture, so the decimal mark is always a point, and "0.######" keeps at most six
        /// decimals with trailing zeros dropped: 0.25 stays 0.25 and 1.0 becomes 1.
        /// </summary>
        private string ExportBoxesJson()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("{");
            if (editBarrel)
            {
                builder.AppendLine("  \"Target\": \"largebarrelspout\",");
            }
            builder.AppendLine($"  \"Facing\": \"{selectedFacing}\",");
            builder.AppendLine(editBarrel ? "  \"BoxOffset\": {" : "  \"BlockOffset\": {");
            builder.AppendLine($"    \"x\": {blockOffset.X.ToString("0.######", CultureInfo.InvariantCulture)},");
            builder.AppendLine($"    \"y\": {blockOffset.Y.ToString("0.######", CultureInfo.InvariantCulture)},");
            builder.AppendLine($"    \"z\": {blockOffset.Z.ToString("0.######", CultureInfo.InvariantCulture)}");
            builder.AppendLine("  },");
            builder.AppendLine("  \"SelectionBoxes\": [");
            for (int i = 0; i < boxes.Count; i++)
            {
                Cuboidf box = Normalize(boxes[i]);
                builder.AppendLine("    {");
                builder.AppendLine($"      \"x1\": {box.X1.ToString("0.######", CultureInfo.InvariantCulture)},");
                builder.AppendLine($"      \"y1\": {box.Y1.ToString("0.######", CultureInfo.InvariantCulture)},");
                builder.AppendLine($"      \"z1\": {box.Z1.ToString("0.######", CultureInfo.InvariantCulture)},");
                builder.AppendLine($"      \"x2\": {box.X2.ToString("0.######", CultureInfo.InvariantCulture)},");
                builder.AppendLine($"      \"y2\": {box.Y2.ToString("0.######", CultureInfo.InvariantCulture)},");
                builder.AppendLine($"      \"z2\": {box.Z2.ToString("0.######", CultureInfo.InvariantCulture)}");
                builder.Append("    }");
                // A comma goes after every box but the last, so the array stays valid JSON.
                builder.AppendLine(i < boxes.Count - 1 ? "," : string.Empty);
            }
            builder.AppendLine("  ]");
            builder.Append('}');
            return builder.ToString();
        }

        /// <summary>
        /// The nudge mode decides between moving the block offset and moving all boxes. Both paths
        /// push the result to the runtime.
        /// </summary>
        private bool ApplyNudge(float dx, float dy, float dz)
        {
            if (!nudgeWholeStall)
            {
                return ApplyAllBoxesOffset(dx, dy, dz);
            }

            return ApplyBlockOffset(dx, dy, dz);
        }

        /// <summary>
        /// Adds the step to a new vector and always reports the key as handled, even when there are
        /// no boxes.
        /// </summary>
        private bool ApplyBlockOffset(float dx, float dy, float dz)
        {
            blockOffset = new Vec3f(blockOffset.X + dx, blockOffset.Y + dy, blockOffset.Z + dz);
            ApplyToRuntime();
            SyncAllControls();
            return true;
        }

        /// <summary>
        /// Choosing the facing already selected does nothing. Otherwise it loads the stored offset
        /// for the new facing without touching the boxes or writing anything to the runtime.
        /// </summary>
        private bool SetSelectedFacing(string facing)
        {
            string normalized = NormalizeFacing(facing);
            if (string.Equals(selectedFacing, normalized, StringComparison.Ordinal))
            {
                return true;
            }

            selectedFacing = normalized;
            blockOffset = editBarrel ? BlockLargeBarrelSpout.GetBlockOffsetForDebug(selectedFacing) : BlockProduceStall.GetBlockOffsetForDebug(threeSlots, selectedFacing);
            SyncAllControls();
            return true;
        }

        private string GetLayoutName()
        {
            return editBarrel ? "large barrel" : threeSlots ? "3-slot stall" : "2-slot stall";
        }

        private string GetBlockNudgeName()
        {
            return editBarrel ? "Barrel" : "Stall";
        }

        /// <summary>
        /// Maps null and every value other than east, south or west to north, so the offset lookups
        /// and the export only get one of four codes from here.
        /// </summary>
        private static string NormalizeFacing(string facing)
        {
            switch (facing)
            {
                case "east": return "east";
                case "south": return "south";
                case "west": return "west";
                default: return "north";
            }
        }

        /// <summary>
        /// Builds a new Cuboidf from the six corner values, so changing the copy leaves the source
        /// box unchanged.
        /// </summary>
        private static Cuboidf CloneBox(Cuboidf box)
        {
            return new Cuboidf(box.X1, box.Y1, box.Z1, box.X2, box.Y2, box.Z2);
        }

        /// <summary>
        /// Returns a new box with each axis ordered min to max and does not change its argument.
        /// </summary>
        private static Cuboidf Normalize(Cuboidf box)
        {
            return new Cuboidf(
                Math.Min(box.X1, box.X2),
                Math.Min(box.Y1, box.Y2),
                Math.Min(box.Z1, box.Z2),
                Math.Max(box.X1, box.X2),
                Math.Max(box.Y1, box.Y2),
                Math.Max(box.Z1, box.Z2));
        }

        /// <summary>
        /// Rounds to the nearest thousandth for the slider. For example, 0.2346 becomes 234.6 and
        /// then 235.
        /// </summary>
        private static int ToMilli(float value)
        {
            return (int)Math.Round(value * 1000f);
        }

        /// <summary>
        /// Uses the current culture, so the tooltip may show a comma as the decimal mark, unlike
        /// the JSON export. For example, 1250 shows as 1.250.
        /// </summary>
        private static string FormatMilli(int milli)
        {
            return (milli / 1000f).ToString("0.000");
        }

        /// <summary>
        /// Clamps the value into the range before setting it, with a step of 1. The tooltip text
        /// stays shown while the slider is at rest.
        /// </summary>
        private void ConfigureSlider(string key, int value, int min, int max, SliderTooltipDelegate tooltip)
        {
            GuiElementSlider slider = SingleComposer.GetSlider(key);
            slider.SetValues(GameMath.Clamp(value, min, max), min, max, 1);
            slider.OnSliderTooltip = tooltip;
            slider.ShowTextWhenResting = true;
        }
    }
}
