/*
 * Builds the client window for a station block: a lacrima item slot, a pair of image buttons that
 * switch the block between two lacrima modes, and a separate overlay composer that prints stored
 * essence as "current / max". Opening the dialog subscribes to slot changes, claims a free screen
 * position and builds both composers; closing undoes each of those steps. A slot change or a mode
 * click rebuilds both composers from current state, so what is shown is fixed at each rebuild
 * rather than updated element by element. Mode clicks send a packet carrying the block position to
 * the server and also flip the flag on the local block entity so the rebuild shows the new mode at
 * once. The overlay reads the block entity from the world at the dialog's position, and takes its
 * text colour from the synced attribute tree passed to the constructor.
 */
using Cairo;
using dravolor.src.common;
using dravolor.src.common.blockentity.station;
using dravolor.src.system;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.dialog.stations
{
    public class GuiDialogStationDevouringVoidRM : GuiDialogBlockEntity
    {
        /// <summary>
        /// Block entity handed in at construction; its lacrima slot index and storage-mode flag
        /// drive the main layout, and the mode buttons write the flag here.
        /// </summary>
        public BlockEntityStationDevouringVoidRM DevouringVoid { get; set; }
        /// <summary>
        /// Language-style key used as the main composer's name prefix; the overlay composer appends
        /// "-overlay" to it.
        /// </summary>
        protected string GuiDialogDevouringVoidMainTextOnly { get; } = "gui-dialog-obelisk-main_rm";
        /// <summary>
        /// Attribute keys read from the synced tree by the flame drawing methods, as numerator and
        /// denominator of a progress fraction.
        /// </summary>
        protected string DevouringVoidInputItemProcessingTimeMaxTextOnly { get; } = "blockentity-nexus-inputitemprocessingtime_rm";
        protected string DevouringVoidInputItemProcessCounterTextOnly { get; } = "blockentity-nexus-inputitemprocesscounter_rm";
        protected string DevouringVoidInputItemCraftingProcessingTimeMaxTextOnly { get; } = "blockentity-nexus-inputitemcraftingprocessingtime_rm";
        protected string DevouringVoidInputItemCraftingProcessCounterTextOnly { get; } = "blockentity-nexus-inputitemcraftingprocesscounter_rm";
        /// <summary>
        /// Placement values the base block-entity dialog uses when the dialog is shown floating
        /// near the block.
        /// </summary>
        protected override double FloatyDialogPosition => 0.6;
        protected override double FloatyDialogAlign => 0.8;
        /// <summary>
        /// Client-time stamp in milliseconds of the last rebuild, compared with a 100 ms window in
        /// OnAttributesModified.
        /// </summary>
        long lastRedrawMs;
        /// <summary>
        /// Screen slot claimed from the shared "smallblockgui" pool when opened and released under
        /// the same key when closed.
        /// </summary>
        EnumPosFlag screenPos;
        public string OutputItem;
        public float ManaCost;
        public float Time;
        public override double DrawOrder => 0.2;
        /// <summary>GuiDialogStationDevouringVoidRM (Main)
        /// GuiDialog -> GuiDialogBlockEntity -> GuiDialogStationDevouringVoidRM
        /// </summary>
        /// <param name="dialogTitleIn">string, input for the title text</param>
        /// <param name="obeliskIn">BlockEntityStationDevouringVoidRM, input of the blockentity</param>
        /// <param name="InventoryIn">InventoryBase, input of the inventory</param>
        /// <param name="BlockEntityPositionIn">BlockPos, input of the blockentity position for this dialog</param>
        /// <param name="treeIn">SyncedTreeAttribute, input of the attributes for this gui</param>
        /// <param name="capiIn">ICoreClientAPI, input of the client API side</param>
        public GuiDialogStationDevouringVoidRM(string dialogTitleIn, BlockEntityStationDevouringVoidRM obeliskIn, InventoryBase InventoryIn, BlockPos BlockEntityPositionIn, SyncedTreeAttribute treeIn, ICoreClientAPI capiIn) : base(dialogTitleIn, InventoryIn, BlockEntityPositionIn, capiIn)
        {
            // When the base reports another dialog already open for this block, the constructor
            // stops here, leaving DevouringVoid and Attributes unset and registering no listener.
            if (IsDuplicate) return;
            this.DevouringVoid = obeliskIn;
            // Each change to the synced tree calls OnAttributesModified; the tree is also stored
            // so later code can read the type flags and counters.
            treeIn.OnModified.Add(new TreeModifiedListener { listener = new Action(this.OnAttributesModified) });
            this.Attributes = treeIn;
        }
        /// <summary>
        /// Rebuilds both composers; the order matters because the overlay attaches its bounds to
        /// SingleComposer.Bounds, which must already hold the freshly built main composer.
        /// </summary>
        private void RunAllSetupDialogs()
        {
            // The main composer is built first; SetupDialogMainOverlay then uses it as the parent.
            this.SetupDialogMain();
            this.SetupDialogMainOverlay();
        }
        private void SetupDialogMain()
        {
            // 1) Text part
            // -> ElementBounds...
            ElementBounds current = ElementBounds.Fixed(0.0, 0.0, 192.0, 128.0);
            // The fill bounds size themselves to the 192 by 128 child, so the dialog background
            // wraps exactly that area.
            ElementBounds current1 = ElementBounds.Fill.WithFixedPadding(0.0);
            current1.BothSizing = ElementSizing.FitToChildren;
            current1.WithChildren(new ElementBounds[] { current });

            // Centres the main window on screen.
            ElementBounds current2a = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterMiddle);
            // These two areas each hold a mode image, and one of them also holds the clickable
            // button, so the image doubles as the button face.
            ElementBounds MiddleeftLacrima = ElementBounds.Fixed(28.0, 58.0, 40.0, 56.0);
            ElementBounds MiddleRightLacrima = ElementBounds.Fixed(123.0, 58.0, 40.0, 56.0);

            // 2) Item grid part
            ElementBounds current3 = ElementStdBounds.SlotGrid(EnumDialogArea.None, 40.0, 70, 1, 1);
            ElementBounds current4 = ElementStdBounds.SlotGrid(EnumDialogArea.None, 49.0, 96, 1, 1);
            ElementBounds current5 = ElementStdBounds.SlotGrid(EnumDialogArea.None, 153.0, 96, 1, 1);            
            ElementBounds SlotLacrimaBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, 72, 62, 1, 1);

            // Other Backgrounds
            ElementBounds BgDialog = ElementBounds.Fixed(0.0, 30.0, 192.0, 128.0);
            ElementBounds lacrimaBgBounds = ElementBounds.Fixed(0.0, 30.0, 192.0, 112.0);
            ElementBounds IconBounds = ElementBounds.Fixed(36, 66, 56, 56);
            ElementBounds UpperShapePlasteBounds = ElementBounds.Fixed(106.0, 16.0, 80.0, 100.0);
            ElementBounds InputItemProcessingBounds = ElementBounds.Fixed(101.0, 42.0, 100.0, 100.0);
            ElementBounds SmallButtonBounds = ElementStdBounds.SlotGrid(EnumDialogArea.LeftTop, 6, 52, 1, 1);

            // The title comes from the language file.
            string dialogTitle = Lang.Get("dravolor:gui-devouringvoid");
            double[] strokeColor = ColorUtil.Hex2Doubles("#ffffff");
            double[] strokeColor2 = ColorUtil.Hex2Doubles("#000000");
            // Appending the block position to the composer name gives dialogs for different blocks
            // distinct composer names.
            this.SingleComposer = capi.Gui.CreateCompo(GuiDialogDevouringVoidMainTextOnly + (BlockEntityPosition?.ToString()), current2a)
            .AddDialogTitleBar(dialogTitle, OnTitleBarClose, CairoFont.WhiteSmallishText())
            .BeginChildElements(current1)

                // -> Backgrounds
                .AddStaticImage(new AssetLocation("dravolor:dialogs/stations/lacrima-dark-bg.png"), lacrimaBgBounds, Operator.Over)
                .AddStaticImage(new AssetLocation("dravolor:dialogs/stations/lacrima-bg.png"), lacrimaBgBounds, Operator.Over)                
                .AddIf(DevouringVoid.IsInLacrimaStorageMode == false)
                .AddStaticImage(new AssetLocation("dravolor:dialogs/essencegenerators/lacrimaleft-off.png"), MiddleeftLacrima, Operator.Over)
                .AddStaticImage(new AssetLocation("dravolor:dialogs/essencegenerators/lacrimaright-on.png"), MiddleRightLacrima, Operator.Over)
                .AddSmallButton(" ", OnActivateLeft, MiddleeftLacrima, EnumButtonStyle.None, "buttonlacrimaleft")
                .AddHoverText(Lang.Get("dravolor:gui-essencegenerator-switchesgeneratorintolacrimastoragemode"), CairoFont.WhiteSmallishText().WithFontSize(15).WithWeight(Cairo.FontWeight.Normal).WithColor(strokeColor),
                                160, MiddleeftLacrima)
                                .AddHoverText(Lang.Get("dravolor:gui-essencegenerator-lacrimasiphonmodeactive"), CairoFont.WhiteSmallishText().WithFontSize(15).WithWeight(Cairo.FontWeight.Normal).WithColor(strokeColor),
                                160, MiddleRightLacrima)
                .EndIf()
                .AddIf(DevouringVoid.IsInLacrimaStorageMode)
                .AddStaticImage(new AssetLocation("dravolor:dialogs/essencegenerators/lacrimaleft-on.png"), MiddleeftLacrima, Operator.Over)
                .AddStaticImage(new AssetLocation("dravolor:dialogs/essencegenerators/lacrimaright-off.png"), MiddleRightLacrima, Operator.Over)
                .AddSmallButton(" ", OnActivateRight, MiddleRightLacrima, EnumButtonStyle.None, "buttonlacrimaright")
                .AddHoverText(Lang.Get("dravolor:gui-essencegenerator-lacrimastoragemodeactive"), CairoFont.WhiteSmallishText().WithFontSize(15).WithWeight(Cairo.FontWeight.Normal).WithColor(strokeColor),
                                160, MiddleeftLacrima)
                .AddHoverText(Lang.Get("dravolor:gui-essencegenerator-switchesgeneratorintolacrimasiphonmode"), CairoFont.WhiteSmallishText().WithFontSize(15).WithWeight(Cairo.FontWeight.Normal).WithColor(strokeColor),
                                160, MiddleRightLacrima)
                .EndIf()
                .AddItemSlotGrid(base.Inventory, SendInvPacket, 1, new int[] { DevouringVoid.SlotLacrima }, SlotLacrimaBounds, "slotlacrima")
                .AddIf(base.Inventory[DevouringVoid.SlotLacrima].Empty)
                .AddAutoSizeHoverText(Lang.Get("dravolor:gui-essencegenerator-insertanessencecore"), CairoFont.WhiteSmallishText().WithFontSize(15).WithWeight(Cairo.FontWeight.Normal).WithColor(strokeColor),
                                180, SlotLacrimaBounds, "lacrimahovertext1")
                .EndIf()
                .EndChildElements()
                .Compose(true);
            // Records the rebuild time so attribute updates arriving within 100 ms are treated as
            // already covered.
            this.lastRedrawMs = capi.ElapsedMilliseconds;
        }
        /// <summary>
        /// Builds the essence readout as its own composer, drawn on top of the main one.
        /// </summary>
        private void SetupDialogMainOverlay() 
        {
            // 1) Text part
            // -> ElementBounds...
            ElementBounds current = ElementBounds.Fixed(0.0, 0.0, 250, 356.0);
            // Overlay area of 250 by 356 that the fill bounds fit to, as in the main layout.
            ElementBounds current1 = ElementBounds.Fill.WithFixedPadding(0.0);
            current1.BothSizing = ElementSizing.FitToChildren;
            current1.WithChildren(new ElementBounds[] { current });

            ElementBounds current2a = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterTop);
            
            // -> Middle Text
            int Offset = 0;
            // Stay 0 when no matching block entity is found, so the text then reads "0 / 0".
            int valueCurrent = 0;
            int valueMax = 0;
            double[] strokeColor = ColorUtil.Hex2Doubles("#6ebaff");
            double[] strokeColor2 = ColorUtil.Hex2Doubles("#000000");
            // Looks the block entity up again by position instead of using DevouringVoid, so the
            // numbers match whatever the world holds now.
            BlockEntityStationDevouringVoidRM? devouringVoid = this.capi.World.BlockAccessor.GetBlockEntity(BlockEntityPosition) as BlockEntityStationDevouringVoidRM;
            if (devouringVoid != null)
            {
                // Shifts the text right by 9 pixels for each digit fewer than four, so the slash
                // stays roughly in place. For example, 250 has three digits, gives Offset 9 and
                // places the text at x = 92; 7 gives 27 and x = 110. A negative value matches no
                // branch and keeps Offset 0.
                if (devouringVoid.StoredEssenceCurrent >= 1000) { Offset = 0; }
                else if (devouringVoid.StoredEssenceCurrent >= 100) { Offset = 9; }
                else if (devouringVoid.StoredEssenceCurrent >= 10) { Offset = 18; }
                else if (devouringVoid.StoredEssenceCurrent >= 0) { Offset = 27; }
                // The checks run in sequence, so when several flags are true the last one wins:
                // dark over light over neutral. With none set, the colour stays at its initial
                // value.
                if (this.Attributes.GetBool("blockentity-nexus-blocktypeneutral_rm", false) == true) { strokeColor = ColorUtil.Hex2Doubles("#6ebaff"); }
                if (this.Attributes.GetBool("blockentity-nexus-blocktypelight_rm", false) == true) { strokeColor = ColorUtil.Hex2Doubles("#ffffff"); }
                if (this.Attributes.GetBool("blockentity-nexus-blocktypedark_rm", false) == true) { strokeColor = ColorUtil.Hex2Doubles("#bb2626"); }
                valueCurrent = devouringVoid.StoredEssenceCurrent;
                valueMax = devouringVoid.StoredEssenceMax;
            }

            // The 83 pixel base plus the digit offset sets the text's left edge inside the
            // overlay.
            ElementBounds TextCenterElementBounds = ElementBounds.Fixed((83 + Offset), 58, 120, 30);/*Essence Text*/

            // 4) Overlay Bg - (Top most Layer)
            string partialGuiDialogDevouringVoidRMMain = GuiDialogDevouringVoidMainTextOnly + "-overlay";
            // Storing the composer under a fixed name replaces the previous overlay on each
            // rebuild instead of adding another.
            Composers[partialGuiDialogDevouringVoidRMMain] = capi.Gui.CreateCompo(partialGuiDialogDevouringVoidRMMain, current2a)
            .BeginChildElements(current1)
                .AddStaticText(Lang.Get("{0} / {1}", valueCurrent, valueMax),
                        CairoFont.WhiteSmallishText().WithFontSize(17).WithWeight(Cairo.FontWeight.Bold).WithColor(strokeColor).WithStroke(strokeColor2, 3), TextCenterElementBounds, null)
            .EndChildElements();
            // Parenting to the main composer's bounds positions the overlay relative to the main
            // window instead of the screen's top centre.
            Composers[partialGuiDialogDevouringVoidRMMain].Bounds.WithParent(SingleComposer.Bounds);
            Composers[partialGuiDialogDevouringVoidRMMain].Compose(true);
        }
        private void OnAttributesModified()
        {
            // Attribute syncs that arrive while the dialog is closed are ignored.
            if (!this.IsOpened()) return;
            if (capi.ElapsedMilliseconds - lastRedrawMs > 100) { if (SingleComposer != null) {  } this.lastRedrawMs = capi.ElapsedMilliseconds; }
        }
        /// <summary>
        /// Draws an outline flame, then fills it from the bottom up to a height that follows the
        /// processing counter divided by its maximum. The transform scales the flame to a quarter
        /// of its drawn size and moves it to (5, 53) in scaled units.
        /// </summary>
        private void OnBgDraw(Context ctx, ImageSurface surface, ElementBounds currentBounds)
        {
            ctx.Save();
            Matrix matrix = ctx.Matrix;
            matrix.Translate(GuiElement.scaled(5.0), GuiElement.scaled(53.0));
            matrix.Scale(GuiElement.scaled(0.25), GuiElement.scaled(0.25));
            ctx.Matrix = matrix;
            // The first flame call paints the outline that stays visible above the filled band.
            this.capi.Gui.Icons.DrawFlame(ctx, 3.0, true, true);
            // This finds the top edge of the filled part of the flame, where 185 means empty and 0
            // means full. For example, a counter of 5 against a maximum of 10 gives fillTop = 185 -
            // 92.5 = 92.5, so the clip below covers the lower half and the gradient flame shows
            // half filled.
            double fillTop = 185f - 185f * (Attributes.GetFloat(DevouringVoidInputItemProcessCounterTextOnly, 0f) / Attributes.GetFloat(DevouringVoidInputItemProcessingTimeMaxTextOnly, 0f));
            // Clip to the band from fillTop down to the flame base so that the coloured flame drawn
            // next shows only the progressed part over the outline drawn before it.
            ctx.Rectangle(0.0, fillTop, 200.0, 186.0 - fillTop);
            ctx.Clip();
            // The vertical gradient runs from the bottom at scaled 250 up to 0, so the base colour
            // sits low and the other colour higher up.
            LinearGradient linearGradient = new LinearGradient(0.0, GuiElement.scaled(250.0), 0.0, 0.0);
            linearGradient.AddColorStop(0.0, new Color(1.0, 0.5, 1.0, 1.0));
            linearGradient.AddColorStop(1.0, new Color(0.25, 0.25, 1.0, 1.0));
            ctx.SetSource(linearGradient);
            this.capi.Gui.Icons.DrawFlame(ctx, 0.0, false, false);
            // The gradient is disposed once drawing has used it, and Restore drops the clip and
            // transform so later drawing on the same context is unaffected.
            linearGradient.Dispose();
            ctx.Restore();
        }
        private void OnBgDraw1(Context ctx, ImageSurface surface, ElementBounds currentBounds)
        {
            ctx.Save();
            Matrix matrix = ctx.Matrix;
            matrix.Translate(GuiElement.scaled(5.0), GuiElement.scaled(53.0));
            matrix.Scale(GuiElement.scaled(0.25), GuiElement.scaled(0.25));
            ctx.Matrix = matrix;
            this.capi.Gui.Icons.DrawFlame(ctx, 3.0, true, true);
            double fillTop = 185f - 185f * (Attributes.GetFloat(DevouringVoidInputItemCraftingProcessCounterTextOnly, 0f) / Attributes.GetFloat(DevouringVoidInputItemCraftingProcessingTimeMaxTextOnly, 0f));
            ctx.Rectangle(0.0, fillTop, 200.0, 186.0 - fillTop);
            ctx.Clip();
            LinearGradient linearGradient = new LinearGradient(0.0, GuiElement.scaled(250.0), 0.0, 0.0);
            linearGradient.AddColorStop(0.0, new Color(1.0, 0.5, 1.0, 1.0));
            linearGradient.AddColorStop(1.0, new Color(0.25, 0.25, 1.0, 1.0));
            ctx.SetSource(linearGradient);
            this.capi.Gui.Icons.DrawFlame(ctx, 0.0, false, false);
            linearGradient.Dispose();
            ctx.Restore();
        }
        /// <summary>
        /// Each slot change queues a full rebuild on the main thread, so the slot grid and the
        /// empty-slot hint match the current contents.
        /// </summary>
        private void OnInventorySlotModified(int slotid)
        {
            this.capi.Event.EnqueueMainThreadTask(new Action(this.RunAllSetupDialogs), "setupdlgobeliskneutral");
        }
        /// <summary>
        /// Slot clicks in the grid are forwarded as block entity packets addressed by this block's
        /// coordinates.
        /// </summary>
        private void SendInvPacket(object packet)
        {
            this.capi.Network.SendBlockEntityPacket(this.BlockEntityPosition.X, this.BlockEntityPosition.Y, this.BlockEntityPosition.Z, packet);
        }
        private void OnTitleBarClose()
        {
            this.TryClose();
        }
        /// <summary>
        /// The subscription here is matched by the removal in OnGuiClosed; without that removal,
        /// each reopen would add another rebuild handler.
        /// </summary>
        public override void OnGuiOpened()
        {
            base.OnGuiOpened();
            base.Inventory.SlotModified += this.OnInventorySlotModified;
            // A free spot is asked for first and then marked as taken, so other small block
            // dialogs pick a different one.
            this.screenPos = this.GetFreePos("smallblockgui");
            this.OccupyPos("smallblockgui", this.screenPos);
            // Builds the composers only after the slot handler is attached, so a change made
            // during the build also triggers a rebuild.
            this.RunAllSetupDialogs();
        }
        public override void OnGuiClosed()
        {
            // Unsubscribing first stops slot changes during closing from queuing rebuilds for a
            // closed dialog.
            base.Inventory.SlotModified -= this.OnInventorySlotModified;
            string partialGuiDialogEmberBummerBagMain = GuiDialogDevouringVoidMainTextOnly;
            // Closes the lacrima slot grid before the base closes the dialog; the grid is found by
            // the "slotlacrima" key given when it was added.
            this.SingleComposer.GetSlotGrid("slotlacrima").OnGuiClosed(this.capi);
            base.OnGuiClosed();
            // Returns the screen spot claimed on open to the shared pool.
            this.FreePos("smallblockgui", this.screenPos);
        }
        /// <summary>
        /// Handler of the left button, which is only built while storage mode is off; it requests
        /// storage mode.
        /// </summary>
        private bool OnActivateLeft()
        {
            // The server finds the block entity from the three coordinates in the packet and
            // applies the requested mode.
            NetworkHandlerRM.clientChannel.SendPacket<PCBlockEntityNexusIsInLacrimaStorageMode>(new PCBlockEntityNexusIsInLacrimaStorageMode
            {
                inputBoolInLacrimaStorageMode = true,
                inputIntPosX = base.BlockEntityPosition.X,
                inputIntPosY = base.BlockEntityPosition.Y,
                inputIntPosZ = base.BlockEntityPosition.Z,
            });
            // Setting the local flag before the rebuild makes the new button layout appear without
            // waiting for the server's state to come back.
            DevouringVoid.IsInLacrimaStorageMode = true;
            this.RunAllSetupDialogs();
            // Returning true reports the click as handled.
            return true;
        }
        /// <summary>
        /// Handler of the right button, which is only built while storage mode is on; it turns
        /// storage mode off through the same packet type with false.
        /// </summary>
        private bool OnActivateRight()
        {
            NetworkHandlerRM.clientChannel.SendPacket<PCBlockEntityNexusIsInLacrimaStorageMode>(new PCBlockEntityNexusIsInLacrimaStorageMode
            {
                inputBoolInLacrimaStorageMode = false,
                inputIntPosX = base.BlockEntityPosition.X,
                inputIntPosY = base.BlockEntityPosition.Y,
                inputIntPosZ = base.BlockEntityPosition.Z,
            });
            DevouringVoid.IsInLacrimaStorageMode = false;
            this.RunAllSetupDialogs();
            return true;
        }
        /// <summary>
        /// Adds no per-frame work of its own and defers fully to the base dialog.
        /// </summary>
        public override void OnBeforeRenderFrame3D(float deltaTime)
        {
            base.OnBeforeRenderFrame3D(deltaTime);
        }
    }
}
