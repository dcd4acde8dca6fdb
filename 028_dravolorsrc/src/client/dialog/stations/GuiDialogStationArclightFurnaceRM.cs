/*
 * Client dialog for the arclight furnace block entity. When opened, it claims a small-block screen
 * slot and builds one composer that shows inventory slots 11 to 18 in a four-column grid. It
 * removes its listener and releases the slot claim on close. Slot edits made in the grid go to the
 * server as block entity packets at the dialog's position. Any inventory change queues a fresh
 * build on the main thread. The block entity's synced attribute tree is stored in Attributes at
 * construction and feeds the progress drawing and the time and percent text helpers.
 */
using System;
using Cairo;
using dravolor.src.common.blockentity.station;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.dialog.stations;

public class GuiDialogStationArclightFurnaceRM : GuiDialogBlockEntity
{
    /// <summary>
    /// Screen slot claimed from the "smallblockgui" group in OnGuiOpened and released with this
    /// same value in OnGuiClosed.
    /// </summary>
    private GuiDialog.EnumPosFlag screenPos;
    /// <summary>
    /// Client elapsed-time stamp, set after each compose and by OnAttributesModified; attribute
    /// changes arriving within 100 ms of it are ignored.
    /// </summary>
    private long lastRedrawMs;
    public BlockEntityStationArclightFurnaceRM ArclightFurnace { get; set; }
    public EntityPlayer OwningPlayer { get; set; }
    /// <summary>
    /// Composer key prefix; SetupDialogMain appends the block position, so each furnace position
    /// gets its own composer. The next two strings are the attribute keys for the elapsed and
    /// maximum processing time.
    /// </summary>
    protected string GuiDialogArclightFurnaceMainTextOnly { get; } = "gui-dialog-thaumicworkbench-main_rm";
    protected string GuiDialogTCEssenceProcessingTimeCurrentTextOnly { get; } = "blockentity-thaumicworkbench-essenceprocessingtimecurrent_rm";
    protected string GuiDialogTCEssenceProcessingTimeMaxTextOnly { get; } = "blockentity-thaumicworkbench-essenceprocessingtimemax_rm";
    protected string GuiDialogTCEssenceProcessingItemCostTextOnly { get; } = "blockentity-thaumicworkbench-essenceprocessingitemcost_rm";
    protected override double FloatyDialogPosition => 0.6;
    protected override double FloatyDialogAlign => 0.8;
    public override double DrawOrder => 0.2;
    public override float ZSize => 250f;

    public GuiDialogStationArclightFurnaceRM(string dialogTitleIn, EntityPlayer playerIn, BlockEntityStationArclightFurnaceRM ArclightFurnaceIn, InventoryBase InventoryIn, BlockPos BlockEntityPositionIn, SyncedTreeAttribute treeIn, ICoreClientAPI capiIn) : base(dialogTitleIn, InventoryIn, BlockEntityPositionIn, capiIn)
    {
        // When the base flags this dialog as a duplicate, the constructor stops before storing the
        // furnace, the player or the tree, and before registering the listener.
        if (IsDuplicate) return;
        ArclightFurnace = ArclightFurnaceIn;
        OwningPlayer = playerIn;
        // The listener and Attributes refer to the same tree, so later syncs both trigger
        // OnAttributesModified and become visible to everything reading Attributes.
        treeIn.OnModified.Add(new TreeModifiedListener
        {
            listener = OnAttributesModified
        });
        Attributes = treeIn;
    }

    private void RunAllSetupDialogs()
    {
        SetupDialogMain();
    }

    private void SetupDialogMain()
    {
        var textBounds = ElementBounds.Fixed(0.0, 0.0, 100.0, 100.0);
        var backgroundBounds = ElementBounds.Fill.WithFixedPadding(GuiStyle.ElementToDialogPadding).WithSizing(ElementSizing.FitToChildren).WithChildren(textBounds);
        var dialogBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.RightAlign);

        double[] colorWhite = ColorUtil.Hex2Doubles("#ffffff");
        double[] colorBlack = ColorUtil.Hex2Doubles("#000000");

