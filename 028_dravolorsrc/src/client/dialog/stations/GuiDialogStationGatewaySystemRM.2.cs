/*
 * Builds the client dialog for a gateway pedestal and lets the player pick a destination for the
 * linked gateway core. The destination list holds only other registered gateways whose keystones
 * match this pedestal's keystone in player lock and password. SetupDialogMain reads the keystone
 * and filters DravoLor.FullGatewayDictionary into the parallel values and codes arrays, then
 * composes the whole GUI again from scratch. Picking a dropdown entry calls onDurationChanged,
 * which parses the chosen position, sends the destination packets, writes the same data onto the
 * keystone stack and sets IsUpdated, so the next rebuild shows a confirmation banner. lastRedrawMs
 * is shared by the builder and the two event handlers, which do nothing until more than 100 ms
 * have passed since it was last set.
 */
using dravolor.src.common.block.station;
using dravolor.src.common.blockentity.station;
using Cairo;
using System;
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using dravolor.src.system;
using System.Linq;

namespace dravolor.src.client.dialog.stations
{
    /// <summary>
    /// Dialog bound to one pedestal block entity; the base class supplies Inventory,
    /// BlockEntityPosition, capi, Attributes and the IsDuplicate check that the constructor relies
    /// on.
    /// </summary>
    public class GuiDialogStationGatewaySystemRM : GuiDialogBlockEntity
    {
        /// <summary>
        /// Prefix of the composer name; SetupDialogMain appends the block position so dialogs of
        /// different pedestals get different composer names.
        /// </summary>
        protected string GuiDialogGatewayPedestalMainTextOnly { get; } = "gui-dialog-thaumicworkbench-main_rm";
        /// <summary>
        /// Attribute keys for the current and maximum processing time, read from Attributes by
        /// OnBgDraw, CalcFuelTime and CalcFuelPercent.
        /// </summary>
        protected string GuiDialogTCEssenceProcessingTimeCurrentTextOnly { get; } = "blockentity-thaumicworkbench-essenceprocessingtimecurrent_rm";
        protected string GuiDialogTCEssenceProcessingTimeMaxTextOnly { get; } = "blockentity-thaumicworkbench-essenceprocessingtimemax_rm";

        /// <summary>
        /// Dropdown labels; index i always pairs with codes[i], because SetupDialogMain adds to
        /// both lists in the same step.
        /// </summary>
        private string[] values { get; set; }
        /// <summary>
        /// Position text of each listed gateway, used as the dropdown codes and parsed back into X,
        /// Y and Z by onDurationChanged.
        /// </summary>
        private string[] codes { get; set; }

