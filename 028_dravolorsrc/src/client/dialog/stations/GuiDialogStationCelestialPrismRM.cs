/*
 * Client dialog for the celestial prism block entity, made of two composers: a main one with the
 * mode toggle, the lacrima slot and its hint, and an overlay that shows stored essence as current
 * / max. Which toggle images, button and hover texts are added depends on
 * CelestialPrism.IsInLacrimaStorageMode at build time. Clicking the button sends the new mode to
 * the server, sets the local flag and rebuilds both composers. Any inventory slot change also
 * queues a full rebuild on the main thread. The overlay's bounds are parented to the main
 * composer's bounds, so RunAllSetupDialogs builds the main one first.
 */
using Cairo;
using dravolor.src.common.blockentity.station;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.dialog.stations;

/// <summary>
/// Block entity screen for the prism; it switches between the storing and siphoning modes, holds
/// the core slot and overlays the stored essence.
/// </summary>
public class GuiDialogStationCelestialPrismRM : GuiDialogBlockEntity
{
    /// <summary>
    /// Stamp set after each main compose; OnAttributesModified ignores changes within 100 ms of it.
    /// </summary>
    private long lastRedrawMs;
    /// <summary>
    /// Screen slot claimed from the "smallblockgui" group on open and released with this same value
    /// on close.
    /// </summary>
    private GuiDialog.EnumPosFlag screenPos;
    public BlockEntityStationCelestialPrismRM CelestialPrism { get; set; }
    public string OutputItem;
    public float ManaCost;
    public float Time;
    protected override double FloatyDialogPosition => 0.6;
    protected override double FloatyDialogAlign => 0.8;
    public override double DrawOrder => 0.2;
    /// <summary>
    /// Main composer key prefix; the overlay uses it with "-overlay" appended. The four strings
    /// below are the attribute key pairs for the two flame progress draws.
    /// </summary>
    protected string GuiDialogCelestialPrismMainTextOnly { get; } = "gui-dialog-obelisk-main_rm";
    protected string CelestialPrismInputItemProcessingTimeMaxTextOnly { get; } = "blockentity-nexus-inputitemprocessingtime_rm";
    protected string CelestialPrismInputItemProcessCounterTextOnly { get; } = "blockentity-nexus-inputitemprocesscounter_rm";
    protected string CelestialPrismInputItemCraftingProcessingTimeMaxTextOnly { get; } = "blockentity-nexus-inputitemcraftingprocessingtime_rm";
    protected string CelestialPrismInputItemCraftingProcessCounterTextOnly { get; } = "blockentity-nexus-inputitemcraftingprocesscounter_rm";

    public GuiDialogStationCelestialPrismRM(string dialogTitleIn, BlockEntityStationCelestialPrismRM obeliskIn, InventoryBase InventoryIn, BlockPos BlockEntityPositionIn, SyncedTreeAttribute treeIn, ICoreClientAPI capiIn) : base(dialogTitleIn, InventoryIn, BlockEntityPositionIn, capiIn)
    {
        // When the base flags this dialog as a duplicate, no prism reference, listener or
        // attribute tree is set up.
        if (IsDuplicate)
        {
            return;
        }

        CelestialPrism = obeliskIn;
        // The listener and Attributes share the same tree, so later syncs both call
        // OnAttributesModified and are visible to the draw methods.
        treeIn.OnModified.Add(new TreeModifiedListener
        {
            listener = OnAttributesModified
        });
        Attributes = treeIn;
    }

    private void RunAllSetupDialogs()
    {
        // The overlay attaches its bounds to SingleComposer.Bounds, so SetupDialogMain must run
        // before SetupDialogMainOverlay.
        SetupDialogMain();
        SetupDialogMainOverlay();
    }

