/*
 * Builds the client dialog for a sanctum station block entity and handles binding it to, or
 * releasing it from, the local player. When the dialog opens it claims a free "smallblockgui"
 * screen slot and picks a layout from Sanctum.IsSoulbound: an inert layout with a soulbind button,
 * or a bound layout that lists six grimoire slots using names and durabilities read from the
 * synced attribute tree. Soulbinding checks the player's current mana against half of their total
 * max mana, then sends packets, updates the local sanctum and player attributes, rebuilds the
 * dialog, and sends one memorize packet per filled grimoire slot. Releasing undoes the local state
 * and switches back to the inert layout, while a separate overlay composer is rebuilt every 3D
 * frame for as long as the sanctum is bound.
 */
using Cairo;
using dravolor.src.common.blockentity.station;
using dravolor.src.system;
using dravolor.src.system.enums;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.client.dialog.stations
{
    /// <summary>
    /// Dialog for a BlockEntityStationSanctumRM; the GuiDialogBlockEntity base supplies capi,
    /// BlockEntityPosition, Attributes and the composer collection that the setup methods below
    /// fill in.
    /// </summary>
    public class GuiDialogStationSanctumRM : GuiDialogBlockEntity
    {
        /// <summary>
        /// Set to capi.ElapsedMilliseconds each time SetupDialogMainInert or SetupDialogMain
        /// finishes composing its layout.
        /// </summary>
        private long lastRedrawMs;

        #region Properties

        /// <summary>
        /// Placement values that the base dialog class reads when it shows the dialog floating near
        /// the block.
        /// </summary>
        protected override double FloatyDialogPosition => 0.6;
        protected override double FloatyDialogAlign => 0.8;
        /// <summary>
        /// Ordering value relative to other open dialogs.
        /// </summary>
        public override double DrawOrder => 0.2;
        /// <summary>
        /// Block entity whose IsSoulbound, SoulboundPlayerID and inventory drive which layout is
        /// built; it stays null if the constructor returns early on a duplicate.
        /// </summary>
        public BlockEntityStationSanctumRM Sanctum { get; set; }
        /// <summary>
        /// Set to 0 in the constructor; OnBeforeRenderFrame3D wraps it back to 0 whenever it
        /// exceeds 100, so a value of 101 becomes 0 on the next frame.
        /// </summary>
        public int researchingcounter { get; set; }
        /// <summary>
        /// Player passed in at construction; soulbind and release write the sanctum position into
        /// its WatchedAttributes, and soulbind compares its PlayerUID with
        /// Sanctum.SoulboundPlayerID.
        /// </summary>
        public EntityPlayer OwningPlayer { get; set; }
        /// <summary>
        /// Composer key for the bound layout and also the prefix for the inert key ("-Inert" plus
        /// position) and the overlay key ("-overlay").
        /// </summary>
        protected string GuiDialogSanctumMainTextOnly => "gui-dialog-oculus-main_rm";
        /// <summary>
        /// Attribute key for the total processing time, which OnBgDraw uses as the divisor.
        /// </summary>
        protected string SanctumInputItemProcessingTimeTextOnly => "blockentity-oculus-inputitemprocessingtime_rm"; // only for update fuel overlay
        /// <summary>
        /// Attribute key for the elapsed processing counter, which OnBgDraw uses as the numerator.
        /// </summary>
        protected string SanctumInputItemProcessCounterTextOnly => "blockentity-oculus-inputitemprocesscounter_rm";// only for update fuel overlay
        /// <summary>
        /// Screen slot claimed in OnGuiOpened and released in OnGuiClosed; the same value must be
        /// kept between the two calls so the slot that was occupied is the one freed.
        /// </summary>
        private EnumPosFlag screenPos;

        #endregion Properties

        /// <summary>
        /// Only stores references and hooks up the attribute tree; no composer is built here,
        /// because building waits for OnGuiOpened.
        /// </summary>
        public GuiDialogStationSanctumRM(string dialogTitleIn, EntityPlayer playerIn, BlockEntityStationSanctumRM oculusIn, InventoryBase inventoryIn, BlockPos blockentitypositionIn, SyncedTreeAttribute treeIn, ICoreClientAPI capiIn)
            : base(dialogTitleIn, inventoryIn, blockentitypositionIn, capiIn)
        {
            // If the base constructor flagged this as a second dialog for the same block, nothing
            // is wired up; Sanctum stays null, so RunAllSetupDialogs later builds no composer.
            if (IsDuplicate) return;

            this.Sanctum = oculusIn;
            this.OwningPlayer = playerIn;
            // Registers OnAttributesModified with the synced tree, then makes that tree the
            // Attributes source for every later GetString and GetFloat lookup in the layouts and
            // in OnBgDraw.
            treeIn.OnModified.Add(new TreeModifiedListener() { listener = OnAttributesModified });
            Attributes = treeIn;
            researchingcounter = 0;
        }

        /// <summary>
        /// Single entry point for rebuilding the dialog, called on open, after soulbinding and
        /// after release; whether the sanctum is bound decides between the inert and the bound
        /// layout.
        /// </summary>
        private void RunAllSetupDialogs()
        {
            // Removes every composer first, including the overlay, so the inert and bound layouts,
            // which use different keys, never stay registered together.
            ClearComposers();
            if (Sanctum != null)
            {
                if (!Sanctum.IsSoulbound)
                {
                    SetupDialogMainInert();
                }
                else
                {
                    SetupDialogMain();
                }
            }
        }

        /// <summary>
        /// Compact 250x86 layout with a background image and a soulbind button; the hover text
        /// shows the mana needed, which is half of total max mana truncated to an int, so 75 max
        /// gives 37.
        /// </summary>
        private void SetupDialogMainInert()
        {
            // This fixed child sets the size that the fill bounds below shrink to through
            // FitToChildren.
            ElementBounds smeltingButtonBounds = ElementBounds.Fixed(0.0, 0, 250, 86);

            ElementBounds smeltingDialogBounds = ElementBounds.Fill.WithFixedPadding(0.0);
            smeltingDialogBounds.BothSizing = ElementSizing.FitToChildren;
            smeltingDialogBounds.WithChildren(smeltingButtonBounds);

            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterMiddle);

            ElementBounds SlotSourceBounds_1 = ElementStdBounds.SlotGrid(EnumDialogArea.None, 36, 126, 1, 1);
            ElementBounds SlotSourceBounds_2 = ElementStdBounds.SlotGrid(EnumDialogArea.None, 133, 126, 1, 1);
            ElementBounds SlotSourceBounds_3 = ElementStdBounds.SlotGrid(EnumDialogArea.None, 36, 195, 1, 1);
            ElementBounds SlotSourceBounds_4 = ElementStdBounds.SlotGrid(EnumDialogArea.None, 133, 195, 1, 1);

            // Gui elements bg images
            ElementBounds SanctumBGImage = ElementBounds.Fixed(0.0, 30, 250, 86);

            // Gui inventory slots
            int scalePlus5x = 0;
            int scalePlus17y = 0;
            int scalePlus27y = 0;
            bool slot5Unlocked = false;

            ElementBounds FuelTimeBounds = ElementBounds.Fixed(73 + scalePlus5x, 237, 120, 30); // Flame r 1
            ElementBounds slotBounds0 = ElementBounds.Fixed(26, 56, 42, 42); // Item Slot 1
            ElementBounds slotBounds1 = ElementBounds.Fixed(78, 56, 42, 42); // Item Slot 2
            ElementBounds slotBounds2 = ElementBounds.Fixed(130, 56, 42, 42); // Item Slot 3
            ElementBounds slotBounds3 = ElementBounds.Fixed(182, 56, 42, 42); // Item Slot 4
            ElementBounds slotBounds4 = ElementBounds.Fixed(101, 238, 100, 100); // Item Slot Output
            ElementBounds Hoverbuttonbounds = ElementStdBounds.SlotGrid(EnumDialogArea.LeftTop, 6, 52, 1, 1); // Heat indicator icon Hover Text Area
            ElementBounds slotBoundsOverlay0 = ElementBounds.Fixed(23, 53, 48, 48); // Item Slot 1 overlay
            ElementBounds slotBoundsOverlay1 = ElementBounds.Fixed(75, 53, 48, 48); // Item Slot 2 overlay
            ElementBounds slotBoundsOverlay2 = ElementBounds.Fixed(127, 53, 48, 48); // Item Slot 3 overlay
            ElementBounds slotBoundsOverlay3 = ElementBounds.Fixed(179, 53, 48, 48); // Item Slot 4 overlay

            // The button and its hover text share these bounds, so hovering over the button shows
            // the mana requirement.
            ElementBounds buttonbounds = ElementBounds.Fixed(54, 52, 142, 42); // button size for other window styles
            ElementBounds spropertyBounds = ElementBounds.Fixed(25, 136, 160, 25);

            // The key includes the block position, so each sanctum's inert composer is registered
            // under its own name.
            SingleComposer = capi.Gui.CreateCompo(GuiDialogSanctumMainTextOnly + "-Inert" + BlockEntityPosition, dialogBounds)
                .AddShadedDialogBG(smeltingDialogBounds.WithFixedSize(250, 86), true)
                .AddDialogTitleBar(Lang.Get("dravolor:gui-sanctum"), OnTitleBarClose)
                .BeginChildElements(smeltingDialogBounds)// starts here
                .AddStaticImage(new AssetLocation("dravolor", "dialogs/sanctum/sanctumbginert.png"), SanctumBGImage, Operator.Over)
                .AddButton(Lang.Get("dravolor:gui-sanctum-soulbind"), OnSoulbind, buttonbounds, CairoFont.WhiteDetailText().WithOrientation(EnumTextOrientation.Center).WithFontSize(20f).WithWeight(FontWeight.Bold).WithStroke(ColorUtil.BlackArgbDouble, 3.0), EnumButtonStyle.None, "buttonsoulbind")
                .AddHoverText(Lang.Get("dravolor:gui-sanctum-requires50ofplayersmaxmana", (int)(capi.World.Player.Entity.WatchedAttributes.GetInt("entitybehavior-resource-totalmaxmana_rm", 0) * 0.5f)), CairoFont.WhiteDetailText().WithOrientation(EnumTextOrientation.Center), 250, buttonbounds)

                .EndChildElements()
                .Compose();

            // Timestamp of this compose, taken after Compose has returned.
            lastRedrawMs = capi.ElapsedMilliseconds;
        }

        /// <summary>
        /// Bound 250x270 layout with a release button, a title and one text line per slot for
        /// inventory indices 0 to 5, so Sanctum.Inventory must hold at least six slots. Each index
        /// gets exactly one of two AddIf branches: a filled slot shows its "slotNname" and
        /// "slotNdurability" attributes, and an empty slot shows the empty label. Lines for indices
        /// 0 to 4 share descriptiontextBounds1 and are pushed down by leading newlines, so index 3
        /// starts with three newlines and renders on the fourth line. Index 5 uses
        /// descriptiontextBounds2, which sits 15 pixels lower (193 against 178), with four
        /// newlines.
        /// </summary>
        private void SetupDialogMain()
        {
            ElementBounds smeltingButtonBounds = ElementBounds.Fixed(0.0, 0.0, 250, 270);
            ElementBounds smeltingDialogBounds = ElementBounds.Fill.WithFixedPadding(0.0);
            smeltingDialogBounds.BothSizing = ElementSizing.FitToChildren;
            smeltingDialogBounds.WithChildren(smeltingButtonBounds);

            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterMiddle);
            ElementBounds SlotSourceBounds_1 = ElementStdBounds.SlotGrid(EnumDialogArea.None, 36, 126, 1, 1);
            ElementBounds SlotSourceBounds_2 = ElementStdBounds.SlotGrid(EnumDialogArea.None, 133, 126, 1, 1);
            ElementBounds SlotSourceBounds_3 = ElementStdBounds.SlotGrid(EnumDialogArea.None, 36, 195, 1, 1);
            ElementBounds SlotSourceBounds_4 = ElementStdBounds.SlotGrid(EnumDialogArea.None, 133, 195, 1, 1);

            // Gui elements bg images
            ElementBounds SanctumBGImage = ElementBounds.Fixed(0, 30, 250, 270);

            // Gui text lines
            ElementBounds descriptiontextBounds1 = ElementBounds.Fixed(20, 178, 226, 16);
            // Second text box for the sixth slot, placed one line-height below the first box.
            ElementBounds descriptiontextBounds2 = ElementBounds.Fixed(20, 193, 226, 16);

            ElementBounds buttonbounds = ElementBounds.Fixed(54, 52, 142, 42); // button size for other window styles
            // Zero width and height are fine here because the title is added with
            // AddStaticTextAutoBoxSize, which sizes the box from the text.
            ElementBounds descriptiontitleBounds = ElementBounds.Fixed(45, 130, 0, 0); // active grimoires title

            // Unlike the inert key, this key has no position appended.
            SingleComposer = capi.Gui.CreateCompo(GuiDialogSanctumMainTextOnly, dialogBounds)
                .AddShadedDialogBG(smeltingDialogBounds.WithFixedSize(250, 270), true)
                .AddDialogTitleBar(Lang.Get("dravolor:gui-sanctum"), OnTitleBarClose)
                .BeginChildElements(smeltingDialogBounds)// starts here
                .AddStaticImage(new AssetLocation("dravolor", "dialogs/sanctum/sanctumbg.png"), SanctumBGImage, Operator.Over)
                .AddButton(Lang.Get("dravolor:gui-sanctum-release"), OnRemoveSoulbind, buttonbounds, CairoFont.WhiteDetailText().WithOrientation(EnumTextOrientation.Center).WithFontSize(20f).WithWeight(FontWeight.Bold).WithStroke(ColorUtil.BlackArgbDouble, 3.0), EnumButtonStyle.None, "buttonrelease")
                .AddStaticTextAutoBoxSize(Lang.Get("dravolor:gui-sanctum-activegrimoires"), CairoFont.WhiteDetailText().WithOrientation(EnumTextOrientation.Left).WithFontSize(20f).WithWeight(FontWeight.Bold).WithStroke(ColorUtil.BlackArgbDouble, 3.0), EnumTextOrientation.Left, descriptiontitleBounds)
                .AddIf(!Sanctum.Inventory[0].Empty)
                    .AddStaticText(Lang.Get("1: {0} ({1}%)", Attributes.GetString("slot0name"), Attributes.GetString("slot0durability")), CairoFont.WhiteDetailText().WithOrientation(EnumTextOrientation.Left).WithFontSize(12f).WithWeight(FontWeight.Bold).WithStroke(ColorUtil.BlackArgbDouble, 3.0), EnumTextOrientation.Left, descriptiontextBounds1, null)
                .EndIf()
                .AddIf(Sanctum.Inventory[0].Empty)
                    .AddStaticText("1: " + Lang.Get("dravolor:gui-sanctum-empty"), CairoFont.WhiteDetailText().WithOrientation(EnumTextOrientation.Left).WithFontSize(12f).WithWeight(FontWeight.Bold).WithStroke(ColorUtil.BlackArgbDouble, 3.0), EnumTextOrientation.Left, descriptiontextBounds1, null)
                .EndIf()

                .AddIf(!Sanctum.Inventory[1].Empty)
                    .AddStaticText(Lang.Get("\n2: {0} ({1}%)", Attributes.GetString("slot1name"), Attributes.GetString("slot1durability")), CairoFont.WhiteDetailText().WithOrientation(EnumTextOrientation.Left).WithFontSize(12f).WithWeight(FontWeight.Bold).WithStroke(ColorUtil.BlackArgbDouble, 3.0), EnumTextOrientation.Left, descriptiontextBounds1, null)
                .EndIf()
                .AddIf(Sanctum.Inventory[1].Empty)
                    .AddStaticText("\n2: " + Lang.Get("dravolor:gui-sanctum-empty"), CairoFont.WhiteDetailText().WithOrientation(EnumTextOrientation.Left).WithFontSize(12f).WithWeight(FontWeight.Bold).WithStroke(ColorUtil.BlackArgbDouble, 3.0), EnumTextOrientation.Left, descriptiontextBounds1, null)
                .EndIf()

                .AddIf(!Sanctum.Inventory[2].Empty)
                    .AddStaticText(Lang.Get("\n\n3: {0} ({1}%)", Attributes.GetString("slot2name"), Attributes.GetString("slot2durability")), CairoFont.WhiteDetailText().WithOrientation(EnumTextOrientation.Left).WithFontSize(12f).WithWeight(FontWeight.Bold).WithStroke(ColorUtil.BlackArgbDouble, 3.0), EnumTextOrientation.Left, descriptiontextBounds1, null)
                .EndIf()
                .AddIf(Sanctum.Inventory[2].Empty)
                    .AddStaticText("\n\n3: " + Lang.Get("dravolor:gui-sanctum-empty"), CairoFont.WhiteDetailText().WithOrientation(EnumTextOrientation.Left).WithFontSize(12f).WithWeight(FontWeight.Bold).WithStroke(ColorUtil.BlackArgbDouble, 3.0), EnumTextOrientation.Left, descriptiontextBounds1, null)
                .EndIf()

                .AddIf(!Sanctum.Inventory[3].Empty)
                    .AddStaticText(Lang.Get("\n\n\n4: {0} ({1}%)", Attributes.GetString("slot3name"), Attributes.GetString("slot3durability")), CairoFont.WhiteDetailText().WithOrientation(EnumTextOrientation.Left).WithFontSize(12f).WithWeight(FontWeight.Bold).WithStroke(ColorUtil.BlackArgbDouble, 3.0), EnumTextOrientation.Left, descriptiontextBounds1, null)
                .EndIf()
                .AddIf(Sanctum.Inventory[3].Empty)
                    .AddStaticText("\n\n\n4: " + Lang.Get("dravolor:gui-sanctum-empty"), CairoFont.WhiteDetailText().WithOrientation(EnumTextOrientation.Left).WithFontSize(12f).WithWeight(FontWeight.Bold).WithStroke(ColorUtil.BlackArgbDouble, 3.0), EnumTextOrientation.Left, descriptiontextBounds1, null)
                .EndIf()

                .AddIf(!Sanctum.Inventory[4].Empty)
                    .AddStaticText(Lang.Get("\n\n\n\n5: {0} ({1}%)", Attributes.GetString("slot4name"), Attributes.GetString("slot4durability")), CairoFont.WhiteDetailText().WithOrientation(EnumTextOrientation.Left).WithFontSize(12f).WithWeight(FontWeight.Bold).WithStroke(ColorUtil.BlackArgbDouble, 3.0), EnumTextOrientation.Left, descriptiontextBounds1, null)
                .EndIf()
                .AddIf(Sanctum.Inventory[4].Empty)
                    .AddStaticText("\n\n\n\n5: " + Lang.Get("dravolor:gui-sanctum-empty"), CairoFont.WhiteDetailText().WithOrientation(EnumTextOrientation.Left).WithFontSize(12f).WithWeight(FontWeight.Bold).WithStroke(ColorUtil.BlackArgbDouble, 3.0), EnumTextOrientation.Left, descriptiontextBounds1, null)
                .EndIf()

                .AddIf(!Sanctum.Inventory[5].Empty)// textbox bounds2 -- next line
                    .AddStaticText(Lang.Get("\n\n\n\n6: {0} ({1}%)", Attributes.GetString("slot5name"), Attributes.GetString("slot5durability")), CairoFont.WhiteDetailText().WithOrientation(EnumTextOrientation.Left).WithFontSize(12f).WithWeight(FontWeight.Bold).WithStroke(ColorUtil.BlackArgbDouble, 3.0), EnumTextOrientation.Left, descriptiontextBounds2, null)
                .EndIf()
                .AddIf(Sanctum.Inventory[5].Empty)
                    .AddStaticText("\n\n\n\n6: " + Lang.Get("dravolor:gui-sanctum-empty"), CairoFont.WhiteDetailText().WithOrientation(EnumTextOrientation.Left).WithFontSize(12f).WithWeight(FontWeight.Bold).WithStroke(ColorUtil.BlackArgbDouble, 3.0), EnumTextOrientation.Left, descriptiontextBounds2, null)
                .EndIf()

                .EndChildElements()
                .Compose();

            // Timestamp of this compose, taken after Compose has returned.
            lastRedrawMs = capi.ElapsedMilliseconds;
        }

        /// <summary>
        /// Builds an overlay composer with no elements under the "-overlay" key and attaches it to
        /// the main dialog's bounds; OnBeforeRenderFrame3D calls this on every frame while the
        /// sanctum is bound, so the composer is rebuilt each frame.
        /// </summary>
        private void SetupDialogMainOverlay()
        {
            ElementBounds overlayBounds = ElementBounds.Fixed(0.0, 0.0, 250, 360);
            ElementBounds overlayDialogBounds = ElementBounds.Fill.WithFixedPadding(0.0);
            overlayDialogBounds.BothSizing = ElementSizing.FitToChildren;
            overlayDialogBounds.WithChildren(overlayBounds);

            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterMiddle);

            // Gui elements bg images
            BlockEntityStationSanctumRM blockSomnomRuneEntity = capi.World.BlockAccessor.GetBlockEntity(BlockEntityPosition) as BlockEntityStationSanctumRM;

            // At 0 it leaves tubeBounds0 at its full 142-pixel height.
            float barHeight = 0;// useful for pie overlays

            ElementBounds labelBounds = ElementBounds.Fixed(39, 184, 87, 22);
            ElementBounds fuelBarBounds = ElementBounds.Fixed(205, 99, 21, 142);

            ElementBounds slotBoundsOverlay0 = ElementBounds.Fixed(23, 38, 48, 48); // Item Slot 1 overlay
            ElementBounds slotBoundsOverlay1 = ElementBounds.Fixed(75, 38, 48, 48); // Item Slot 2 overlay
            ElementBounds slotBoundsOverlay2 = ElementBounds.Fixed(127, 38, 48, 48); // Item Slot 3 overlay
            ElementBounds slotBoundsOverlay3 = ElementBounds.Fixed(179, 38, 48, 48); // Item Slot 4 overlay

            ElementBounds spropertyBounds = ElementBounds.Fixed(25, 146, 160, 25);
            ElementBounds spropertyBounds1 = ElementBounds.Fixed(25, 288, 160, 25);
            ElementBounds spropertyBounds2 = ElementBounds.Fixed(25, 308, 160, 25);

            // Gui text lines
            ElementBounds textBounds1 = ElementBounds.Fixed(25, 328, 160, 25);// unused
            ElementBounds textBounds2 = ElementBounds.Fixed(205, 99, 21, 150); // tube overlay
            ElementBounds textBounds3 = ElementBounds.Fixed(0, 15, 250, 300); // active grimoires ui element bounds
            // The height is 142 minus barHeight; with barHeight at 0 this gives 142, the same as
            // fuelBarBounds.
            ElementBounds tubeBounds0 = ElementBounds.Fixed(205, 99, 21, 142).WithFixedHeight(142 - barHeight); // Pie overlay

            Composers[GuiDialogSanctumMainTextOnly + "-overlay"] =
                capi.Gui
                .CreateCompo(GuiDialogSanctumMainTextOnly + "-overlay", dialogBounds)
                .BeginChildElements(overlayDialogBounds)// starts here


                .EndChildElements()
                ;
            // Parenting to SingleComposer.Bounds positions the overlay relative to the current
            // main layout, so SingleComposer must already exist, and this has to happen before
            // Compose so layout is computed against that parent.
            Composers[GuiDialogSanctumMainTextOnly + "-overlay"].Bounds.WithParent(SingleComposer.Bounds);
            // Compose is called only after the parent has been set.
            Composers[GuiDialogSanctumMainTextOnly + "-overlay"].Compose(true);
        }

        /// <summary>
        /// Listener on the synced tree; it returns when the dialog is closed, and attribute changes
        /// do not trigger a rebuild here, so the layouts show the values from their last compose.
        /// </summary>
        private void OnAttributesModified()
        {
            // Guard for the closed dialog.
            if (!IsOpened()) return;
        }

        /// <summary>
        /// Draws a flame icon, then redraws it filled with a gradient but clipped to a height
        /// proportional to progress. With a counter of 30 and a time of 120, processness = 210 -
        /// 210 * 0.25 = 157.5, so the clip rectangle runs from y 157.5 with height 52.5 and fills
        /// the bottom quarter.
        /// </summary>
        private void OnBgDraw(Context ctx, ImageSurface surface, ElementBounds currentBounds)
        {
            // Processing indication
            ctx.Save();
            // The translate and quarter scale map the flame's 210-unit drawing space onto a small
            // icon at (5, 53); ctx.Save above and ctx.Restore at the end undo this matrix and the
            // clip.
            Matrix m = ctx.Matrix;
            m.Translate(GuiElement.scaled(5), GuiElement.scaled(53));
            m.Scale(GuiElement.scaled(0.25), GuiElement.scaled(0.25));
            ctx.Matrix = m;
            // First pass draws the flame outline before the clip is applied.
            capi.Gui.Icons.DrawFlame(ctx, 3, true, true);

            // At a counter of 0 processness is 210 and the clip has zero height, so only the
            // outline from the first pass shows.
            double processness = 210f - 210f * (Attributes.GetFloat(SanctumInputItemProcessCounterTextOnly, 0f) / Attributes.GetFloat(SanctumInputItemProcessingTimeTextOnly, 0f));
            ctx.Rectangle(0, processness, 200, 210 - processness);
            ctx.Clip();

            // Vertical gradient from scaled(250) up to 0, blending between the two color stops
            // below.
            LinearGradient lg = new LinearGradient(0, GuiElement.scaled(250), 0, 0);
            lg.AddColorStop(0, new Color(1, 0.5, 1, 1));
            lg.AddColorStop(1, new Color(0.25, 0.25, 1, 1));

            ctx.SetSource(lg);
            capi.Gui.Icons.DrawFlame(ctx, 0, false, false);

            // The gradient is disposed only after DrawFlame has filled with it.
            lg.Dispose();

            ctx.Restore();
        }

        /// <summary>
        /// Rebuilds the bound layout through EnqueueMainThreadTask so the composing runs on the
        /// client main thread; it always builds the bound layout regardless of IsSoulbound.
        /// </summary>
        private void OnInventorySlotModified(int slotid)
        {
            capi.Event.EnqueueMainThreadTask(SetupDialogMain, "setupdlgoculus");
        }

        /// <summary>
        /// Sends an arbitrary packet object to the block entity at this dialog's position on the
        /// server.
        /// </summary>
        private void SendInvPacket(object packet)
        {
            capi.Network.SendBlockEntityPacket(BlockEntityPosition.X, BlockEntityPosition.Y, BlockEntityPosition.Z, packet);
        }

        /// <summary>
        /// Title bar close handler; TryClose goes through the base dialog's normal closing path,
        /// including OnGuiClosed.
        /// </summary>
        private void OnTitleBarClose()
        {
            TryClose();
        }

        /// <summary>
        /// Soulbind button handler. Nothing happens when the player has no "currentmana" watched
        /// attribute. The threshold is (int)(totalmaxmana * 0.5), so with 75 max a current mana of
        /// 37 passes and 36 fails.
        /// </summary>
        private bool OnSoulbind()
        {
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-resource-currentmana_rm"))
            {
                if (capi.World.Player.Entity.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) >= (int)(capi.World.Player.Entity.WatchedAttributes.GetInt("entitybehavior-resource-totalmaxmana_rm", 0) * 0.5f))
                {
                    // The server is told first, and then local state is set right away so the
                    // rebuild below can use it.
                    RMHelpers.SendPacketSanctumSoulbindPlayerID(capi.World, BlockEntityPosition, true);
                    // Must be true before RunAllSetupDialogs so that the bound layout is chosen.
                    Sanctum.IsSoulbound = true;
                    // Must be set before the loop, whose memorize branch runs only when
                    // OwningPlayer's UID equals this value, meaning the owning player is the local
                    // player.
                    Sanctum.SoulboundPlayerID = capi.World.Player.PlayerUID;
                    // Stores the sanctum coordinates on the player; release resets them to 0, 0,
                    // 0.
                    OwningPlayer.WatchedAttributes.SetInt("entityplayer-watchedattributes-sanctumbound-posx_rm", BlockEntityPosition.X);
                    OwningPlayer.WatchedAttributes.SetInt("entityplayer-watchedattributes-sanctumbound-posy_rm", BlockEntityPosition.Y);
                    OwningPlayer.WatchedAttributes.SetInt("entityplayer-watchedattributes-sanctumbound-posz_rm", BlockEntityPosition.Z);

                    // Consumes the same half-of-max amount that the check above required.
                    RMHelpers.SendPacketPlayerManaConsumed(capi.World, (int)(capi.World.Player.Entity.WatchedAttributes.GetInt("entitybehavior-resource-totalmaxmana_rm", 0) * 0.5f), 0);
                    // Rebuild happens after the state change so the bound layout replaces the
                    // inert one.
                    RunAllSetupDialogs();
                    RMHelpers.SendPacketPlayerMagicalAchievementUnlock(capi.World, EAchievementTriggers.achievementsanctum.ToString(), true);
                    // assign grimoire attributes with dumps
                    for (int i = 0; i < Sanctum.inv.Count; i++)
                    {
                        // With baseIndex at 0, currentIndex equals i, and the modulo keeps it in
                        // range; with Count 6, i = 5 gives 5.
                        int baseIndex = 0;
                        int currentIndex = (baseIndex + i) % Sanctum.inv.Count;

                        // Empty slots are skipped entirely, including MarkDirty.
                        if (!Sanctum.inv[currentIndex].Empty)
                        {
                            ItemStack grimoire = Sanctum.inv[currentIndex].Itemstack;
                            if (Sanctum.IsSoulbound && OwningPlayer.PlayerUID.Equals(Sanctum.SoulboundPlayerID))
                            {
                                if (Sanctum.inv[currentIndex] != null && grimoire != null)
                                {
                                    // A stack with more than one attribute counts as initialized,
                                    // and its stored spell values are sent with 0 as the default
                                    // for any missing key.
                                    if (grimoire.Attributes.Count > 1)
                                    {
                                        RMHelpers.SendPacketPlayerSanctumSoulboundItemGrimoireSpellMemorize(OwningPlayer.World, currentIndex,
                                            grimoire.Collectible.LastCodePart(), grimoire.Attributes.GetInt("itemstack-attribute-grimoire-manacost_rm", 0),
                                            grimoire.Attributes.GetFloat("itemstack-attribute-grimoire-casttime_rm", 0),
                                            grimoire.Attributes.GetFloat("itemstack-attribute-grimoire-duration_rm", 0),
                                            grimoire.Attributes.GetFloat("itemstack-attribute-grimoire-damage_rm", 0),
                                            grimoire.Attributes.GetFloat("itemstack-attribute-grimoire-stats_rm", 0),
                                            grimoire.Attributes.GetFloat("itemstack-attribute-grimoire-effect_rm", 0),
                                            grimoire.Attributes.GetFloat("itemstack-attribute-grimoire-range_rm", 0));
                                    }
                                    else // if the item as not gone through init assignment
                                    {
                                        // Fallback for uninitialized stacks; every value starts at
                                        // 0 and stays 0 if the spell code is not in the
                                        // dictionary, but the packet is still sent.
                                        int cost = 0;
                                        float casttime = 0;
                                        float duration = 0;
                                        float damage = 0;
                                        float stats = 0;
                                        float effect = 0;
                                        float range = 0;
                                        // Lookup key is the last part of the item code, the same
                                        // key the initialized branch sends as the spell
                                        // identifier.
                                        if (DravoLor.FullSpellDictionary.ContainsKey(grimoire.Collectible.LastCodePart()))
                                        {
                                            cost = DravoLor.FullSpellDictionary[grimoire.Collectible.LastCodePart()].ManaCost;
                                            casttime = DravoLor.FullSpellDictionary[grimoire.Collectible.LastCodePart()].CastTime;
                                            duration = DravoLor.FullSpellDictionary[grimoire.Collectible.LastCodePart()].Duration;
                                            damage = DravoLor.FullSpellDictionary[grimoire.Collectible.LastCodePart()].Damage;
                                            stats = DravoLor.FullSpellDictionary[grimoire.Collectible.LastCodePart()].Stats;
                                            effect = DravoLor.FullSpellDictionary[grimoire.Collectible.LastCodePart()].Effect;
                                            range = DravoLor.FullSpellDictionary[grimoire.Collectible.LastCodePart()].Range;
                                        }
                                        RMHelpers.SendPacketPlayerSanctumSoulboundItemGrimoireSpellMemorize(OwningPlayer.World, currentIndex, grimoire.Collectible.LastCodePart(),
                                            cost, casttime, duration, damage, stats, effect, range);
                                    }
                                }
                            }
                            // Runs for every non-empty slot, whether or not a memorize packet was
                            // sent.
                            Sanctum.MarkDirty(true);
                        }
                    }
                }
                else
                {
                    // Server-side message key sent when current mana is below the threshold.
                    RMHelpers.SendPacketPlayerMessage(capi.World, "msg-world-sanctumnotenoughmanatosoulbind");
                }
            }
            // Returns true on every path, including the insufficient-mana and missing-attribute
            // cases.
            return true;
        }

        /// <summary>
        /// Release button handler; it tells the server, resets the local owner to "none" and the
        /// player's stored position to 0, 0, 0, then rebuilds, which switches to the inert layout
        /// because IsSoulbound is now false.
        /// </summary>
        private bool OnRemoveSoulbind()
        {
            RMHelpers.SendPacketSanctumReleasePlayerID(capi.World, BlockEntityPosition, false);
            Sanctum.IsSoulbound = false;
            Sanctum.SoulboundPlayerID = "none";
            OwningPlayer.WatchedAttributes.SetInt("entityplayer-watchedattributes-sanctumbound-posx_rm", 0);
            OwningPlayer.WatchedAttributes.SetInt("entityplayer-watchedattributes-sanctumbound-posy_rm", 0);
            OwningPlayer.WatchedAttributes.SetInt("entityplayer-watchedattributes-sanctumbound-posz_rm", 0);
            RunAllSetupDialogs();
            return true;
        }

        /// <summary>
        /// Handler that performs no action and reports the event as handled.
        /// </summary>
        private bool OnPoweredOn()
        {
            return true;
        }

        /// <summary>
        /// Calls the base first, claims a free small block GUI slot, and only then builds the
        /// composers.
        /// </summary>
        public override void OnGuiOpened()
        {
            base.OnGuiOpened();
            screenPos = GetFreePos("smallblockgui");
            // Marks the chosen slot as occupied so that other block dialogs pick a different one.
            OccupyPos("smallblockgui", screenPos);

            RunAllSetupDialogs();
        }

        /// <summary>
        /// Releases the slot stored in screenPos after base closing has run.
        /// </summary>
        public override void OnGuiClosed()
        {
            string blockEntityCode = GuiDialogSanctumMainTextOnly;

            base.OnGuiClosed();
            FreePos("smallblockgui", screenPos);
        }

        /// <summary>
        /// Runs each rendered frame; while the sanctum is bound it rebuilds the overlay composer,
        /// and it keeps researchingcounter from going above 100 between frames.
        /// </summary>
        public override void OnBeforeRenderFrame3D(float deltaTime)
        {
            base.OnBeforeRenderFrame3D(deltaTime);
            if (Sanctum != null)
            {
                if (Sanctum.IsSoulbound)
                {
                    SetupDialogMainOverlay();
                }
            }

            if (researchingcounter > 100)
            {
                researchingcounter = 0;
            }
        }

        /// <summary>
        /// Fills a black 21x142 rectangle, matching the size of fuelBarBounds; FillPreserve keeps
        /// the path so Stroke then outlines the same rectangle with the same black source.
        /// </summary>
        private void onDrawFuelBarImage(Context ctx, ImageSurface surface, ElementBounds currentBounds)
        {
            ctx.Rectangle(0.0, 0.0, 21, 142);
            ctx.SetSourceRGBA(0.0, 0.0, 0.0, 1.0);
            ctx.FillPreserve();
            ctx.Stroke();
        }

        /// <summary>
        /// Returns an empty string in every case.
        /// </summary>
        private string CalcFuelTime()
        {
            string burntimeValueString = "";
            return burntimeValueString;
        }
    }
}
