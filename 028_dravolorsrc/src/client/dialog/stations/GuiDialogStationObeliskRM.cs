/*
 * A client-side dialog for an obelisk block entity. It shows a fuel slot, a lacrima slot, a
 * two-button mode switch and a flame whose fill follows processing progress, plus an overlay with
 * the stored essence. Opening the dialog subscribes to inventory slot changes and builds the main
 * composer first, then the overlay composer. That order matters because the overlay is parented to
 * the main composer's bounds. Slot changes and mode clicks rebuild both composers. Changes to the
 * synced attribute tree only redraw the flame, at most once per 100 ms. Closing undoes the
 * subscription and frees the reserved screen position.
 */
using Cairo;

using dravolor.src.system;

using dravolor.src.common.blockentity.station;

using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;


#nullable enable

namespace dravolor.src.client.dialog.stations
{
    /// <summary>
    /// Attributes is the synced tree passed to the constructor. The flame drawing reads progress
    /// counters from it, and the overlay reads block type flags from it.
    /// </summary>
    public class GuiDialogStationObeliskRM : GuiDialogBlockEntity
    {
        /// <summary>
        /// Time of the last flame redraw or main rebuild, in client elapsed milliseconds.
        /// OnAttributesModified uses it to throttle redraws.
        /// </summary>
        private long lastRedrawMs;
        public string? OutputItem;
        public float ManaCost;
        public float Time;
        /// <summary>
        /// Block entity whose storage mode flag and slot indices the main composer reads. It must
        /// be non-null by the time the dialog opens, because SetupDialogMain dereferences it with
        /// the null-forgiving operator.
        /// </summary>
        public BlockEntityStationObeliskRM? Obelisk { get; set; }

        protected override double FloatyDialogPosition => 0.6;
        protected override double FloatyDialogAlign => 0.8;
        public override double DrawOrder => 0.2;


        /// <summary>
        /// Base name for the main and overlay composers, followed by the attribute keys that hold
        /// the current counter and the maximum for processing and crafting progress.
        /// </summary>
        protected string GuiDialogObeliskMainTextOnly { get; } = "gui-dialog-obelisk-main_rm";
        protected string ObeliskInputItemProcessingTimeMaxTextOnly { get; } = "blockentity-nexus-inputitemprocessingtime_rm";
        protected string ObeliskInputItemProcessCounterTextOnly { get; } = "blockentity-nexus-inputitemprocesscounter_rm";
        protected string ObeliskInputItemCraftingProcessingTimeMaxTextOnly { get; } = "blockentity-nexus-inputitemcraftingprocessingtime_rm";
        protected string ObeliskInputItemCraftingProcessCounterTextOnly { get; } = "blockentity-nexus-inputitemcraftingprocesscounter_rm";

        public GuiDialogStationObeliskRM(string dialogTitleIn, BlockEntityStationObeliskRM? obeliskIn, InventoryBase InventoryIn, BlockPos BlockEntityPositionIn, SyncedTreeAttribute treeIn, ICoreClientAPI capiIn) : base(dialogTitleIn, InventoryIn, BlockEntityPositionIn, capiIn)
        {
            // When the base constructor flags this dialog as a duplicate, setup stops here.
            // Obelisk then stays null, and no attribute listener is registered.
            if (IsDuplicate) { return; }

            Obelisk = obeliskIn;

            // Every change to the synced tree calls OnAttributesModified, which may redraw the
            // flame.
            treeIn.OnModified.Add(new TreeModifiedListener() { listener = OnAttributesModified });

            Attributes = treeIn;
        }