        double pad = GuiElementItemSlotGridBase.unscaledSlotPadding;
        ElementBounds inputslotGridbounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, 4.0, 34.0, 4, 2).WithFixedPadding(16.0);
        ElementBounds liquidElementBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, 0.0, 126.0, 1, 1).FixedRightOf(inputslotGridbounds, -20.00).WithFixedPadding(70.0, 0.0);
        ElementBounds fuelSlotBounds1 = ElementStdBounds.SlotGrid(EnumDialogArea.None, 115.0, 26.0, 1, 1);
        ElementBounds fuelSlotBounds2 = ElementStdBounds.SlotGrid(EnumDialogArea.None, 219.0, 26.0, 1, 1);
        ElementBounds textBounds2 = ElementBounds.Fixed(96.0, 2.0, 100.0, 100.0);

        ElementBounds output = ElementStdBounds.SlotGrid(EnumDialogArea.LeftBottom, 6.0, 52.0, 1, 1);
        ElementBounds tabletNameTextForeground1 = ElementBounds.Fixed(130.0, 272.0, 200.00, 20);
        ElementBounds essenceProccessingTimeCurrentText1 = ElementBounds.Fixed(90.0, 289.0, 200.00, 20);
        ElementBounds essenceProccessingTimeMaxText1 = ElementBounds.Fixed(90.0, 304.0, 200.00, 20);
        // The composer key includes BlockEntityPosition. The grid lists eight inventory indices,
        // 11 to 18, in four columns, giving two rows that match the 4 by 2 bounds; its key
        // "outputresults" is what OnGuiClosed looks up.
        SingleComposer = capi.Gui
           .CreateCompo(GuiDialogArclightFurnaceMainTextOnly + BlockEntityPosition, dialogBounds)
           .AddShadedDialogBG(backgroundBounds)
           .AddDialogTitleBar(DialogTitle, OnTitleBarClose)
           .BeginChildElements(backgroundBounds)
           .AddItemSlotGrid(Inventory, SendInvPacket, 4, [11, 12, 13, 14, 15, 16, 17, 18], inputslotGridbounds, "outputresults")
           .EndChildElements()
           .Compose();
        // Marks the build time so attribute changes in the next 100 ms are dropped by
        // OnAttributesModified.
        lastRedrawMs = capi.ElapsedMilliseconds;
    }

    private void OnInventorySlotModified(int slotid)
    {
        // The whole composer is rebuilt as a task queued to the main thread rather than inside the
        // slot event, so the grid shows the new contents.
        capi.Event.EnqueueMainThreadTask(SetupDialogMain, "setupdlgthaumicfoundry");
    }

    private void SendInvPacket(object packet)
    {
        // Forwards the slot grid's packet to the server-side block entity addressed by the
        // dialog's X, Y and Z.
        capi.Network.SendBlockEntityPacket(BlockEntityPosition.X, BlockEntityPosition.Y, BlockEntityPosition.Z, packet);
    }

    private void OnTitleBarClose()
    {
        TryClose();
    }

    public override void OnGuiOpened()
    {
        base.OnGuiOpened();
        // Subscribed before the first build and removed in OnGuiClosed, so slot changes stop
        // rebuilding the dialog once it is closed.
        Inventory.SlotModified += OnInventorySlotModified;
        // A free position is claimed before composing; the same value is freed on close.
        screenPos = GetFreePos("smallblockgui");
        OccupyPos("smallblockgui", screenPos);
        RunAllSetupDialogs();
    }

    public override void OnGuiClosed()
    {
        // Each grid lookup uses ?. so a key with no grid in the current composer is skipped
        // instead of called.
        SingleComposer.GetSlotGrid("outputresults")?.OnGuiClosed(capi);
        SingleComposer.GetSlotGrid("slotfuel")?.OnGuiClosed(capi);
        Inventory.SlotModified -= OnInventorySlotModified;
        base.OnGuiClosed();
        FreePos("smallblockgui", screenPos);
    }
    
    /// <summary>
    /// Draws a flame outline, then fills it from the bottom with a pink-to-blue gradient clipped to
    /// the share of elapsed processing time; the max defaults to 1 when its attribute is missing.
    /// Example: current 50 and max 100 give fillTop = 185 - 92.5 = 92.5 and a clip 93.5 high, so
    /// about the lower half is filled.
    /// </summary>
    private void OnBgDraw(Context ctx, ImageSurface surface, ElementBounds currentBounds)
    {
        ctx.Save();
        Matrix matrix = ctx.Matrix;
        // Translate then scale place the flame at the scaled offset (5, 53) at a quarter size;
        // Save and Restore bracket this matrix change and the clip.
        matrix.Translate(GuiElement.scaled(5.0), GuiElement.scaled(53.0));
        matrix.Scale(GuiElement.scaled(0.25), GuiElement.scaled(0.25));
        ctx.Matrix = matrix;
        capi.Gui.Icons.DrawFlame(ctx, 3.0, true);
        
        double fillTop = 185.0f - 185.0f * (Attributes.GetFloat(GuiDialogTCEssenceProcessingTimeCurrentTextOnly) / Attributes.GetFloat(GuiDialogTCEssenceProcessingTimeMaxTextOnly, 1.0f));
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

    private void OnAttributesModified()
    {
        // Does nothing while the dialog is closed and drops calls within 100 ms of the last stamp;
        // otherwise it only moves the stamp forward.
        if (!IsOpened()) return;
        if (capi.ElapsedMilliseconds - lastRedrawMs <= 100L)
            return;
        lastRedrawMs = capi.ElapsedMilliseconds;
    }

    public override void OnBeforeRenderFrame3D(float deltaTime)
    {
        base.OnBeforeRenderFrame3D(deltaTime);
    }

    /// <summary>
    /// Remaining seconds are max minus current, truncated to int, shown with only the largest
    /// non-zero units: 3725 gives "01h:02m:05s", 65 gives "01m:05s", 5 gives "05s", and 0 becomes
    /// "---".
    /// </summary>
    private string CalcFuelTime()
    {
            
        string result;
        int secondsLeft = (int)(Attributes.GetFloat(GuiDialogTCEssenceProcessingTimeMaxTextOnly) - Attributes.GetFloat(GuiDialogTCEssenceProcessingTimeCurrentTextOnly));
        TimeSpan timeSpan = TimeSpan.FromSeconds(secondsLeft);
        result =
            timeSpan.Hours > 0
                ?
                    $"{timeSpan.Hours:D2}h:{timeSpan.Minutes:D2}m:{timeSpan.Seconds:D2}s"
                :
                    timeSpan.Minutes > 0 ? $"{timeSpan.Minutes:D2}m:{timeSpan.Seconds:D2}s" : $"{timeSpan.Seconds:D2}s";
        if (result == "00s")
        {
            result = "---";
        }

        return result;
    }

    /// <summary>
    /// Ratio of current to max as a rounded whole-percent string; 30 of 120 gives "25". Math.Round
    /// rounds halves to even, so 12.5 gives "12".
    /// </summary>
    private string CalcFuelPercent()
    {
            
        string result;
        double percent = Attributes.GetFloat(GuiDialogTCEssenceProcessingTimeCurrentTextOnly) /
                     Attributes.GetFloat(GuiDialogTCEssenceProcessingTimeMaxTextOnly) * 100f;
        result = Math.Round(percent) + "";
        return result;
    }
}
