/*
 * Client-side dialog for a thaumic workbench block, holding the player, the inventory and a synced
 * attribute tree whose change listener does nothing beyond an open check. On open it cancels the
 * player's current hand action, subscribes to slot changes and claims a screen position. Each slot
 * change queues SetupDialogMain, which only stamps the time. Helpers draw a flame progress bar and
 * format remaining time and percent from the essence processing times.
 */
using System;
using Cairo;
using dravolor.src.common.blockentity.station;
using dravolor.src.system;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.client.dialog.stations
{
    public class GuiDialogStationThaumicWorkbenchRM : GuiDialogBlockEntity
    {

        public Block ThaumicWorkbench { get; set; }
        public EntityPlayer OwningPlayer { get; set; }
        private IInventory craftingInv;
        private EnumPosFlag screenPos;
        private long lastRedrawMs;
        /// <summary>
        /// Placement and layering overrides for the base dialog: floaty position 0.6, align 0.8,
        /// draw order 0.2 and a Z size of 250.
        /// </summary>
        protected override double FloatyDialogPosition => 0.6;
        protected override double FloatyDialogAlign => 0.8;
        public override double DrawOrder => 0.2;
        public override float ZSize => 250;

        protected string GuiDialogThaumicWorkbenchMainTextOnly { get; } = "gui-dialog-thaumicworkbench-main_rm";
        /// <summary>
        /// Current and max essence processing seconds in the synced tree, read by OnBgDraw,
        /// CalcFuelTime and CalcFuelPercent.
        /// </summary>
        protected string GuiDialogTCEssenceProcessingTimeCurrentTextOnly { get; } = "blockentity-thaumicworkbench-essenceprocessingtimecurrent_rm";
        protected string GuiDialogTCEssenceProcessingTimeMaxTextOnly { get; } = "blockentity-thaumicworkbench-essenceprocessingtimemax_rm";
        protected string GuiDialogTCEssenceProcessingItemCostTextOnly { get; } = "blockentity-thaumicworkbench-essenceprocessingitemcost_rm";

        public GuiDialogStationThaumicWorkbenchRM(string dialogTitleIn, Vintagestory.API.Common.EntityPlayer playerIn, InventoryBase InventoryIn, BlockPos BlockEntityPositionIn, SyncedTreeAttribute treeIn, ICoreClientAPI capiIn) : base(dialogTitleIn, InventoryIn, BlockEntityPositionIn, capiIn)
        {
            // For a duplicate dialog the constructor stops here, leaving OwningPlayer and
            // Attributes unset.
            if (IsDuplicate) { return; }

            this.OwningPlayer = playerIn;
            treeIn.OnModified.Add(new TreeModifiedListener()
            { listener = new Action(OnAttributesModified) });
            Attributes = treeIn;

            IPlayerInventoryManager mgr = capi.World.Player.InventoryManager;
        }


        private void RunAllSetupDialogs()
        {
            SetupDialogMain();
        }


        /// <summary>
        /// Only records the current elapsed milliseconds; it runs on open and through the queued
        /// task after each slot change.
        /// </summary>
        private void SetupDialogMain()
        {
            lastRedrawMs = capi.ElapsedMilliseconds;
        }

        private void OnInventorySlotModified(int slotid)
        {
            // Queued to the main thread under the code "setupdlgthaumicworkbench".
            capi.Event.EnqueueMainThreadTask(new Action(SetupDialogMain), "setupdlgthaumicworkbench");
        }

        private void DoSendPacket(object packet)
        {
              // Sends through SendPacketClient rather than as a block entity packet, so the packet
              // carries no block coordinates.
              capi.Network.SendPacketClient(packet);
        }


        private void OnTitleBarClose()
        {
              TryClose();
        }

        public override void OnGuiOpened()
        {
            base.OnGuiOpened();
            // Stops the player's current hand action, with reason SelectionChanged, before the
            // dialog takes over.
            capi.World.Player.Entity.TryStopHandAction(true, EnumItemUseCancelReason.SelectionChanged);
            Inventory.SlotModified += OnInventorySlotModified;

            screenPos = GetFreePos("smallblockgui");
            OccupyPos("smallblockgui", screenPos);

            RunAllSetupDialogs();
        }

        private void OnBgDraw(Context ctx, ImageSurface surface, ElementBounds currentBounds)
        {
            ctx.Save();
            Matrix m = ctx.Matrix;
            m.Translate(GuiElement.scaled(5), GuiElement.scaled(53));
            m.Scale(GuiElement.scaled(0.25), GuiElement.scaled(0.25));
            ctx.Matrix = m;

            capi.Gui.Icons.DrawFlame(ctx, 3, true, true);

            #region progress
            // The max time defaults to 1 here, and the fill scale is 185. Example: current 37 and
            // max 74 give ylevel 92.5, and with the 186 in the clip height the strip is 93.5 tall.
            double ylevel = 185 - (185 * (Attributes.GetFloat(GuiDialogTCEssenceProcessingTimeCurrentTextOnly, 0) / Attributes.GetFloat(GuiDialogTCEssenceProcessingTimeMaxTextOnly, 1)));
            ctx.Rectangle(0, ylevel, 200, 186 - ylevel);
            ctx.Clip();
  
            var gradient = new LinearGradient(0, GuiElement.scaled(250), 0, 0);
            gradient.AddColorStop(0, new Cairo.Color(1, 0.5, 1, 1));
            gradient.AddColorStop(1, new Cairo.Color(0.25, 0.25, 1, 1));
            ctx.SetSource(gradient);
            capi.Gui.Icons.DrawFlame(ctx, 0, false, false);
            gradient.Dispose();
            #endregion

            ctx.Restore();
        }

        private void OnAttributesModified()
        {
            if (!IsOpened()) return;

        }

        // Called at each render frame after Compose was called at least once.
        public override void OnBeforeRenderFrame3D(float deltaTime)
        {
            base.OnBeforeRenderFrame3D(deltaTime);
        }


        private string CalcFuelTime()
        {
            string zr;

            // Same formatting as the spellforge dialog: max minus current in whole seconds, so 61
            // gives "01m:01s" and under one second gives "---".
            int fuelTime = (int)(Attributes.GetFloat(GuiDialogTCEssenceProcessingTimeMaxTextOnly, 0) - Attributes.GetFloat(GuiDialogTCEssenceProcessingTimeCurrentTextOnly, 0));
            TimeSpan ts = TimeSpan.FromSeconds(fuelTime);
            if (ts.Hours > 0)
            {
                zr = string.Format("{0:D2}h:{1:D2}m:{2:D2}s", ts.Hours, ts.Minutes, ts.Seconds);
            }
            else if (ts.Minutes > 0)
            {
                zr = string.Format("{0:D2}m:{1:D2}s", ts.Minutes, ts.Seconds);
            }
            else {
                zr = string.Format("{0:D2}s", ts.Seconds);
            }
            if (zr == "00s")
            {
                zr = "---";
            }
            return zr;
        }

        private string CalcFuelPercent()
        {
            // Percent is current over max essence time times 100, rounded with Math.Round's
            // default to-even rule; the max defaults to 0 here, not 1 as in OnBgDraw.
            var CompletionPerc = Attributes.GetFloat(GuiDialogTCEssenceProcessingTimeCurrentTextOnly, 0) / Attributes.GetFloat(GuiDialogTCEssenceProcessingTimeMaxTextOnly, 0) * 100;
            return Math.Round(CompletionPerc).ToString();
        }

    }
}