    private void SetupDialogMain()
    {
        var textBounds = ElementBounds.Fixed(0.0, 0.0, 192.0, 128.0);

        var backgroundBounds = ElementBounds.Fill.WithFixedPadding(GuiStyle.ElementToDialogPadding).WithSizing(ElementSizing.FitToChildren).WithChildren(textBounds);

        var dialogBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.RightAlign);
        // Each marker region is reused by its toggle image, the button and the hover text, so the
        // click area and tooltip cover the same 40 by 56 area as the image.
        var lacrimaLeftMarkerBounds = ElementBounds.Fixed(28.0, 58.0, 40.0, 56.0);
        var lacrimaRightMarkerBounds = ElementBounds.Fixed(123.0, 58.0, 40.0, 56.0);
        var lacrimaBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, 40.0, 70.0, 1, 1);

        var inputslotGridbounds2 = ElementStdBounds.SlotGrid(EnumDialogArea.None, 49.0, 96.0, 1, 1);
        var outputslotGridbounds2 = ElementStdBounds.SlotGrid(EnumDialogArea.None, 153.0, 96.0, 1, 1);

        var fuelSlotBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, 72.0, 62.0, 1, 1);

        // Both background images are drawn into these same bounds, the first before the second.
        var essenceboundsBG = ElementBounds.Fixed(0.0, 30.0, 192.0, 128.0);


        var lacrimaGlasCoreboundsBG1 = ElementBounds.Fixed(0.0, 30.0, 192.0, 112.0);
        var lacrimaGlasCoreboundsBG3 = ElementBounds.Fixed(36.0, 66.0, 56.0, 56.0);

        var headingText = ElementBounds.Fixed(106.0, 16.0, 80.0, 100.0);
        var essenceText = ElementBounds.Fixed(101.0, 42.0, 100.0, 100.0);

        var output = ElementStdBounds.SlotGrid(EnumDialogArea.LeftBottom, 6.0, 52.0, 1, 1);

        string gui_celestialprism = Lang.Get("dravolor:gui-celestialprism");

        double[] colorWhite = ColorUtil.Hex2Doubles("#ffffff");
        double[] colorBlack = ColorUtil.Hex2Doubles("#000000");


        // Elements between AddIf and EndIf are only added when the condition holds. With the flag
        // false (siphon mode), the left marker shows off and the right on, and the only button
        // sits on the left marker and calls OnActivateLeft. In storage mode this is mirrored, with
        // the button on the right calling OnActivateRight. The slot grid holds the single index
        // SlotLacrima under key "slotlacrima", and the insert hint is added only if that slot is
        // empty at compose time.
        SingleComposer = capi.Gui
            .CreateCompo(GuiDialogCelestialPrismMainTextOnly + BlockEntityPosition, dialogBounds)
            .AddShadedDialogBG(backgroundBounds)
            .AddDialogTitleBar(gui_celestialprism, OnTitleBarClose)
            .BeginChildElements(backgroundBounds)
            .AddStaticImage(new AssetLocation("dravolor:dialogs/stations/lacrima-light-bg.png"), essenceboundsBG,0.2f)
            .AddStaticImage(new AssetLocation("dravolor:dialogs/stations/lacrima-bg.png"), essenceboundsBG)
            .AddIf(!CelestialPrism.IsInLacrimaStorageMode)
            .AddStaticImage(new AssetLocation("dravolor:dialogs/essencegenerators/lacrimaleft-off.png"), lacrimaLeftMarkerBounds)
            .AddStaticImage(new AssetLocation("dravolor:dialogs/essencegenerators/lacrimaright-on.png"), lacrimaRightMarkerBounds)
            .AddSmallButton(Lang.Get(" "), OnActivateLeft, lacrimaLeftMarkerBounds, EnumButtonStyle.Normal, "buttonlacrimaleft")
            .AddHoverText(Lang.Get("dravolor:gui-essencegenerator-switchesgeneratorintolacrimastoragemode"), CairoFont.WhiteSmallishText().WithFontSize(15).WithWeight(FontWeight.Normal).WithColor(colorWhite), 160, lacrimaLeftMarkerBounds)
            .AddHoverText(Lang.Get("dravolor:gui-essencegenerator-lacrimasiphonmodeactive"), CairoFont.WhiteSmallishText().WithFontSize(15).WithWeight(FontWeight.Normal).WithColor(colorWhite), 160, lacrimaRightMarkerBounds)
            .EndIf()
            .AddIf(CelestialPrism.IsInLacrimaStorageMode)
            .AddStaticImage(new AssetLocation("dravolor:dialogs/essencegenerators/lacrimaleft-on.png"), lacrimaLeftMarkerBounds)
            .AddStaticImage(new AssetLocation("dravolor:dialogs/essencegenerators/lacrimaright-off.png"), lacrimaRightMarkerBounds)
            .AddSmallButton(Lang.Get(" "), OnActivateRight, lacrimaRightMarkerBounds, EnumButtonStyle.Normal, "buttonlacrimaright")
            .AddHoverText(Lang.Get("dravolor:gui-essencegenerator-lacrimastoragemodeactive"), CairoFont.WhiteSmallishText().WithFontSize(15).WithWeight(FontWeight.Normal).WithColor(colorWhite), 160, lacrimaLeftMarkerBounds)
            .AddHoverText(Lang.Get("dravolor:gui-essencegenerator-switchesgeneratorintolacrimasiphonmode"), CairoFont.WhiteSmallishText().WithFontSize(15).WithWeight(FontWeight.Normal).WithColor(colorWhite), 160, lacrimaRightMarkerBounds)
            .EndIf()
            .AddItemSlotGrid(Inventory, SendInvPacket, 1, [CelestialPrism.SlotLacrima], fuelSlotBounds, "slotlacrima")
            .AddIf(Inventory[CelestialPrism.SlotLacrima].Empty)
            .AddHoverText(Lang.Get("dravolor:gui-essencegenerator-insertanessencecore"), CairoFont.WhiteSmallishText().WithFontSize(15).WithWeight(FontWeight.Normal).WithColor(colorWhite), 180, fuelSlotBounds, "lacrimahovertext1")
            .EndIf()
            .EndChildElements()
            .Compose();
        
        // Marks the build time used by the 100 ms check in OnAttributesModified.
        lastRedrawMs = capi.ElapsedMilliseconds;
    }
    private void SetupDialogMainOverlay()
    {
        var textBounds = ElementBounds.Fixed(0.0, 0.0, 250.0, 356.0);

        var backgroundBounds = ElementBounds.Fill.WithFixedPadding(GuiStyle.ElementToDialogPadding).WithSizing(ElementSizing.FitToChildren).WithChildren(textBounds);
        var dialogBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterMiddle);
        int essenceStars = 0;
        int essenceCurrent = 0;
        int essenceMax = 0;
        double[] colorWhite = ColorUtil.Hex2Doubles("#6ebaff");
        double[] colorBlack = ColorUtil.Hex2Doubles("#000000");
        // Reads the block entity fresh from the world at the dialog position; if it is absent or
        // of another type, the overlay shows 0 / 0 in the default colour.
        var nexus = capi.World.BlockAccessor.GetBlockEntity(BlockEntityPosition) as BlockEntityStationCelestialPrismRM;
        if (nexus != null)
        {
            // Horizontal text offset by digit count: 1000 and above gives 0, 100 to 999 gives 9,
            // 10 to 99 gives 18, and 0 to 9 gives 27; a negative value keeps 0. Example: 45 stored
            // gives 18, so the text starts at x = 83 + 18 = 101.
            if (nexus.StoredEssenceCurrent >= 1000)
            {
                essenceStars = 0;
            }
            else if (nexus.StoredEssenceCurrent >= 100)
            {
                essenceStars = 9;
            }
            else if (nexus.StoredEssenceCurrent >= 10)
            {
                essenceStars = 18;
            }
            else if (nexus.StoredEssenceCurrent >= 0)
            {
                essenceStars = 27;
            }

            // The three block-type flags are checked in the order neutral, light, dark, so when
            // several are set the last matching one decides the colour; with none set, it stays
            // #6ebaff from the declaration.
            if(Attributes.GetBool("blockentity-nexus-blocktypeneutral_rm"))
            {
                colorWhite = ColorUtil.Hex2Doubles("#6ebaff");
            }
            if(Attributes.GetBool("blockentity-nexus-blocktypelight_rm"))
            {
                colorWhite = ColorUtil.Hex2Doubles("#ffffff");
            }
            if(Attributes.GetBool("blockentity-nexus-blocktypedark_rm"))
            {
                colorWhite = ColorUtil.Hex2Doubles("#bb2626");
            }
            essenceCurrent = nexus.StoredEssenceCurrent;
            essenceMax = nexus.StoredEssenceMax;
        }
        
        var essenceFillBounds3 = ElementBounds.Fixed(83 + essenceStars, 58.0, 120.0, 30.0);

        
        // Unlike the main composer key, this overlay key contains no block position.
        string compositeText = GuiDialogCelestialPrismMainTextOnly + "-overlay";

        // Each rebuild replaces the entry under the same key, so Composers holds one overlay for
        // this key.
        Composers[compositeText] =
            capi.Gui.CreateCompo(compositeText, dialogBounds)
                .BeginChildElements(backgroundBounds)
                .AddStaticText(Lang.Get("{0} / {1}", essenceCurrent,essenceMax), CairoFont.WhiteSmallishText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(colorWhite).WithStroke(colorBlack, 3), essenceFillBounds3)
                .EndChildElements();
        // The parent is set before Compose, so the overlay's centred layout is worked out relative
        // to the main dialog's bounds.
        Composers[compositeText].Bounds.WithParent(SingleComposer.Bounds);
        Composers[compositeText].Compose();
    }
    private void OnAttributesModified()
    {
        
        // Returns while closed and drops changes within 100 ms of the last stamp; otherwise only
        // the stamp moves forward.
        if (!IsOpened()) return;
        if (capi.ElapsedMilliseconds - lastRedrawMs <= 100L) 
            return;

        lastRedrawMs = capi.ElapsedMilliseconds;
    }
    /// <summary>
    /// Flame fill driven by the input-item process counter over its max, with no default for the
    /// max. Example: counter 25 and max 100 give fillTop = 185 - 46.25 = 138.75 and a clip 47.25
    /// high, filling the bottom quarter of the flame.
    /// </summary>
    private void OnBgDraw(Context ctx, ImageSurface surface, ElementBounds currentBounds)
    {
        ctx.Save();
        Matrix matrix = ctx.Matrix;
        matrix.Translate(GuiElement.scaled(5.0), GuiElement.scaled(53.0));
        
        matrix.Scale(GuiElement.scaled(0.25), GuiElement.scaled(0.25));
        ctx.Matrix = matrix;
        capi.Gui.Icons.DrawFlame(ctx, 3.0);
        
        double fillTop = 185.0f - 185.0f * (Attributes.GetFloat(CelestialPrismInputItemProcessCounterTextOnly) / Attributes.GetFloat(CelestialPrismInputItemProcessingTimeMaxTextOnly));
        ctx.Rectangle(0.0, fillTop, 200.0, 186.0 - fillTop);
        ctx.Clip();


        LinearGradient linearGradient = new LinearGradient(0.0, GuiElement.scaled(250.0), 0.0, 0.0);
        linearGradient.AddColorStop(0.0, new Cairo.Color(1.0, 0.5, 1.0));
        linearGradient.AddColorStop(1.0, new Cairo.Color(0.25, 0.25, 1.0));
        ctx.SetSource(linearGradient);
        capi.Gui.Icons.DrawFlame(ctx, 0.0, false, false);
        linearGradient.Dispose();
        ctx.Restore();
    }

    
    
    
    /// <summary>
    /// Same drawing as OnBgDraw, with the fill fraction taken from the crafting counter and the
    /// crafting max attributes instead.
    /// </summary>
    private void OnBgDraw1(Context ctx, ImageSurface surface, ElementBounds currentBounds)
    {
        ctx.Save();
        Matrix matrix = ctx.Matrix;
        matrix.Translate(GuiElement.scaled(5.0), GuiElement.scaled(53.0));
        
        matrix.Scale(GuiElement.scaled(0.25), GuiElement.scaled(0.25));
        ctx.Matrix = matrix;
        capi.Gui.Icons.DrawFlame(ctx, 3.0);
        
        double fillTop = 185.0f - 185.0f * (Attributes.GetFloat(CelestialPrismInputItemCraftingProcessCounterTextOnly) / Attributes.GetFloat(CelestialPrismInputItemCraftingProcessingTimeMaxTextOnly));
        ctx.Rectangle(0.0, fillTop, 200.0, 186.0 - fillTop);
        ctx.Clip();
        LinearGradient linearGradient = new LinearGradient(0.0, GuiElement.scaled(250.0), 0.0, 0.0);
        linearGradient.AddColorStop(0.0, new Cairo.Color(1.0, 0.5, 1.0));
        linearGradient.AddColorStop(1.0, new Cairo.Color(0.25, 0.25, 1.0));
        ctx.SetSource(linearGradient);
        capi.Gui.Icons.DrawFlame(ctx, 0.0, false, false);
        linearGradient.Dispose();
        ctx.Restore();
    }

    private void OnInventorySlotModified(int slotid)
    {
        // Rebuilds both composers on the main thread, so the empty-slot hint and the overlay
        // follow the slot contents.
        capi.Event.EnqueueMainThreadTask(RunAllSetupDialogs, "setupdlgobeliskneutral");
    }

    private void SendInvPacket(object packet)
    {
        // Forwards the slot grid's packet to the server-side block entity at the dialog's X, Y and
        // Z.
        capi.Network.SendBlockEntityPacket(BlockEntityPosition.X, BlockEntityPosition.Y, BlockEntityPosition.Z, packet);
    }

    private void OnTitleBarClose()
    {
        TryClose();
    }

    public override void OnGuiOpened()
    {
        base.OnGuiOpened();
        Inventory.SlotModified += OnInventorySlotModified;
        // A free position is claimed before composing; the same value is freed in OnGuiClosed.
        screenPos = GetFreePos("smallblockgui");
        OccupyPos("smallblockgui", screenPos);
        RunAllSetupDialogs();
    }

    public override void OnGuiClosed()
    {
        // Unsubscribing first stops new rebuilds from being queued while closing; then the lacrima
        // grid is told the GUI closed, the base closes, and the screen position is released.
        Inventory.SlotModified -= OnInventorySlotModified;
        SingleComposer.GetSlotGrid("slotlacrima").OnGuiClosed(capi);
        base.OnGuiClosed();
        FreePos("smallblockgui", screenPos);
    }


    /// <summary>
    /// Switches to storage mode. The packet carries the new flag and the block position so the
    /// server can find the block entity. The local flag is set at once, so the rebuild shows
    /// storage mode without waiting for a sync.
    /// </summary>
    private bool OnActivateLeft()
    {
        dravolor.src.system.NetworkHandlerRM.clientChannel

            .SendPacket<dravolor.src.system.PCBlockEntityNexusIsInLacrimaStorageMode>(new dravolor
                .src.system.PCBlockEntityNexusIsInLacrimaStorageMode()
            {
                inputBoolInLacrimaStorageMode = true,
                inputIntPosX = BlockEntityPosition.X,
                inputIntPosY = BlockEntityPosition.Y,
                inputIntPosZ = BlockEntityPosition.Z
            });
        CelestialPrism.IsInLacrimaStorageMode = true;
        RunAllSetupDialogs();

        return true;
    }
    /// <summary>
    /// Mirror of OnActivateLeft: sends false, clears the local flag and rebuilds, returning the
    /// dialog to siphon mode.
    /// </summary>
    private bool OnActivateRight()
    {
            dravolor.src.system.NetworkHandlerRM.clientChannel

                .SendPacket<dravolor.src.system.PCBlockEntityNexusIsInLacrimaStorageMode>(new dravolor
                    .src.system.PCBlockEntityNexusIsInLacrimaStorageMode()
                {
                    inputBoolInLacrimaStorageMode = false,
                    inputIntPosX = BlockEntityPosition.X,
                    inputIntPosY = BlockEntityPosition.Y,
                    inputIntPosZ = BlockEntityPosition.Z
                });
        CelestialPrism.IsInLacrimaStorageMode = false;
        RunAllSetupDialogs();

        return true;
    }


    /// <summary>
    /// Only forwards to the base per-frame hook; the dialog adds no per-frame work.
    /// </summary>
    public override void OnBeforeRenderFrame3D(float deltaTime)
    {
        base.OnBeforeRenderFrame3D(deltaTime);
    }
}
