/*
 * Builds the block-entity dialog for a gateway pedestal. It lists the other known gateways whose
 * keystone locks agree with the keystone in this pedestal, and sends the chosen destination to the
 * server. SetupDialogMain reads the pedestal's keystone slot and the mod-wide gateway dictionary.
 * It fills two parallel arrays: `values` holds the labels shown in the dropdown and `codes` holds
 * position strings. It then composes the GUI. When the player picks an entry, onDurationChanged
 * parses that entry's code back into a position, sends two packets and writes the same destination
 * onto the local keystone stack. OnBeforeRenderFrame3D and OnAttributesModified share
 * `lastRedrawMs` as a 100 ms throttle.
 */
using System;
using System.Collections.Generic;
using Cairo;
using dravolor.src.common.blockentity.station;
using dravolor.src.system;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.dialog.stations
{
    public class GuiDialogStationGatewaySystemRM : GuiDialogBlockEntity
    {
        /// <summary>
        /// Serves as the prefix of the composer key, so each pedestal position gets its own
        /// composer.
        /// </summary>
        protected string GuiDialogGatewayPedestalMainTextOnly { get; } = "gui-dialog-thaumicworkbench-main_rm";
        /// <summary>
        /// This key and the next one name the current and maximum processing-time attributes.
        /// OnBgDraw, CalcFuelTime and CalcFuelPercent read both of them from Attributes.
        /// </summary>
        protected string GuiDialogTCEssenceProcessingTimeCurrentTextOnly { get; } = "blockentity-thaumicworkbench-essenceprocessingtimecurrent_rm";
        protected string GuiDialogTCEssenceProcessingTimeMaxTextOnly { get; } = "blockentity-thaumicworkbench-essenceprocessingtimemax_rm";
        private IInventory? craftingInv;
        private EnumPosFlag screenPos;
        /// <summary>
        /// Holds the client time in milliseconds of the last rebuild or refresh. Both 100 ms
        /// throttles compare against it.
        /// </summary>
        private long lastRedrawMs;
        public EntityPlayer OwningPlayer { get; set; }
        public BlockEntityStationGatewayPedestalRM GatewayPedestal { get; set; }
        /// <summary>
        /// Holds the dropdown labels. It always has the same length and order as `codes`, so one
        /// index identifies the same gateway in both arrays.
        /// </summary>
        private string[] values { get; set; }
        /// <summary>
        /// Holds one "X,Y,Z,dimension" string per entry, in absolute block coordinates.
        /// onDurationChanged splits this string back into a BlockPos.
        /// </summary>
        private string[] codes { get; set; }
        /// <summary>
        /// Set to true after a destination is chosen. While it is true and a keystone is present,
        /// the next SetupDialogMain adds the "destination updated" texts.
        /// </summary>
        private bool IsUpdated { get; set; }
        public string Name { get; set; }
        public bool NeedsRunePosition { get; set; }
        public int RunePosition1 { get; set; }
        public int RunePosition2 { get; set; }
        public int RunePosition3 { get; set; }
        public int RunePosition4 { get; set; }
        public bool Locked { get; set; }
        public string CurrentDestinationGatewayName { get; set; }
        public BlockPos CurrentDestinationGatewayBlockPos { get; set; }
        protected override double FloatyDialogPosition => 0.6;
        protected override double FloatyDialogAlign => 0.8;
        public override double DrawOrder => 0.2;
        public override float ZSize => 250f;

        public GuiDialogStationGatewaySystemRM(string dialogTitleIn, EntityPlayer playerIn,
            BlockEntityStationGatewayPedestalRM GatewayPedestalIn, InventoryBase InventoryIn,
            BlockPos BlockEntityPositionIn, SyncedTreeAttribute treeIn,
            ICoreClientAPI capiIn) : base(dialogTitleIn, InventoryIn, BlockEntityPositionIn, capiIn)
        {
            // When the base class reports that a dialog for this block position is already open,
            // construction stops here and the fields below stay unset.
            if (IsDuplicate) return;

            GatewayPedestal = GatewayPedestalIn;
            OwningPlayer = playerIn;
            IsUpdated = false;

            // Subscribes to the synced attribute tree so that server-side attribute changes call
            // OnAttributesModified.
            treeIn.OnModified.Add(new TreeModifiedListener
            {
                listener = OnAttributesModified
            });
            // Keeping the tree as Attributes is what lets the drawing and time helpers read the
            // processing-time values.
            Attributes = treeIn;


            // Both arrays start empty so that the length checks in onDurationChanged and in the
            // dropdown AddIf fail until the first setup has filled them.
            values = [];
            codes = [];
        }

        private void RunAllSetupDialogs()
        {
            SetupDialogMain();
        }

        /// <summary>
        /// Rebuilds the whole dialog from scratch. It runs once per call and again on every
        /// keystone slot change through OnInventorySlotModified, so any state it needs must come
        /// from the pedestal, the dictionary or the fields, not from the old composer.
        /// </summary>
        private void SetupDialogMain()
        {
            //clear dropdown menu
            values = [];
            codes = [];
            var DropDownValues = new List<String>();
            var DropDownCodes = new List<String>();
            // Index of the current destination in codes, or -1 (no entry preselected) when none is
            // set or it is no longer listed.
            int value = -1;

            // The list is built only when a keystone is present, the dictionary has entries and a
            // gateway core is connected. Otherwise both arrays stay empty and the dropdown is left
            // out of the composer.
            if (!GatewayPedestal.inventory[GatewayPedestal.SlotKeystone].Empty && DravoLor.FullGatewayDictionary is { Count: > 0 } &&
                GatewayPedestal.ConnectedGatewayCorePos != null)
            {
                // The connected core position is rebuilt in the pedestal's own dimension so the
                // loop can compare it with the dictionary keys.
                var ConnectedGatewayCorePosBlockPos = new BlockPos(GatewayPedestal.ConnectedGatewayCorePos.X, GatewayPedestal.ConnectedGatewayCorePos.Y, GatewayPedestal.ConnectedGatewayCorePos.Z, GatewayPedestal.Pos.dimension);

                // Reads the lock settings of the keystone in this pedestal. Missing attributes
                // default to "not locked", password digits of 0 and an empty uid. The candidates'
                // keystones are read the same way and compared against these values.
                var ToolPrimaryIslockedToPlayerUid = GatewayPedestal.inventory[GatewayPedestal.SlotKeystone].Itemstack.Attributes.GetBool("item-attribute-toolkeystonegateway-islockedtoplayeruid_rm", false);
                var ToolPrimaryIsPasswordLocked = GatewayPedestal.inventory[GatewayPedestal.SlotKeystone].Itemstack.Attributes.GetBool("item-attribute-toolkeystonegateway-ispasswordlocked_rm", false);
                var keystonePrimaryPasswordDigit1 = GatewayPedestal.inventory[GatewayPedestal.SlotKeystone].Itemstack.Attributes.GetInt("item-attribute-toolkeystonegateway-passworddigit1_rm", 0);
                var keystonePrimaryPasswordDigit2 = GatewayPedestal.inventory[GatewayPedestal.SlotKeystone].Itemstack.Attributes.GetInt("item-attribute-toolkeystonegateway-passworddigit2_rm", 0);
                var keystonePrimaryPasswordDigit3 = GatewayPedestal.inventory[GatewayPedestal.SlotKeystone].Itemstack.Attributes.GetInt("item-attribute-toolkeystonegateway-passworddigit3_rm", 0);
                var keystonePrimaryPasswordDigit4 = GatewayPedestal.inventory[GatewayPedestal.SlotKeystone].Itemstack.Attributes.GetInt("item-attribute-toolkeystonegateway-passworddigit4_rm", 0);
                var ToolPrimaryPlayerUid = GatewayPedestal.inventory[GatewayPedestal.SlotKeystone].Itemstack.Attributes.GetString("item-attribute-toolkeystonegateway-playeruid_rm", "");
                
                // A gateway is listed only when both keystones agree on both locks. Either both
                // are uid-locked to the same non-empty uid, or neither is uid-locked. Likewise,
                // either both are password-locked with all four digits equal, or neither is.
                // Example: this keystone is password-locked with 1,2,3,4 and the candidate with
                // 1,2,3,5; the fourth digit differs, so the candidate is skipped. A candidate with
                // no password lock is also skipped, because neither branch matches mixed lock
                // states.
                foreach (var gateway in DravoLor.FullGatewayDictionary)
                {
                    //check if its current block pos, if yes skip
                    if (gateway.Key == ConnectedGatewayCorePosBlockPos)
                        continue;

                    var gatewayDictionaryValue = gateway.Value;
                    // Each dictionary value is indexed by the same keystone slot number as the
                    // pedestal. Entries whose slot has no item stack or no attributes are skipped.
                    var DropdownInvSlot1ItemAttribute = gatewayDictionaryValue[GatewayPedestal.SlotKeystone]?.Itemstack?.Attributes;
                    if (DropdownInvSlot1ItemAttribute == null)
                        continue;
                    var DropDownToolPrimaryName = DropdownInvSlot1ItemAttribute.GetString("item-attribute-toolkeystonegateway-name_rm", "");
                    var DropDownToolPrimaryIslockedToPlayerUid = DropdownInvSlot1ItemAttribute.GetBool("item-attribute-toolkeystonegateway-islockedtoplayeruid_rm", false);
                    var DropDownToolPrimaryIsPasswordLocked = DropdownInvSlot1ItemAttribute.GetBool("item-attribute-toolkeystonegateway-ispasswordlocked_rm", false);
                    var DropDownToolPrimaryPasswordDigit1 = DropdownInvSlot1ItemAttribute.GetInt("item-attribute-toolkeystonegateway-passworddigit1_rm", 0);
                    var DropDownToolPrimaryPasswordDigit2 = DropdownInvSlot1ItemAttribute.GetInt("item-attribute-toolkeystonegateway-passworddigit2_rm", 0);
                    var DropDownToolPrimaryPasswordDigit3 = DropdownInvSlot1ItemAttribute.GetInt("item-attribute-toolkeystonegateway-passworddigit3_rm", 0);
                    var DropDownToolPrimaryPasswordDigit4 = DropdownInvSlot1ItemAttribute.GetInt("item-attribute-toolkeystonegateway-passworddigit4_rm", 0);
                    var DropDownToolPrimaryPlayerUid = DropdownInvSlot1ItemAttribute.GetString("item-attribute-toolkeystonegateway-playeruid_rm", "");
                    
                    //-------------------------------------------
                    //is Uid Lock found and is true and the uid's are equal
                    if (ToolPrimaryIslockedToPlayerUid && DropDownToolPrimaryIslockedToPlayerUid && !ToolPrimaryPlayerUid.Equals("") && ToolPrimaryPlayerUid.Equals(DropDownToolPrimaryPlayerUid))
                    {
                        if (ToolPrimaryIsPasswordLocked && DropDownToolPrimaryIsPasswordLocked)
                        {
                            //password lock found and is true, so check if keystone passwords are equal
                            if (keystonePrimaryPasswordDigit1 == DropDownToolPrimaryPasswordDigit1 && keystonePrimaryPasswordDigit2 == DropDownToolPrimaryPasswordDigit2 && keystonePrimaryPasswordDigit3 == DropDownToolPrimaryPasswordDigit3 && keystonePrimaryPasswordDigit4 == DropDownToolPrimaryPasswordDigit4)
                            {
                                //tool password matches block password, display this to dropdown menu

                                //-------------------------------------------
                                //add name to dropdown menu if found
                                if (!DropDownToolPrimaryName.Equals(""))
                                    DropDownValues.Add(DropDownToolPrimaryName);
                                else
                                    DropDownValues.Add(gateway.Key.X - capi.World.BlockAccessor.MapSizeX / 2 + "" + ", " + gateway.Key.Y + "" + ", " + (gateway.Key.Z - capi.World.BlockAccessor.MapSizeZ / 2 + ""));

                                // The code keeps absolute coordinates plus the dimension. For a
                                // gateway at (512100, 110, 512050, 0) it is "512100,110,512050,0",
                                // which onDurationChanged parses back field by field.
                                DropDownCodes.Add(gateway.Key.X + "" +","+ gateway.Key.Y + "" + "," + gateway.Key.Z + "" + "," + gateway.Key.dimension + "");
                            }
                        }
                        if (!ToolPrimaryIsPasswordLocked && !DropDownToolPrimaryIsPasswordLocked)
                        {
                            //neither keystone is locked with any password
                            //so open the gui as is, setup the gui components
                            
                            //-------------------------------------------
                            //add name to dropdown menu if found
                            if (!DropDownToolPrimaryName.Equals(""))
                                DropDownValues.Add(DropDownToolPrimaryName);
                            else
                                DropDownValues.Add(gateway.Key.X - capi.World.BlockAccessor.MapSizeX / 2 + "" + ", " + gateway.Key.Y + "" + ", " + (gateway.Key.Z - capi.World.BlockAccessor.MapSizeZ / 2 + ""));

                            DropDownCodes.Add(gateway.Key.X + "" +","+ gateway.Key.Y + "" + "," + gateway.Key.Z + "" + "," + gateway.Key.dimension + "");
                        }
                    }
                     //-------------------------------------------
                    //is Uid Lock NOT found or false on both keystones
                    if (!ToolPrimaryIslockedToPlayerUid && !DropDownToolPrimaryIslockedToPlayerUid)
                    {
                        if (ToolPrimaryIsPasswordLocked && DropDownToolPrimaryIsPasswordLocked)
                        {
                            //password lock found and is true, so check if keystone passwords are equal
                            if (keystonePrimaryPasswordDigit1 == DropDownToolPrimaryPasswordDigit1 && keystonePrimaryPasswordDigit2 == DropDownToolPrimaryPasswordDigit2 && keystonePrimaryPasswordDigit3 == DropDownToolPrimaryPasswordDigit3 && keystonePrimaryPasswordDigit4 == DropDownToolPrimaryPasswordDigit4)
                            {
                                //tool password matches block password, display this to dropdown menu

                                //-------------------------------------------
                                //add name to dropdown menu if found
                                if (!DropDownToolPrimaryName.Equals(""))
                                    DropDownValues.Add(DropDownToolPrimaryName);
                                else
                                    DropDownValues.Add(gateway.Key.X - capi.World.BlockAccessor.MapSizeX / 2 + "" + ", " + gateway.Key.Y + "" + ", " + (gateway.Key.Z - capi.World.BlockAccessor.MapSizeZ / 2 + ""));

                                DropDownCodes.Add(gateway.Key.X + "" +","+ gateway.Key.Y + "" + "," + gateway.Key.Z + "" + "," + gateway.Key.dimension + "");
                            }
                        }
                        if (!ToolPrimaryIsPasswordLocked && !DropDownToolPrimaryIsPasswordLocked)
                        {
                            //neither keystone is locked with any password
                            //so open the gui as is, setup the gui components
                            
                            //-------------------------------------------
                            //add name to dropdown menu if found
                            if (!DropDownToolPrimaryName.Equals(""))
                                DropDownValues.Add(DropDownToolPrimaryName);
                            else
                                DropDownValues.Add(gateway.Key.X - capi.World.BlockAccessor.MapSizeX / 2 + "" + ", " + gateway.Key.Y + "" + ", " + (gateway.Key.Z - capi.World.BlockAccessor.MapSizeZ / 2 + ""));

                            DropDownCodes.Add(gateway.Key.X + "" +","+ gateway.Key.Y + "" + "," + gateway.Key.Z + "" + "," + gateway.Key.dimension + "");
                        }
                    }
                }
            }

            // The labels and codes are added as pairs in the same branches, which keeps the arrays
            // index-aligned.
            values = DropDownValues.ToArray();
            codes = DropDownCodes.ToArray();
            if (CurrentDestinationGatewayBlockPos is BlockPos dest)
                value = Array.IndexOf<String>(codes, dest.X + "," + dest.Y + "," + dest.Z + "," + dest.dimension);

            ElementBounds bgBounds = ElementBounds.Fixed(0, 0, 400 + 231, 409);
            ElementBounds textBounds = ElementBounds.Fill.WithFixedPadding(0);
            textBounds.BothSizing = ElementSizing.FitToChildren;
            textBounds.WithChildren(bgBounds);

            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog
                .WithAlignment(EnumDialogArea.CenterMiddle);

            double[] White = ColorUtil.Hex2Doubles("#ffffff");
            double[] Black = ColorUtil.Hex2Doubles("#000000");

            // The background image bounds are offset 30 units down, leaving room for the title
            // bar.
            ElementBounds BgElementBounds = ElementBounds.Fixed(0, 30, 631, 409);
            double pad = GuiElementItemSlotGridBase.unscaledSlotPadding;
            //fuel
            var slotBounds2 = ElementStdBounds.SlotGrid(EnumDialogArea.None, 47, 44, 3, 3).WithFixedPadding(0, 31);
            var progressBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, 0, 126, 1, 1).FixedRightOf(slotBounds2, -20).WithFixedPadding(70, 0);
            // The keystone slot and its hover text share these bounds, so the hint appears over
            // the empty slot.
            var slotBoundsKeystoneSlot = ElementStdBounds.SlotGrid(EnumDialogArea.None, 396, 77, 1, 1);
            var checkBounds = ElementBounds.Fixed(167, 272, 100, 100);
            //input
            var slotBounds1 = ElementStdBounds.SlotGrid(EnumDialogArea.LeftTop, 6, 52, 1, 1);
            var DropDownListMenuForGateways = ElementBounds.Fixed(130, 301, 200, 20);
            var ydurationtext = ElementBounds.Fixed(16, 46, 196, 26);
            
            //------------------------------------------
            //temp tool gateway tier only names or just plain location coord printout if name attribute not found
            var DisplayWarpRuneInSocketName1 = Lang.Get("dravolor:gui-gateway-gatewaycorenotconnected");
            if (GatewayPedestal.ConnectedGatewayCorePos != null)
            {
                if(capi.World.BlockAccessor.GetBlock(new BlockPos(GatewayPedestal.ConnectedGatewayCorePos.X, GatewayPedestal.ConnectedGatewayCorePos.Y, GatewayPedestal.ConnectedGatewayCorePos.Z, GatewayPedestal.Pos.dimension)) is src.common.block.station.BlockStationGatewayCoreRM)
                    DisplayWarpRuneInSocketName1 = Lang.Get("dravolor:gui-gateway-corepos") + " " + (GatewayPedestal.ConnectedGatewayCorePos.X - capi.World.BlockAccessor.MapSizeX / 2) + ", " + GatewayPedestal.ConnectedGatewayCorePos.Y + ", " + (GatewayPedestal.ConnectedGatewayCorePos.Z - capi.World.BlockAccessor.MapSizeZ / 2);
            }
                //---------------------------------------------
            //Destination Set Succesfully
            ElementBounds txtOrigin2 = ElementBounds.Fixed(346, 180, 200, 40);
            ElementBounds txtOrigin3 = ElementBounds.Fixed(235, 230, 370, 100);
            ElementBounds txtOrigin4 = ElementBounds.Fixed(235, 270, 370, 100);

            // The composer key includes the block position, so dialogs for different pedestals do
            // not share a composer.
            SingleComposer = capi.Gui
                .CreateCompo($"{GuiDialogGatewayPedestalMainTextOnly}{(BlockEntityPosition!=null?(BlockEntityPosition.ToString()):null)}", dialogBounds)
                .AddDialogTitleBar(DisplayWarpRuneInSocketName1, OnTitleBarClose, CairoFont.WhiteSmallishText())
                .BeginChildElements(textBounds)
                .AddStaticImage(new AssetLocation("dravolor:dialogs/stations/gateway/gatewaypedestal-bg.png"), BgElementBounds, Cairo.Operator.Over)
                .AddIf(GatewayPedestal.ConnectedEssenceProviderPos != null && Inventory[GatewayPedestal.SlotKeystone].Empty && (capi.World.BlockAccessor.GetBlock(new BlockPos(GatewayPedestal.ConnectedEssenceProviderPos.X, GatewayPedestal.ConnectedEssenceProviderPos.Y, GatewayPedestal.ConnectedEssenceProviderPos.Z, GatewayPedestal.Pos.dimension)) is src.common.block.station.BlockStationObeliskRM || capi.World.BlockAccessor.GetBlock(new BlockPos(GatewayPedestal.ConnectedEssenceProviderPos.X, GatewayPedestal.ConnectedEssenceProviderPos.Y, GatewayPedestal.ConnectedEssenceProviderPos.Z, GatewayPedestal.Pos.dimension)) is src.common.block.station.BlockStationCelestialPrismRM || capi.World.BlockAccessor.GetBlock(new BlockPos(GatewayPedestal.ConnectedEssenceProviderPos.X, GatewayPedestal.ConnectedEssenceProviderPos.Y, GatewayPedestal.ConnectedEssenceProviderPos.Z, GatewayPedestal.Pos.dimension)) is src.common.block.station.BlockStationDevouringVoidRM))
                .AddAutoSizeHoverText(Lang.Get("dravolor:gui-gateway-insertanyitemtaggedasacatalyst"), CairoFont.WhiteSmallishText().WithFontSize(15f).WithWeight(FontWeight.Normal).WithColor(White), 180, slotBoundsKeystoneSlot, "slotleylineinputhovertext1")
                .EndIf()
                .AddIf((bool)OwningPlayer.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                .AddItemSlotGrid(Inventory, SendInvPacket, 1, [GatewayPedestal.SlotKeystone], slotBoundsKeystoneSlot, "keystoneslot")
                .EndIf()
                .AddIf(!Inventory[GatewayPedestal.SlotKeystone].Empty && DravoLor.FullGatewayDictionary is { Count: > 0 } && codes.Length > 0 && values.Length > 0)
                .AddDropDown(codes, values, value, onDurationChanged, ydurationtext, CairoFont.WhiteSmallText(), "duration")
                .EndIf()
                ;
            
            // The confirmation texts are added after the chained AddIf calls but before
            // EndChildElements, so they lie inside the same child bounds.
            if(!Inventory[GatewayPedestal.SlotKeystone].Empty && IsUpdated)
                SingleComposer.AddRichtext(Lang.Get("dravolor:gui-gateway-destinationupdated"), CairoFont.WhiteDetailText().WithFontSize(24).WithWeight(FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center),txtOrigin3, null)
                    .AddRichtext(Lang.Get("dravolor:gui-gateway-checkpedestalformoreinfo"), CairoFont.WhiteDetailText().WithFontSize(20).WithWeight(FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center),txtOrigin4, null);
            
            SingleComposer.EndChildElements();
            
            SingleComposer.Compose();

            // Stamping the rebuild time delays the next throttled refresh by at least 100 ms.
            lastRedrawMs = capi.ElapsedMilliseconds;
        }


        private void OnInventorySlotModified(int slotid)
        {
            // The rebuild is queued as a main-thread task under the given code name instead of
            // running inside the slot callback.
            capi.Event.EnqueueMainThreadTask(SetupDialogMain, "setupdlggateway");
        }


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
            SingleComposer.GetSlotGrid("keystoneslot")?.OnGuiClosed(capi);
            Inventory.SlotModified -= OnInventorySlotModified;
            base.OnGuiClosed();
            FreePos("smallblockgui", screenPos);
        }

        private void SendInvPacket(object packet)
        {
            capi.Network.SendPacketClient(packet);
        }

        private void OnTitleBarClose()
        {
            TryClose();
        }
        
        /// <summary>
        /// Draws a flame outline and then a gradient-filled flame clipped to the progress fraction.
        /// Example: current 30 and max 60 give offsetY = 185 − 92.5 = 92.5. The clip rectangle then
        /// runs from 92.5 to 186, so only the lower half is filled.
        /// </summary>
        private void OnBgDraw(Context ctx, ImageSurface surface, ElementBounds currentBounds)
        {
            ctx.Save();
            Matrix m = ctx.Matrix;
            // The translate and scale apply to both flame drawings, because the matrix is set once
            // before either is drawn.
            m.Translate(GuiElement.scaled(5), GuiElement.scaled(53));
            m.Scale(GuiElement.scaled(0.25), GuiElement.scaled(0.25));
            ctx.Matrix = m;
            capi.Gui.Icons.DrawFlame(ctx, 3, true, true);

            // The max defaults to 1, so a missing max attribute does not make the division zero by
            // zero.
            double offsetY = 185f - 185f * (this.Attributes.GetFloat(GuiDialogTCEssenceProcessingTimeCurrentTextOnly, 0) / this.Attributes.GetFloat(GuiDialogTCEssenceProcessingTimeMaxTextOnly, 1));
            
            ctx.Rectangle(0, offsetY, 200, 186 - offsetY);
            ctx.Clip();

            LinearGradient gradient = new LinearGradient(0, GuiElement.scaled(250)
                , 0, 0);
            // The gradient runs from scaled 250 at the bottom to 0 at the top. It passes from
            // pink-violet at the bottom to blue at the top.
            gradient.AddColorStop(0, new Color(1, 0.5, 1, 1));
            gradient.AddColorStop(1, new Color(0.25, 0.25, 1, 1));
            ctx.SetSource(gradient);

            capi.Gui.Icons.DrawFlame(ctx, 0, false, false);

            gradient.Dispose();

            // Restoring the context removes the transform and the clip, so later drawing on this
            // surface is unaffected.
            ctx.Restore();
        }
        
        private void OnAttributesModified()
        {
            // Changes are ignored while the dialog is closed. While it is open, the change is
            // handled at most once per 100 ms window shared through lastRedrawMs.
            if (!IsOpened()) return;

            if (capi.ElapsedMilliseconds - lastRedrawMs > 100)
            {
                if (SingleComposer != null && GatewayPedestal.ConnectedGatewayCorePos != null)
                {
                }

                lastRedrawMs = capi.ElapsedMilliseconds;
            }
        }

        /// <summary>
        /// Every frame, once more than 100 ms have passed, the destination name is refreshed from
        /// the synced attributes. This replaces the name set locally in onDurationChanged with the
        /// attribute's value, or with an empty string when the attribute is absent.
        /// </summary>
        public override void OnBeforeRenderFrame3D(float deltaTime)
        {
            base.OnBeforeRenderFrame3D(deltaTime);

            if (capi.ElapsedMilliseconds - lastRedrawMs > 100)
            {
                if (SingleComposer != null && GatewayPedestal.ConnectedGatewayCorePos != null)
                {
                    CurrentDestinationGatewayName = this.Attributes.GetString("blockentity-gatewaycore-currentdestinationgateway-name_rm", "");
                }
                lastRedrawMs = capi.ElapsedMilliseconds;
            }
        }

        /// <summary>
        /// Formats the remaining processing time, truncated to whole seconds. Examples: 3725 s
        /// gives "01h:02m:05s", 125 s gives "02m:05s", and 0 s gives "00s", which is shown as
        /// "---".
        /// </summary>
        private string CalcFuelTime()
        {
            string GetFuelProcessingTime = "";
            int RemainingTime = (int)(this.Attributes.GetFloat(GuiDialogTCEssenceProcessingTimeMaxTextOnly, 0) - this.Attributes.GetFloat(GuiDialogTCEssenceProcessingTimeCurrentTextOnly, 0));

            TimeSpan time = TimeSpan.FromSeconds(RemainingTime);

            if (time.Hours > 0)
            {
                GetFuelProcessingTime = String.Format("{0:D2}h:{1:D2}m:{2:D2}s", time.Hours, time.Minutes, time.Seconds);
            }
            else if (time.Minutes > 0)
            {
                GetFuelProcessingTime = String.Format("{0:D2}m:{1:D2}s", time.Minutes, time.Seconds);
            }
            else
            {
                GetFuelProcessingTime = String.Format("{0:D2}s", time.Seconds);
            }

            if (GetFuelProcessingTime == "00s")
                GetFuelProcessingTime = "---";

            return GetFuelProcessingTime;
        }

        /// <summary>
        /// Returns current divided by max as a rounded whole percentage. For example, 45 of 60
        /// gives "75".
        /// </summary>
        private string CalcFuelPercent()
        {
            float FuelCurrent = this.Attributes.GetFloat(GuiDialogTCEssenceProcessingTimeCurrentTextOnly, 0);
            float FuelMax = this.Attributes.GetFloat(GuiDialogTCEssenceProcessingTimeMaxTextOnly, 0);

            float CalcFuelToPercent = (FuelCurrent / FuelMax) * 100;

            return Math.Round(CalcFuelToPercent).ToString();
        }

        /// <summary>
        /// Draws funcNow at the context's current point in orange at font size 25. It then moves
        /// the point to (x, lineHeight), so the next call starts its text there.
        /// </summary>
        private void TextDrawUtilDeltaTime(Context ctx, double x, double lineHeight, float intensity, string funcNow, string calcNow, float width, float height)
        {
            Color darkgreen = new Color(0.0, 0.8, 0.0, 999f);
            Color darkOrange = new Color(200, 100, 20, 999f);
            Color darkYellow = new Color(1.0, 1.0, 0.2, 999f);
            Color intencityColor = intensity >= 0.5 ? Color.FromHsv(0, 1, 0.8f + (0.2f * intensity)) : Color.FromHsv(0, 1, 0.75f * intensity * 2);
            float transformedWidth = width + 4 < this.Bounds.OuterWidth ? (float)this.Bounds.OuterWidth - 4 : width;

            ctx.SetSourceRGB(darkOrange.R, darkOrange.G, darkOrange.B);
            ctx.SelectFontSize(25);
            ctx.ShowText(funcNow);
            ctx.Fill();
            ctx.MoveTo(x, lineHeight);
        }

        /// <summary>
        /// Called by the dropdown with the selected entry's code. The code format comes from
        /// SetupDialogMain, so it always splits into four integers. The method also requires a
        /// connected core, because both packets are addressed through it.
        /// </summary>
        void onDurationChanged(string code, bool selected)
        {
            if (codes.Length > 0 && values.Length > 0 && GatewayPedestal.ConnectedGatewayCorePos != null) //only run when there ARE codes and values
            {
                foreach (var codesitem in codes)
                {
                    if (codesitem.Equals(code))
                    {
                        // Looks up the selected code's index so the label at the same index in
                        // `values` can be used as the destination name.
                        int pos = Array.IndexOf(codes, codesitem);

                        String[] splitcoords = code.Split(',');
                        int posX = int.Parse(splitcoords[0]);
                        int posY = int.Parse(splitcoords[1]);
                        int posZ = int.Parse(splitcoords[2]);
                        int posDimension = int.Parse(splitcoords[3]);

                        var targetPos = new BlockPos(posX, posY, posZ, posDimension);
                        CurrentDestinationGatewayBlockPos = targetPos;
                        
                        // When the label differs from the code, the label is taken as the name.
                        // When they are equal, a localized "no destination name" text is used
                        // instead.
                        if (!codes[pos].Equals(values[pos]))
                        {
                            CurrentDestinationGatewayName = values[pos];//code is not the same as value therefore an index is found thus show index or value which will be thje name of the pedestal
                        }
                        else
                        {
                            CurrentDestinationGatewayName = Lang.Get("dravolor:gui-gateway-nodestinationname");
                        }

                        //send packet for destination change for main gateway tp
                        RMHelpers.SendPacketBlockGatewaySetDestination(OwningPlayer.World, GatewayPedestal.ConnectedGatewayCorePos.X, GatewayPedestal.ConnectedGatewayCorePos.Y, GatewayPedestal.ConnectedGatewayCorePos.Z, GatewayPedestal.Pos.dimension, posX, posY, posZ, CurrentDestinationGatewayBlockPos.dimension, CurrentDestinationGatewayName);
                        
                        //send packet to change keystone itself for internal but also for managing destination changes
                        if (!GatewayPedestal.inventory[GatewayPedestal.SlotKeystone].Empty)
                        {
                            // Takes the last part of the core block's code and sends it with the
                            // keystone sync packet. The same value is also stored on the keystone
                            // stack below.
                            var TargetGatewayCoreBlockOrientation = capi.World.BlockAccessor.GetBlock(GatewayPedestal.ConnectedGatewayCorePos.AsBlockPos).LastCodePart();
                            // The second packet addresses the pedestal's own position so that the
                            // keystone in its slot is updated with the destination.
                            RMHelpers.SendPacketItemToolKeystoneSyncForDestinationPosOnly(OwningPlayer.World, base.BlockEntityPosition.X, base.BlockEntityPosition.Y, base.BlockEntityPosition.Z, base.BlockEntityPosition.dimension, posX, posY, posZ, CurrentDestinationGatewayBlockPos.dimension, CurrentDestinationGatewayName, TargetGatewayCoreBlockOrientation);

                            //tool primary
                            GatewayPedestal.inventory[GatewayPedestal.SlotKeystone].Itemstack.Attributes.SetInt("item-attribute-toolkeystonegateway-destinationgatewaypedestal-posx_rm", posX);
                            GatewayPedestal.inventory[GatewayPedestal.SlotKeystone].Itemstack.Attributes.SetInt("item-attribute-toolkeystonegateway-destinationgatewaypedestal-posy_rm", posY);
                            GatewayPedestal.inventory[GatewayPedestal.SlotKeystone].Itemstack.Attributes.SetInt("item-attribute-toolkeystonegateway-destinationgatewaypedestal-posz_rm", posZ);
                            GatewayPedestal.inventory[GatewayPedestal.SlotKeystone].Itemstack.Attributes.SetString("item-attribute-toolkeystonegateway-destinationgatewaypedestal-name_rm", CurrentDestinationGatewayName);
                            GatewayPedestal.inventory[GatewayPedestal.SlotKeystone].Itemstack.Attributes.SetString("item-attribute-toolkeystonegateway-destinationgatewaycoreorientation_rm", TargetGatewayCoreBlockOrientation);
                        }
                        // Makes the next rebuild show the "destination updated" texts while a
                        // keystone remains in the slot.
                        IsUpdated = true;
                    }
                }
            }
        }
    }
}