        public BlockEntityStationGatewayPedestalRM GatewayPedestal { get; set; }
        public EntityPlayer OwningPlayer { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Set by onDurationChanged after a destination is sent; while a keystone is present,
        /// SetupDialogMain then adds the destination-updated banner.
        /// </summary>
        private bool IsUpdated { get; set; }
        public bool NeedsRunePosition { get; set; }
        public int RunePosition1 { get; set; }
        public int RunePosition2 { get; set; }
        public int RunePosition3 { get; set; }
        public int RunePosition4 { get; set; }
        public bool Locked { get; set; }

        public string CurrentDestinationGatewayName { get; set; }
        /// <summary>
        /// Destination last chosen; SetupDialogMain looks up its position text in codes to find the
        /// dropdown's selected index.
        /// </summary>
        public BlockPos CurrentDestinationGatewayBlockPos { get; set; }

        private IInventory craftingInv;
        private EnumPosFlag screenPos;
        /// <summary>
        /// ElapsedMilliseconds stamp of the last rebuild or refresh; both handlers below skip their
        /// work until more than 100 ms have passed since it.
        /// </summary>
        private long lastRedrawMs;
        protected override double FloatyDialogPosition
        {
            get
            {
                return 0.6;
            }
        }

        protected override double FloatyDialogAlign
        {
            get
            {
                return 0.8;
            }
        }

        public override double DrawOrder
        {
            get
            {
                return 0.2;
            }
        }

        public override float ZSize
        {
            get
            {
                return 250f;
            }
        }
        /// <summary>
        /// Only the first dialog for a position wires itself up; a duplicate keeps GatewayPedestal
        /// and OwningPlayer null and never subscribes to the tree.
        /// </summary>
        public GuiDialogStationGatewaySystemRM(string dialogTitleIn, EntityPlayer playerIn, BlockEntityStationGatewayPedestalRM GatewayPedestalIn, InventoryBase InventoryIn, BlockPos BlockEntityPositionIn, SyncedTreeAttribute treeIn, ICoreClientAPI capiIn) : base(dialogTitleIn, InventoryIn, BlockEntityPositionIn, capiIn)
        {
            if (!this.IsDuplicate)
            {
                this.GatewayPedestal = GatewayPedestalIn;
                this.OwningPlayer = playerIn;
                this.IsUpdated = false;
                // Each change to the synced tree calls OnAttributesModified; treeIn then becomes
                // Attributes, which all later attribute reads use.
                treeIn.OnModified.Add(new TreeModifiedListener
                {
                    listener = new Action(this.OnAttributesModified)
                });
                this.Attributes = treeIn;
                // Empty arrays keep values and codes non-null before the first rebuild, since
                // onDurationChanged reads their Length.
                this.values = new string[0];
                this.codes = new string[0];
            }
        }

        private void RunAllSetupDialogs()
        {
            this.SetupDialogMain();
        }
        /// <summary>
        /// Clears values and codes first, so a run with no keystone, no registered gateways or no
        /// linked core leaves both empty and the dropdown is not added.
        /// </summary>
        private void SetupDialogMain()
        {
            // Becomes the dropdown's selected index; it stays -1 when there is no current
            // destination.
            int duration = -1;
            values = new string[0];
            codes = new string[0];
            List<string> listValues = new List<string>();
            List<string> listCodes = new List<string>();

            // Filtering needs a keystone in the pedestal, at least one registered gateway and a
            // linked core position.
            if (!GatewayPedestal.inventory[GatewayPedestal.SlotKeystone].Empty &&
                DravoLor.FullGatewayDictionary.Count > 0 &&
                GatewayPedestal.ConnectedGatewayCorePos != null)
            {
                // Copy of the core position, used to skip this gateway's own dictionary entry.
                BlockPos sourceGatewayBlockPos = new BlockPos(GatewayPedestal.ConnectedGatewayCorePos.X, GatewayPedestal.ConnectedGatewayCorePos.Y, GatewayPedestal.ConnectedGatewayCorePos.Z);
                // 1. Read source keystone
                var sourceAttr = GatewayPedestal.inventory[GatewayPedestal.SlotKeystone].Itemstack.Attributes;
                // Lock settings of this pedestal's keystone; missing attributes read as unlocked,
                // not password-locked, digits 0 and an empty UID.
                bool sourceIsLocked = sourceAttr.GetBool("item-attribute-toolkeystonegateway-islockedtoplayeruid_rm", false);
                bool sourceIsPasswordLocked = sourceAttr.GetBool("item-attribute-toolkeystonegateway-ispasswordlocked_rm", false);
                int sourceDigit1 = sourceAttr.GetInt("item-attribute-toolkeystonegateway-passworddigit1_rm", 0);
                int sourceDigit2 = sourceAttr.GetInt("item-attribute-toolkeystonegateway-passworddigit2_rm", 0);
                int sourceDigit3 = sourceAttr.GetInt("item-attribute-toolkeystonegateway-passworddigit3_rm", 0);
                int sourceDigit4 = sourceAttr.GetInt("item-attribute-toolkeystonegateway-passworddigit4_rm", 0);
                string sourcePlayerUID = sourceAttr.GetString("item-attribute-toolkeystonegateway-playeruid_rm", "");

                // Each key is a gateway position and each value its inventory; a target is listed
                // only if its keystone passes the checks below.
                foreach (var entry in DravoLor.FullGatewayDictionary)
                {
                    if (entry.Key == sourceGatewayBlockPos)
                    {
                        continue;
                    }
                    var targetInventory = entry.Value;

                    // Targets are read at this pedestal's keystone slot index; a null slot or
                    // empty stack yields null through the ?. chain, and that target is skipped.
                    var targetAttr = targetInventory[GatewayPedestal.SlotKeystone]?.Itemstack?.Attributes;
                    if (targetAttr == null)
                    {
                        continue;
                    }
                    string targetName = targetAttr.GetString("item-attribute-toolkeystonegateway-name_rm", "");
                    bool targetIsLocked = targetAttr.GetBool("item-attribute-toolkeystonegateway-islockedtoplayeruid_rm", false);
                    bool targetIsPasswordLocked = targetAttr.GetBool("item-attribute-toolkeystonegateway-ispasswordlocked_rm", false);
                    int targetDigit1 = targetAttr.GetInt("item-attribute-toolkeystonegateway-passworddigit1_rm", 0);
                    int targetDigit2 = targetAttr.GetInt("item-attribute-toolkeystonegateway-passworddigit2_rm", 0);
                    int targetDigit3 = targetAttr.GetInt("item-attribute-toolkeystonegateway-passworddigit3_rm", 0);
                    int targetDigit4 = targetAttr.GetInt("item-attribute-toolkeystonegateway-passworddigit4_rm", 0);
                    string targetPlayerUID = targetAttr.GetString("item-attribute-toolkeystonegateway-playeruid_rm", "");

                    // Player-locked branch: both keystones must carry the same non-empty UID, so a
                    // keystone locked to an empty UID never matches. Mixed lock states pass
                    // neither branch, and the target is dropped.
                    if (sourceIsLocked && targetIsLocked)
                    {
                        if (!sourcePlayerUID.Equals("") && !targetPlayerUID.Equals(""))
                        {
                            if (sourcePlayerUID.Equals(targetPlayerUID))
                            {
                                if (sourceIsPasswordLocked && targetIsPasswordLocked)
                                {
                                    // All four digits must be equal; 3,1,4,1 against 3,1,4,2 fails
                                    // on the fourth. A password-locked keystone never matches one
                                    // that is not password-locked.
                                    if (sourceDigit1 == targetDigit1 &&
                                        sourceDigit2 == targetDigit2 &&
                                        sourceDigit3 == targetDigit3 &&
                                        sourceDigit4 == targetDigit4)
                                    {
                                        // Named gateways show their name; an empty name falls back
                                        // to coordinates.
                                        if (!targetName.Equals(""))
                                        {
                                            listValues.Add(targetName);
                                        }
                                        else
                                        {
                                            // Shown relative to the map centre: with MapSizeX
                                            // 1024000 and X 512100 the first number is 512100 -
                                            // 512000 = 100. Y is shown unchanged.
                                            listValues.Add((entry.Key.X - capi.World.BlockAccessor.MapSizeX / 2) + ", " +
                                                           entry.Key.Y + ", " +
                                                           (entry.Key.Z - capi.World.BlockAccessor.MapSizeZ / 2));
                                        }
                                        // The code keeps the absolute position and is added right
                                        // after the label, so the two lists stay index-aligned.
                                        listCodes.Add(entry.Key.ToString());
                                    }
                                }
                                // Cannot hold together with the password-locked check above, so
                                // each entry is added at most once.
                                if (!sourceIsPasswordLocked && !targetIsPasswordLocked)
                                {
                                    if (!targetName.Equals(""))
                                    {
                                        listValues.Add(targetName);
                                    }
                                    else
                                    {
                                        listValues.Add((entry.Key.X - capi.World.BlockAccessor.MapSizeX / 2) + ", " +
                                                       entry.Key.Y + ", " +
                                                       (entry.Key.Z - capi.World.BlockAccessor.MapSizeZ / 2));
                                    }
                                    listCodes.Add(entry.Key.ToString());
                                }
                            }
                        }
                    }
                    // Unlocked branch: the same password rule, with no UID check.
                    if (!sourceIsLocked && !targetIsLocked)
                    {
                        if (sourceIsPasswordLocked && targetIsPasswordLocked)
                        {
                            if (sourceDigit1 == targetDigit1 &&
                                sourceDigit2 == targetDigit2 &&
                                sourceDigit3 == targetDigit3 &&
                                sourceDigit4 == targetDigit4)
                            {
                                if (!targetName.Equals(""))
                                {
                                    listValues.Add(targetName);
                                }
                                else
                                {
                                    listValues.Add((entry.Key.X - capi.World.BlockAccessor.MapSizeX / 2) + ", " +
                                                   entry.Key.Y + ", " +
                                                   (entry.Key.Z - capi.World.BlockAccessor.MapSizeZ / 2));
                                }
                                listCodes.Add(entry.Key.ToString());
                            }
                        }
                        if (!sourceIsPasswordLocked && !targetIsPasswordLocked)
                        {
                            if (!targetName.Equals(""))
                            {
                                listValues.Add(targetName);
                            }
                            else
                            {
                                listValues.Add((entry.Key.X - capi.World.BlockAccessor.MapSizeX / 2) + ", " +
                                               entry.Key.Y + ", " +
                                               (entry.Key.Z - capi.World.BlockAccessor.MapSizeZ / 2));
                            }
                            listCodes.Add(entry.Key.ToString());
                        }
                    }
                }
            }

            values = listValues.ToArray();
            codes = listCodes.ToArray();
            if (CurrentDestinationGatewayBlockPos != null)
            {
                // Array.IndexOf gives -1 when the current destination is not among the listed
                // codes.
                duration = Array.IndexOf(codes, CurrentDestinationGatewayBlockPos.ToString());
            }

            // Content area of 631 by 409 units; elementBounds2 fits itself to it, and
            // elementBounds3 centres the dialog on screen.
            ElementBounds elementBounds1 = ElementBounds.Fixed(0.0, 0.0, 631.0, 409.0);
            ElementBounds elementBounds2 = ElementBounds.Fill.WithFixedPadding(0.0);
            elementBounds2.BothSizing = ElementSizing.FitToChildren;
            elementBounds2.WithChildren(new ElementBounds[] { elementBounds1 });
            ElementBounds elementBounds3 = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterMiddle);
            double[] backgroundColor = ColorUtil.Hex2Doubles("#ffffff");
            double[] strokeColor = ColorUtil.Hex2Doubles("#000000");
            // Background image area, the size of the content but 30 units lower.
            ElementBounds backgroundElementBounds = ElementBounds.Fixed(0.0, 30.0, 631.0, 409.0);

            double itemSpaceOffsetSpacing = GuiElementItemSlotGridBase.unscaledSlotPadding;

            var slotPositions = ElementStdBounds.SlotGrid(EnumDialogArea.None, 47.0, 44.0, 3, 3).WithFixedPadding(0, 31);
            var slotPositionsSpell = ElementStdBounds.SlotGrid(EnumDialogArea.None, 0.0, 126.0, 1, 1).FixedRightOf(slotPositions, -20.0).WithFixedPadding(70, 0);
            var essenceSlot = ElementStdBounds.SlotGrid(EnumDialogArea.None, 396.0, 77.0, 1, 1);
            var pedestalInputSlot = ElementBounds.Fixed(167.0, 272.0, 100.0, 100.0);

            var catalystInputSlot = ElementStdBounds.SlotGrid(EnumDialogArea.LeftTop, 6.0, 52.0, 1, 1);
            var toggleButtonBounds = ElementBounds.Fixed(130.0, 301.0, 200.0, 20.0);
            var dropDownBounds = ElementBounds.Fixed(16.0, 46.0, 196.0, 26.0);
            // Title text used unless a gateway core is found at the linked position.
            string containsLinkTextMessage = Lang.Get("dravolor:gui-gateway-gatewaycorenotconnected");
            if (GatewayPedestal.ConnectedGatewayCorePos != null)
            {
                // Shows the core position only if the block there is still a gateway core, in the
                // same centre-relative coordinates as the list.
                if (this.capi.World.BlockAccessor.GetBlock(new BlockPos(GatewayPedestal.ConnectedGatewayCorePos.X, GatewayPedestal.ConnectedGatewayCorePos.Y, GatewayPedestal.ConnectedGatewayCorePos.Z)) is BlockStationGatewayCoreRM)
                {
                    containsLinkTextMessage = Lang.Get("dravolor:gui-gateway-corepos") + " " + (GatewayPedestal.ConnectedGatewayCorePos.X - capi.World.BlockAccessor.MapSizeX / 2).ToString() + ", " +
                                              GatewayPedestal.ConnectedGatewayCorePos.Y.ToString() + ", " +
                                              (GatewayPedestal.ConnectedGatewayCorePos.Z - capi.World.BlockAccessor.MapSizeZ / 2).ToString();

                }
            }
            var duplicateMessageBounds = ElementBounds.Fixed(346, 180, 200, 40);
            var destinationUpdatedTextBounds = ElementBounds.Fixed(235, 230, 370, 100);
            var destinationUpdatedTextInfoBounds = ElementBounds.Fixed(235, 270, 370, 100);

            var composer = capi.Gui;
            // Appending BlockEntityPosition gives each pedestal its own composer name.
            var ele = composer.CreateCompo(GuiDialogGatewayPedestalMainTextOnly + (this.BlockEntityPosition != null ? ((object)this.BlockEntityPosition) : null), elementBounds3);

            // Each AddIf is evaluated while building. The catalyst hover text needs an empty
            // keystone slot and a linked obelisk, celestial prism or devouring void block. The
            // keystone slot needs the player's magic-unlocked watched attribute. The dropdown
            // needs a keystone and non-empty lists. Later changes show only after the next
            // rebuild.
            base.SingleComposer = ele.AddDialogTitleBar(containsLinkTextMessage, new Action(OnTitleBarClose), CairoFont.WhiteSmallishText(), null)
                .BeginChildElements(elementBounds2)
                    .AddStaticImage(new AssetLocation("dravolor:dialogs/stations/gateway/gatewaypedestal-bg.png"), backgroundElementBounds, Operator.Over)
                    .AddIf(GatewayPedestal.ConnectedEssenceProviderPos != null 
                    && base.Inventory[GatewayPedestal.SlotKeystone].Empty
                    && (this.capi.World.BlockAccessor.GetBlock(new BlockPos(GatewayPedestal.ConnectedEssenceProviderPos.X, GatewayPedestal.ConnectedEssenceProviderPos.Y, GatewayPedestal.ConnectedEssenceProviderPos.Z)) is BlockStationObeliskRM ||
                    this.capi.World.BlockAccessor.GetBlock(new BlockPos(GatewayPedestal.ConnectedEssenceProviderPos.X, GatewayPedestal.ConnectedEssenceProviderPos.Y, GatewayPedestal.ConnectedEssenceProviderPos.Z)) is BlockStationCelestialPrismRM ||
                    this.capi.World.BlockAccessor.GetBlock(new BlockPos(GatewayPedestal.ConnectedEssenceProviderPos.X, GatewayPedestal.ConnectedEssenceProviderPos.Y, GatewayPedestal.ConnectedEssenceProviderPos.Z)) is BlockStationDevouringVoidRM))
                        .AddAutoSizeHoverText(Lang.Get("dravolor:gui-gateway-insertanyitemtaggedasacatalyst"), CairoFont.WhiteSmallishText().WithFontSize(15).WithWeight(FontWeight.Normal).WithColor(backgroundColor), 180, essenceSlot, "slotleylineinputhovertext1")
                    .EndIf()
                    .AddIf(OwningPlayer.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                        .AddItemSlotGrid(base.Inventory, new Action<object>(this.SendInvPacket), 1, new int[] { GatewayPedestal.SlotKeystone }, essenceSlot, "keystoneslot")
                    .EndIf()
                    .AddIf(!base.Inventory[GatewayPedestal.SlotKeystone].Empty && DravoLor.FullGatewayDictionary.Count > 0 && codes.Length > 0 && this.values.Length > 0)
                        .AddDropDown(codes, values, duration, onDurationChanged, dropDownBounds, CairoFont.WhiteSmallText(), "duration")
                    .EndIf();
            // The banner appears on a rebuild after a destination was chosen, as long as a
            // keystone is still in place.
            if (!base.Inventory[GatewayPedestal.SlotKeystone].Empty && this.IsUpdated)
            {
                base.SingleComposer.AddRichtext(Lang.Get("dravolor:gui-gateway-destinationupdated"), CairoFont.WhiteDetailText()
                        .WithFontSize(24f)
                        .WithWeight(FontWeight.Bold)
                        .WithColor(ColorUtil.WhiteArgbDouble)
                        .WithStroke(ColorUtil.BlackArgbDouble, 3.0)
                        .WithOrientation(EnumTextOrientation.Center), destinationUpdatedTextBounds)
                    .AddRichtext(Lang.Get("dravolor:gui-gateway-checkpedestalformoreinfo"), CairoFont.WhiteDetailText()
                        .WithFontSize(20f)
                        .WithWeight(FontWeight.Bold)
                        .WithColor(ColorUtil.WhiteArgbDouble)
                        .WithStroke(ColorUtil.BlackArgbDouble, 3.0)
                        .WithOrientation(EnumTextOrientation.Center), destinationUpdatedTextInfoBounds
                    );
            }
            // Closes the group opened by BeginChildElements; this must come before Compose.
            base.SingleComposer.EndChildElements();

            base.SingleComposer.Compose(true);
            // The 100 ms throttle in the handlers counts from this rebuild.
            lastRedrawMs = capi.ElapsedMilliseconds;
        }

        /// <summary>
        /// Queues the rebuild as a main-thread task instead of running it inside the slot callback.
        /// </summary>
        private void OnInventorySlotModified(int slotid)
        {
            this.capi.Event.EnqueueMainThreadTask(new Action(this.SetupDialogMain), "setupdlggateway");
        }
        /// <summary>
        /// Sends packets from the keystone slot grid through the client network API.
        /// </summary>
        private void SendInvPacket(object packet)
        {
            this.capi.Network.SendPacketClient(packet);
        }
        private void OnTitleBarClose()
        {
            this.TryClose();
        }
        /// <summary>
        /// Draws a flame outline, then fills a second flame with a gradient only below a clip line,
        /// as a gauge of current over maximum processing time.
        /// </summary>
        private void OnBgDraw(Context ctx, ImageSurface surface, ElementBounds currentBounds)
        {
            ctx.Save();
            Matrix matrix = ctx.Matrix;
            // Offsets the drawing by scaled 5 and 53 units and draws at a quarter scale; ctx.Save
            // above lets Restore undo this.
            matrix.Translate(GuiElement.scaled(5.0), GuiElement.scaled(53.0));
            matrix.Scale(GuiElement.scaled(0.25), GuiElement.scaled(0.25));
            ctx.Matrix = matrix;
            this.capi.Gui.Icons.DrawFlame(ctx, 3.0, true, true);
            // Clip top in flame units: current 50 and max 100 give 185 - 92.5 = 92.5, so the lower
            // half fills. A current of 0 gives 185, which leaves a 1-unit strip. A missing max
            // reads as 1.
            double pgr = (double)(185f - 185f * (this.Attributes.GetFloat(GuiDialogTCEssenceProcessingTimeCurrentTextOnly, 0f) / this.Attributes.GetFloat(GuiDialogTCEssenceProcessingTimeMaxTextOnly, 1f)));
            // Runs from the clip top to 186, so the filled height grows as current approaches max.
            ctx.Rectangle(0.0, pgr, 200.0, (double)((float)186 - pgr));
            ctx.Clip();
            LinearGradient linearGradient = new LinearGradient(0.0, GuiElement.scaled(250.0), 0.0, 0.0);
            linearGradient.AddColorStop(0.0, new Color(1, 0.5, 1, 1.0));
            linearGradient.AddColorStop(1.0, new Color(0.25, 0.25, 1, 1.0));
            ctx.SetSource(linearGradient);
            this.capi.Gui.Icons.DrawFlame(ctx, 0.0, false, false);
            ((Gradient)linearGradient).Dispose();
            ctx.Restore();
        }
        /// <summary>
        /// Runs for every change of Attributes. It returns while the dialog is closed or within 100
        /// ms of the last stamp, and otherwise renews lastRedrawMs.
        /// </summary>
        private void OnAttributesModified()
        {
            if (!this.IsOpened())
            {
                return;
            }
            if (this.capi.ElapsedMilliseconds - this.lastRedrawMs <= 100L)
            {
                return;
            }
            if (this.SingleComposer != null && GatewayPedestal.ConnectedGatewayCorePos != null)
            {
            }
            this.lastRedrawMs = this.capi.ElapsedMilliseconds;
        }

        /// <summary>
        /// At most once per 100 ms, copies the destination name stored in Attributes into
        /// CurrentDestinationGatewayName, once the dialog is composed and a core is linked.
        /// </summary>
        public override void OnBeforeRenderFrame3D(float deltaTime)
        {
            base.OnBeforeRenderFrame3D(deltaTime);
            if (this.capi.ElapsedMilliseconds - this.lastRedrawMs <= 100L)
            {
                return;
            }
            if (this.SingleComposer != null && GatewayPedestal.ConnectedGatewayCorePos != null)
            {
                this.CurrentDestinationGatewayName = this.Attributes.GetString("blockentity-gatewaycore-currentdestinationgateway-name_rm", "");
            }
            this.lastRedrawMs = this.capi.ElapsedMilliseconds;
        }

        /// <summary>
        /// Remaining time as text, from the whole seconds of max minus current.
        /// </summary>
        private string CalcFuelTime()
        {
            string result;
            int toSpareTime2 = (int)(this.Attributes.GetFloat(GuiDialogTCEssenceProcessingTimeMaxTextOnly, 0f) - this.Attributes.GetFloat(GuiDialogTCEssenceProcessingTimeCurrentTextOnly, 0f));
            // Example: max 4000 and current 100 give 3900 s, which shows as "01h:05m:00s".
            // TimeSpan.Hours leaves out whole days, so 90000 s shows as "01h:00m:00s".
            TimeSpan t = TimeSpan.FromSeconds((double)toSpareTime2);
            if (t.Hours > 0)
            {
                result = string.Format("{0:D2}h:{1:D2}m:{2:D2}s", t.Hours, t.Minutes, t.Seconds);
            }
            else if (t.Minutes > 0)
            {
                result = string.Format("{0:D2}m:{1:D2}s", t.Minutes, t.Seconds);
            }
            else
            {
                result = string.Format("{0:D2}s", t.Seconds);
            }
            // Zero remaining time, including missing attributes, shows as "---".
            if (result == "00s")
            {
                result = "---";
            }
            return result;
        }
        /// <summary>
        /// Example: current 37 and max 80 give 46.25, shown as "46". Math.Round rounds halves to
        /// even, and a missing max reads as 0.
        /// </summary>
        private string CalcFuelPercent()
        {
            return Math.Round((double)(this.Attributes.GetFloat(GuiDialogTCEssenceProcessingTimeCurrentTextOnly, 0f) / this.Attributes.GetFloat(GuiDialogTCEssenceProcessingTimeMaxTextOnly, 0f) * 100f)).ToString();
        }
        /// <summary>
        /// Dropdown callback; code is the position text of the chosen entry, and the selected flag
        /// is not read.
        /// </summary>
        private void onDurationChanged(string code, bool selected)
        {
            // Needs filled lists and a linked core, because the core position is the target of the
            // destination packet.
            if (codes.Length > 0 && values.Length > 0)
            {
                if (GatewayPedestal.ConnectedGatewayCorePos != null)
                {
                    foreach (var item in codes)
                    {
                        if (item.Equals(code))
                        {
                            // Index of the matching code, used to fetch its label from values.
                            int position = Array.IndexOf(codes, item);
                            // Takes the first three comma-separated fields of the position text as
                            // X, Y and Z. int.Parse throws if a field is not a number.
                            string xDestinationString = code.Split(',')[0];
                            string yDestinationString = code.Split(',')[1];
                            string zDestinationString = code.Split(',')[2];
                            int xDestination = int.Parse(xDestinationString);
                            int yDestination = int.Parse(yDestinationString);
                            int zDestination = int.Parse(zDestinationString);
                            var tempBlockPos = new BlockPos(xDestination, yDestination, zDestination);
                            CurrentDestinationGatewayBlockPos = tempBlockPos;
                            // A label equal to its code counts as having no name, and a localized
                            // placeholder is sent instead.
                            if (!codes[position].Equals(values[position]))
                            {
                                CurrentDestinationGatewayName = values[position];
                            }
                            else
                            {
                                CurrentDestinationGatewayName = Lang.Get("dravolor:gui-gateway-nodestinationname");
                            }
                            // Sets the core's destination, using absolute coordinates and the
                            // chosen name.
                            RMHelpers.SendPacketBlockGatewaySetDestination(OwningPlayer.World, GatewayPedestal.ConnectedGatewayCorePos.X, GatewayPedestal.ConnectedGatewayCorePos.Y, GatewayPedestal.ConnectedGatewayCorePos.Z, xDestination, yDestination, zDestination, CurrentDestinationGatewayName);


                            if (!GatewayPedestal.inventory[GatewayPedestal.SlotKeystone].Empty)
                            {
                                // The last part of the core block's code is sent with the keystone
                                // sync packet and stored on the keystone.
                                string orientation = this.capi.World.BlockAccessor.GetBlock(GatewayPedestal.ConnectedGatewayCorePos.AsBlockPos).LastCodePart();

                                // Keystone sync, addressed by this pedestal's position.
                                RMHelpers.SendPacketItemToolKeystoneSyncForDestinationPosOnly(OwningPlayer.World,
                                                                                              this.BlockEntityPosition.X, this.BlockEntityPosition.Y, this.BlockEntityPosition.Z,
                                                                                              xDestination, yDestination, zDestination,
                                                                                              CurrentDestinationGatewayName, orientation);

                                // Writes the same destination onto the keystone stack in the
                                // client inventory, using the attribute keys of the keystone item.
                                GatewayPedestal.inventory[GatewayPedestal.SlotKeystone].Itemstack.Attributes.SetInt("item-attribute-toolkeystonegateway-destinationgatewaypedestal-posx_rm", xDestination);
                                GatewayPedestal.inventory[GatewayPedestal.SlotKeystone].Itemstack.Attributes.SetInt("item-attribute-toolkeystonegateway-destinationgatewaypedestal-posy_rm", yDestination);
                                GatewayPedestal.inventory[GatewayPedestal.SlotKeystone].Itemstack.Attributes.SetInt("item-attribute-toolkeystonegateway-destinationgatewaypedestal-posz_rm", zDestination);
                                GatewayPedestal.inventory[GatewayPedestal.SlotKeystone].Itemstack.Attributes.SetString("item-attribute-toolkeystonegateway-destinationgatewaypedestal-name_rm", CurrentDestinationGatewayName);
                                GatewayPedestal.inventory[GatewayPedestal.SlotKeystone].Itemstack.Attributes.SetString("item-attribute-toolkeystonegateway-destinationgatewaycoreorientation_rm", orientation);
                            }
                            // The banner appears only on the next rebuild, since this method does
                            // not call SetupDialogMain.
                            IsUpdated = true;
                        }
                    }
                }
            }
        }
    }
}