        /// <summary>
        /// The overlay composer parents its bounds to SingleComposer, so the main composer must be
        /// built first.
        /// </summary>
        private void RunAllSetupDialogs()
        {
            SetupDialogMain();
            SetupDialogMainOverlay();
        }
        private void SetupDialogMain()
        {
            ElementBounds dialogBounds = ElementBounds.Fixed(0, 0, 192, 128);
            ElementBounds bgBackground = ElementBounds.Fill.WithFixedPadding(0).WithSizing(ElementSizing.FitToChildren).WithChildren(dialogBounds);
            ElementBounds dialogBoundsMain = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterMiddle);
            ElementBounds buttonLeftBounds = ElementBounds.Fixed(0 + 28, 62 + 124, 40, 56);
            ElementBounds buttonRightBounds = ElementBounds.Fixed(0 + 123, 62 + 124, 40, 56);
            int buttonLeftRightOffSetY = 29 + 76;
            ElementBounds slotHoverBounds =  ElementStdBounds.SlotGrid(EnumDialogArea.None, 40, 70, 1, 1);
            ElementBounds fluidGuageHoverBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, 49, 96, 1, 1);
            ElementBounds inputGuageHoverBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, 153, 96, 1, 1);
            ElementBounds lacrimaSlotHoverBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, 72, 190, 1, 1);

            ElementBounds bgBounds = ElementBounds.Fixed(0, 30, 192, 128);
            ElementBounds lacrimaBackgroundBounds = ElementBounds.Fixed(0, 30 + 128, 192, 112);

            ElementBounds gaugeFrameBackgroundBounds = ElementBounds.Fixed(50 - 14, 66, 56, 56);
            ElementBounds inscribed3x3areaMainSymbol = ElementBounds.Fixed(106, 16, 130 - 50, 116 - 16);

            ElementBounds inscribed3x3areaOverLaySymbol = ElementBounds.Fixed(99 + 2, 34 + 8, 100, 100);

            ElementBounds lacrimaSlotBounds = ElementStdBounds.SlotGrid(EnumDialogArea.LeftTop, 6, 52, 1, 1);

            var TitleBarTranslatedPartOne = Lang.Get("dravolor:gui-obelisk");
            double[] rgbaBgColour = ColorUtil.Hex2Doubles("#ffffff");
            double[] rgbaBgColour1 = ColorUtil.Hex2Doubles("#000000");

            // The composer name includes the block position, so dialogs for different obelisks get
            // distinct composers. The two AddIf blocks are mutually exclusive on
            // IsInLacrimaStorageMode. Outside storage mode, the left image is off, the right is
            // on, and only the left button exists, calling OnActivateLeft. In storage mode the
            // images swap and only the right button exists, calling OnActivateRight. The lacrima
            // hover hint is added only if that slot is empty at build time.
            SingleComposer = capi.Gui
                .CreateCompo(GuiDialogObeliskMainTextOnly + (BlockEntityPosition != null ? BlockEntityPosition.ToString() : null), dialogBoundsMain)
                .AddDialogTitleBar(TitleBarTranslatedPartOne, OnTitleBarClose, CairoFont.WhiteSmallishText())
                .BeginChildElements(bgBackground)

                .AddStaticImage(new AssetLocation("dravolor:dialogs/stations/obelisk/obelisk-bgmain1.png"), bgBounds, Operator.Over)
                .AddStaticImage(new AssetLocation("dravolor:dialogs/stations/obelisk/obelisk-bg.png"), bgBounds, Operator.Over)

                .AddStaticImage(new AssetLocation("dravolor:dialogs/stations/lacrima-neutral-bg.png"), lacrimaBackgroundBounds, Operator.Over)
                .AddStaticImage(new AssetLocation("dravolor:dialogs/stations/lacrima-bg.png"), lacrimaBackgroundBounds, Operator.Over)
                .AddIf(!Obelisk!.IsInLacrimaStorageMode)
                    .AddStaticImage(new AssetLocation("dravolor:dialogs/essencegenerators/lacrimaleft-off.png"), buttonLeftBounds, Operator.Over)
                    .AddStaticImage(new AssetLocation("dravolor:dialogs/essencegenerators/lacrimaright-on.png"), buttonRightBounds, Operator.Over)
                    .AddSmallButton(" ", OnActivateLeft, buttonLeftBounds, EnumButtonStyle.None, "buttonlacrimaleft")
                .AddHoverText(
                    Lang.Get("dravolor:gui-essencegenerator-switchesgeneratorintolacrimastoragemode"),
                    CairoFont.WhiteSmallishText().WithFontSize(15).WithWeight(Cairo.FontWeight.Normal).WithColor(rgbaBgColour), 160, buttonLeftBounds)
                .AddHoverText(
                    Lang.Get("dravolor:gui-essencegenerator-lacrimasiphonmodeactive"),
                    CairoFont.WhiteSmallishText().WithFontSize(15).WithWeight(Cairo.FontWeight.Normal).WithColor(rgbaBgColour), 160, buttonRightBounds)
                .EndIf().AddIf(Obelisk!.IsInLacrimaStorageMode)
                    .AddStaticImage(new AssetLocation("dravolor:dialogs/essencegenerators/lacrimaleft-on.png"), buttonLeftBounds, Operator.Over)
                    .AddStaticImage(new AssetLocation("dravolor:dialogs/essencegenerators/lacrimaright-off.png"), buttonRightBounds, Operator.Over)
                    .AddSmallButton(" ", OnActivateRight, buttonRightBounds, EnumButtonStyle.None, "buttonlacrimaright")
                .AddHoverText(
                    Lang.Get("dravolor:gui-essencegenerator-lacrimastoragemodeactive"),
                    CairoFont.WhiteSmallishText().WithFontSize(15).WithWeight(Cairo.FontWeight.Normal).WithColor(rgbaBgColour), 160, buttonLeftBounds)
                .AddHoverText(
                    Lang.Get("dravolor:gui-essencegenerator-switchesgeneratorintolacrimasiphonmode"),
                    CairoFont.WhiteSmallishText().WithFontSize(15).WithWeight(Cairo.FontWeight.Normal).WithColor(rgbaBgColour), 160, buttonRightBounds).EndIf()



                .AddDynamicCustomDraw(inscribed3x3areaMainSymbol, OnBgDraw, "symbolDrawer")

                .AddItemSlotGrid(Inventory, SendInvPacket, 1, new int[] { Obelisk.SlotFuel }, slotHoverBounds, "slotfuel")

                .AddItemSlotGrid(Inventory, SendInvPacket, 1, new int[] { Obelisk.SlotLacrima }, lacrimaSlotHoverBounds, "slotlacrima").AddIf(Inventory[Obelisk.SlotLacrima].Empty)
                .AddAutoSizeHoverText(Lang.Get("dravolor:gui-essencegenerator-insertanessencecore"),
                CairoFont.WhiteSmallishText().WithFontSize(15).WithWeight(Cairo.FontWeight.Normal).WithColor(rgbaBgColour), 180, lacrimaSlotHoverBounds, "lacrimahovertext1")
                .EndIf()

                .EndChildElements()
                .Compose(true);
            // Counts this rebuild as a redraw, so attribute changes in the next 100 ms do not
            // redraw the flame again.
            lastRedrawMs = capi.ElapsedMilliseconds;
        }

        /// <summary>
        /// Builds a second composer that shows the stored essence as static text. The number
        /// therefore changes only when the dialogs are rebuilt.
        /// </summary>
        private void SetupDialogMainOverlay()
        {
            ElementBounds dialogBounds = ElementBounds.Fixed(0, 0, 250, 356);
            ElementBounds bgBackground = ElementBounds.Fill.WithFixedPadding(0).WithSizing(ElementSizing.FitToChildren).WithChildren(dialogBounds);
            ElementBounds dialogBoundsMain = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterTop);

            int colorgeneratorAEnergyBoundsOffSetX = 0;
            int StoredEssenceCurrent = 0;
            int StoredEssenceMax = 0;

            double[] rgbaBgColour = ColorUtil.Hex2Doubles("#6ebaff");
            double[] rgbaBgColour1 = ColorUtil.Hex2Doubles("#000000");

            // Looks up the block entity in the world at the dialog position instead of using
            // Obelisk. If none is found, the text reads 0 / 0 at offset 0 in the default colour.
            BlockEntityStationObeliskRM? nexus = capi.World.BlockAccessor.GetBlockEntity(BlockEntityPosition) as BlockEntityStationObeliskRM;

            if (nexus != null)
            {
                // Shifts the text right by 9 units for each digit fewer than four, roughly
                // right-aligning it. For example, 1234 gives offset 0 and x 83, 57 gives offset 18
                // and x 101, and 5 gives offset 27 and x 110. Negative values match no branch and
                // keep offset 0.
                if (nexus.StoredEssenceCurrent >= 1000)
                {
                    colorgeneratorAEnergyBoundsOffSetX = 0;
                }
                else if (nexus.StoredEssenceCurrent >= 100)
                {
                    colorgeneratorAEnergyBoundsOffSetX = 0 + 9;
                }
                else if (nexus.StoredEssenceCurrent >= 10)
                {
                    colorgeneratorAEnergyBoundsOffSetX = 0 + 9 + 9;
                }
                else if (nexus.StoredEssenceCurrent >= 0)
                {
                    colorgeneratorAEnergyBoundsOffSetX = 0 + 9 + 9 + 9;
                }

                // The checks run in order and each one overwrites the colour, so if several flags
                // are true, dark wins. With no flag set, the colour stays #6ebaff.
                if (Attributes.GetBool("blockentity-nexus-blocktypeneutral_rm", false)) { rgbaBgColour = ColorUtil.Hex2Doubles("#6ebaff"); }
                if (Attributes.GetBool("blockentity-nexus-blocktypelight_rm", false)) { rgbaBgColour = ColorUtil.Hex2Doubles("#ffffff"); }
                if (Attributes.GetBool("blockentity-nexus-blocktypedark_rm", false)) { rgbaBgColour = ColorUtil.Hex2Doubles("#bb2626"); }

                

                StoredEssenceCurrent = nexus.StoredEssenceCurrent;
                StoredEssenceMax = nexus.StoredEssenceMax;
            
            }



            ElementBounds overlayElement =
                ElementBounds.Fixed(0 + 83 + colorgeneratorAEnergyBoundsOffSetX, 0 + 58, 120, 30);



            // Lang.Get fills the pattern with both values, so 57 and 500 give 57 / 500. The text
            // is drawn bold with a black stroke of width 3.
            Composers[GuiDialogObeliskMainTextOnly + "-overlay"] = capi.Gui
            .CreateCompo(GuiDialogObeliskMainTextOnly + "-overlay", dialogBoundsMain)

                .BeginChildElements(bgBackground)
                   .AddStaticText(Lang.Get("{0} / {1}", StoredEssenceCurrent, StoredEssenceMax),
                CairoFont.WhiteSmallishText().WithFontSize(17).WithWeight(Cairo.FontWeight.Bold).WithColor(rgbaBgColour).WithStroke(rgbaBgColour1, 3), overlayElement)
                .EndChildElements();


            // Parenting to the main composer's bounds places the overlay relative to the main
            // dialog, so SingleComposer must already exist here.
            Composers[GuiDialogObeliskMainTextOnly + "-overlay"].Bounds.WithParent(SingleComposer.Bounds);
            Composers[GuiDialogObeliskMainTextOnly + "-overlay"]
                .Compose(true);
           
        }

        /// <summary>
        /// Does nothing while the dialog is closed. Redraws are throttled to one per 100 ms: after
        /// a redraw at 1000 ms, a change at 1050 is skipped and one at 1101 redraws. Skipped
        /// changes are not replayed, so the flame can show an older value until the next change
        /// arrives.
        /// </summary>
        private void OnAttributesModified()
        {
            if (!IsOpened()) { return; }

            if (capi.ElapsedMilliseconds - lastRedrawMs > 100)
            {
                if (SingleComposer != null)
                {
                    SingleComposer.GetCustomDraw("symbolDrawer").Redraw();

                }

                lastRedrawMs = capi.ElapsedMilliseconds;
            }
        }
        /// <summary>
        /// Custom draw for symbolDrawer. It draws the flame, then fills it with a gradient clipped
        /// to the completed share of the processing time.
        /// </summary>
        private void OnBgDraw(Context ctx, ImageSurface surface, ElementBounds currentBounds)
        {
            // Save and the final Restore keep the transform and clip from carrying over into later
            // drawing on the same context.
            ctx.Save();
            Matrix m = ctx.Matrix;
            // Moves the flame and shrinks it to a quarter size, both scaled for the GUI scale. The
            // clip and gradient coordinates below are in this transformed space.
            m.Translate(GuiElement.scaled(5), GuiElement.scaled(53));
            m.Scale(GuiElement.scaled(0.25), GuiElement.scaled(0.25));
            ctx.Matrix = m;
            // The first pass runs before any clip and draws the whole flame as a base.
            capi.Gui.Icons.DrawFlame(ctx, 3, true, true);

            // Height of the unfilled top part out of 185 units. For example, counter 30 and max
            // 120 give 185 - 46.25 = 138.75, so the clip below keeps the bottom quarter of the
            // flame.
            double incompleteHeight = 185f - 185f * (((float)Attributes.GetFloat(ObeliskInputItemProcessCounterTextOnly)) / Attributes.GetFloat(ObeliskInputItemProcessingTimeMaxTextOnly));

            ctx.Rectangle(0, incompleteHeight, 200, 186 - incompleteHeight);
            ctx.Clip();

            // Vertical gradient from the bottom, stop 0 in pink, to the top, stop 1 in blue.
            LinearGradient linearGradient = new LinearGradient(0, GuiElement.scaled(250), 0, 0);
            linearGradient.AddColorStop(0, new Cairo.Color(1, 0.5f, 1.0, 1f));
            linearGradient.AddColorStop(1, new Cairo.Color(0.25f, 0.25f, 1.0, 1f));

            ctx.SetSource(linearGradient);

            // The second pass paints the flame with the gradient, which shows only inside the
            // clip.
            capi.Gui.Icons.DrawFlame(ctx, 0, false, false);

            // The gradient wraps a native Cairo pattern, so it is disposed once the fill is done.
            linearGradient.Dispose();
            ctx.Restore();
        }//end onBgDraw

        /// <summary>
        /// Same drawing as OnBgDraw, but progress comes from the crafting counter and crafting
        /// maximum attributes.
        /// </summary>
        private void OnBgDraw1(Context ctx, ImageSurface surface, ElementBounds currentBounds)
        {

            ctx.Save();
            Matrix m = ctx.Matrix;
            m.Translate(GuiElement.scaled(5), GuiElement.scaled(53));
            m.Scale(GuiElement.scaled(0.25), GuiElement.scaled(0.25));
            ctx.Matrix = m;
            capi.Gui.Icons.DrawFlame(ctx, 3, true, true);

            double incompleteHeight = 185f - 185f * (((float)Attributes.GetFloat(ObeliskInputItemCraftingProcessCounterTextOnly)) / Attributes.GetFloat(ObeliskInputItemCraftingProcessingTimeMaxTextOnly));

            ctx.Rectangle(0, incompleteHeight, 200, 186 - incompleteHeight);
            ctx.Clip();

            LinearGradient linearGradient = new LinearGradient(0, GuiElement.scaled(250), 0, 0);
            linearGradient.AddColorStop(0, new Cairo.Color(1, 0.5f, 1.0, 1f));
            linearGradient.AddColorStop(1, new Cairo.Color(0.25f, 0.25f, 1.0, 1f));

            ctx.SetSource(linearGradient);

            capi.Gui.Icons.DrawFlame(ctx, 0, false, false);

 

            linearGradient.Dispose();
            ctx.Restore();
        }//end onBgDraw1

        /// <summary>
        /// Queues a rebuild of both composers as a main-thread task under the given code. The
        /// rebuild refreshes the lacrima hint and the essence text.
        /// </summary>
        private void OnInventorySlotModified(int slotid)
        {
            capi.Event.EnqueueMainThreadTask(RunAllSetupDialogs, "setupdlgobeliskneutral");
        }
        /// <summary>
        /// The item slot grids hand their packets here, and this forwards them to the block entity
        /// at the dialog position.
        /// </summary>
        private void SendInvPacket(object packet)
        {
            capi.Network.SendBlockEntityPacket(BlockEntityPosition.X, BlockEntityPosition.Y, BlockEntityPosition.Z, packet);
        }
        private void OnTitleBarClose()
        {
            TryClose();
        }
        /// <summary>
        /// Reserves a free small-block screen slot, then builds both composers. The slot
        /// subscription made here is undone in OnGuiClosed.
        /// </summary>
        public override void OnGuiOpened()
        {
            base.OnGuiOpened();

            Inventory.SlotModified += OnInventorySlotModified;

           

            screenPos = GetFreePos("smallblockgui");
            OccupyPos("smallblockgui", screenPos);
            RunAllSetupDialogs();
        }
        public override void OnGuiClosed()
        {
            // Unsubscribes first, so no rebuild is queued while the dialog closes.
            Inventory.SlotModified -= OnInventorySlotModified;

            string decideComposer = GuiDialogObeliskMainTextOnly;
            // Both slot grids are notified before base.OnGuiClosed. GetSlotGrid relies on
            // SingleComposer having been built with these named grids.
            SingleComposer.GetSlotGrid("slotfuel").OnGuiClosed(capi);
            SingleComposer.GetSlotGrid("slotlacrima").OnGuiClosed(capi);

            base.OnGuiClosed();

            // Frees the screen slot reserved in OnGuiOpened.
            FreePos("smallblockgui", screenPos);
        }
        

        /// <summary>
        /// Screen slot reserved when the dialog opens and freed when it closes.
        /// </summary>
        EnumPosFlag screenPos;
        /// <summary>
        /// Switches to lacrima storage mode by sending true with the block position to the server.
        /// It also sets the local flag at once, so the rebuild shows the new button state without
        /// waiting for a sync. Returning true reports the click as handled.
        /// </summary>
        private bool OnActivateLeft()
        {
            NetworkHandlerRM.clientChannel.SendPacket<PCBlockEntityNexusIsInLacrimaStorageMode>(new PCBlockEntityNexusIsInLacrimaStorageMode() { inputBoolInLacrimaStorageMode = true, inputIntPosX = BlockEntityPosition.X, inputIntPosY = BlockEntityPosition.Y, inputIntPosZ = BlockEntityPosition.Z });
            Obelisk!.IsInLacrimaStorageMode = true;
            RunAllSetupDialogs();
            return true;
        }
        /// <summary>
        /// Mirror of OnActivateLeft that leaves storage mode by sending false and clearing the
        /// local flag.
        /// </summary>
        private bool OnActivateRight()
        {
            NetworkHandlerRM.clientChannel.SendPacket<PCBlockEntityNexusIsInLacrimaStorageMode>(new PCBlockEntityNexusIsInLacrimaStorageMode() { inputBoolInLacrimaStorageMode = false, inputIntPosX = BlockEntityPosition.X, inputIntPosY = BlockEntityPosition.Y, inputIntPosZ = BlockEntityPosition.Z });
            Obelisk!.IsInLacrimaStorageMode = false;
            RunAllSetupDialogs();
            return true;
        } 

        /// <summary>
        /// Only hands each frame to the base class.
        /// </summary>
        public override void OnBeforeRenderFrame3D(float deltaTime)
        {
            base.OnBeforeRenderFrame3D(deltaTime);
        }
    }//end class GuiDialogStationObeliskRM : GuiDialogBlockEntity
}//end namespace dravolor.src.client.dialog.stations
