/*
 * Keeps an eight-slot container whose powered state is bought with temporal gears. Each gear moves
 * a deadline in calendar hours (turnOffAt) forward, and a server tick listener swaps the block to
 * its "off" state variant once the world calendar passes that deadline. After a swap, the
 * inventory's spoil and transition speed multipliers are reloaded from the block's attributes, so
 * the variant's attributes decide how stored items age. Right clicks holding a gear add power; any
 * other right click opens the dialog on the client. turnOffAt is written to the tree attributes,
 * so remaining time survives reloads and reaches the client for the hover text.
 */
using System.Collections.Generic;
using System.Text;
using butchering.src.Client;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace Butchering.src.common.blockentity
{
    public class BlockEntityTemporalButcherBox : BlockEntityOpenableContainer
    {
        public int MaxSlots { get; set; }
        public int SlotInput = 0;
        public int SlotOutput = 1;

        private InventoryGeneric inventory;

        public override InventoryBase Inventory => inventory;
        public override string InventoryClassName => "TemporalButcherBoxContents";
        public virtual string DialogTitle => Lang.Get("butchering:temporalbutcherbox-title");
        public override AssetLocation OpenSound => new("sounds/block/hopperopen");
        public override AssetLocation CloseSound =>
            null;

        /// <summary>
        /// Builds the inventory here, so InitInventory finds it non-null and only applies the block
        /// attribute multipliers.
        /// </summary>
        public BlockEntityTemporalButcherBox()
        {
            MaxSlots = 8;
            inventory = new InventoryGeneric(MaxSlots, null, null, (int id, InventoryGeneric self)
                => new ItemSlot(self));
            inventory.SlotModified += OnSlotModified;
        }

        public override void Initialize(ICoreAPI api)
        {
            // Runs before base.Initialize so the inventory and its speed multipliers exist before
            // the base container setup uses Inventory.
            InitInventory();

            base.Initialize(api);
            inventory.Pos = Pos;
            // The inventory id is built from the block position, e.g.
            // "TemporalButcherBox-10/64/-3", so each box at a different position gets its own id.
            inventory.LateInitialize(
                "TemporalButcherBox-" + Pos.X +
                "/" + Pos.Y +
                "/" + Pos.Z, api);

            // 12 * 24 = 288 in-game hours of power per gear.
            timeAddedPerTempGear = 12 * 24; // 12 days
            
            if (api.World.Side.IsServer())
            {
                // Only the server checks for power running out, every 1200 ms; the client sees the
                // result through the block swap and synced attributes.
                powerDrainingListenerId = RegisterGameTickListener(PowerDrain, 1200);
            }
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);
            // Example: turnOffAt 1000 and TotalHours 712.5 give 287.5, shown as 287 hours. A box
            // that was never fed keeps turnOffAt at 0, so the value is negative and it reports out
            // of power.
            var hoursRemaining = (turnOffAt - Api.World.Calendar.TotalHours);
            var hoursLeft = (int)hoursRemaining;
            if (hoursRemaining >= 0)
            {
                dsc.AppendLine(Lang.Get("butchering:temporalbutcherbox-hours-left", hoursLeft));
            }
            else
            {
                dsc.AppendLine(Lang.Get("butchering:temporalbutcherbox-out-of-power"));
            }
        }

        private void InitInventory()
        {
            if (inventory == null)
            {
                inventory = new InventoryGeneric(MaxSlots, null, null);
                inventory.OnInventoryClosed += OnInventoryClosed;
                inventory.OnInventoryOpened += OnInvOpened;
                inventory.SlotModified += OnSlotModified;
            }

            // Reads optional per-variant attributes; a missing key leaves the inventory's current
            // multiplier untouched.
            if (Block?.Attributes != null)
            {
                if (Block.Attributes["spoilSpeedMulByFoodCat"].Exists)
                {
                    inventory.PerishableFactorByFoodCategory =
                        Block.Attributes["spoilSpeedMulByFoodCat"]
                            .AsObject<Dictionary<EnumFoodCategory, float>>();
                }

                if (Block.Attributes["transitionSpeedMul"].Exists)
                {
                    inventory.TransitionableSpeedMulByType =
                        Block.Attributes["transitionSpeedMul"]
                            .AsObject<Dictionary<EnumTransitionType, float>>();
                }
            }
        }

        private void OnInvOpened(IPlayer player)
        {
            // Outside creative mode players cannot put items in through the dialog.
            inventory.PutLocked = player.WorldData.CurrentGameMode != EnumGameMode.Creative;
        }

        private void OnInventoryClosed(IPlayer player)
        {
            invDialog?.Dispose();
            invDialog = null;
        }

        private void OnSlotModified(int slot)
        {
            // Re-reads the block at Pos so Block reflects any state swap before the entity is
            // marked dirty.
            Block = Api.World.BlockAccessor.GetBlock(Pos);
            MarkDirty(Api.Side == EnumAppSide.Server);
            // Marking the chunk modified makes it save with the changed slot contents.
            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
        }

        public int getInventoryStackLimit()
        {
            return 64;
        }

        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            // Only the item with code game:gear-temporal counts as fuel; everything else falls
            // through to opening the dialog.
            if (!byPlayer.InventoryManager.ActiveHotbarSlot.Empty &&
                byPlayer.InventoryManager.ActiveHotbarSlot.Itemstack.Class == EnumItemClass.Item &&
                byPlayer.InventoryManager.ActiveHotbarSlot.Itemstack.Collectible.Code.Domain == "game" &&
                byPlayer.InventoryManager.ActiveHotbarSlot.Itemstack.Collectible.Code.Path == "gear-temporal")
            {
                byPlayer.InventoryManager.ActiveHotbarSlot.TakeOut(1);
                byPlayer.InventoryManager.BroadcastHotbarSlot();
                
                var onVariant = Api.World.GetBlock(Block.CodeWithVariant("state", "on"));

                // Switching from off to on starts a fresh 288-hour window measured from now, so
                // time left over from an earlier charge is not carried over.
                if (onVariant != this.Block)
                {
                    Api.World.BlockAccessor.ExchangeBlock(onVariant.BlockId, blockSel.Position);
                    turnOffAt = Api.World.Calendar.TotalHours + timeAddedPerTempGear;
                    
                    if (Block?.Attributes != null)
                    {
                        if (Block.Attributes["spoilSpeedMulByFoodCat"].Exists)
                        {
                            inventory.PerishableFactorByFoodCategory =
                                Block.Attributes["spoilSpeedMulByFoodCat"]
                                    .AsObject<Dictionary<EnumFoodCategory, float>>();
                        }

                        if (Block.Attributes["transitionSpeedMul"].Exists)
                        {
                            inventory.TransitionableSpeedMulByType =
                                Block.Attributes["transitionSpeedMul"]
                                    .AsObject<Dictionary<EnumTransitionType, float>>();
                        }
                    }
                }
                else
                {
                    // Already on, so the gear extends the existing deadline: 50 hours left plus
                    // one gear leaves 338 hours.
                    turnOffAt += timeAddedPerTempGear;
                }
                
                // Syncs the new turnOffAt to clients for the hover text.
                MarkDirty(true);
                return true;
            }
            
            if (Api.Side == EnumAppSide.Client)
            {
                // toggleInventoryDialogClient calls the delegate to create the dialog when it is
                // being opened; the reference is kept in clientDialog so block removal can close
                // it.
                toggleInventoryDialogClient(byPlayer, delegate
                {
                    clientDialog = new GuiDialogTemporalButcherBox(DialogTitle, Inventory, Pos, Api as ICoreClientAPI);
                    
                    return clientDialog;
                });
                Api.World.PlaySoundAt(new AssetLocation("sounds/block/metaldoor"),
                    Pos.X, Pos.Y, Pos.Z, null, true, 16, 0.6f);
            }

            // Returns true on both sides, so the interaction counts as handled even on the server,
            // where nothing opens.
            return true;
        }

        public override void OnBlockRemoved()
        {
            // Stops the power check before the block entity is removed.
            Api.World.UnregisterGameTickListener(powerDrainingListenerId);
            
            base.OnBlockRemoved();
            if (clientDialog != null)
            {
                clientDialog.TryClose();
                clientDialog?.Dispose();
                clientDialog = null;
            }
        }

        public override void OnReceivedClientPacket(IPlayer player, int packetid, byte[] data)
        {
            base.OnReceivedClientPacket(player, packetid, data);
        }

        public override void OnReceivedServerPacket(int packetid, byte[] data)
        {
            // Handles the server's close-inventory packet by closing the inventory for the local
            // player and disposing any open invDialog.
            if (packetid == (int)EnumBlockContainerPacketId.CloseInventory)
            {
                ((Api.World as IClientWorldAccessor).Player).InventoryManager.CloseInventory(Inventory);
                invDialog?.TryClose();
                invDialog?.Dispose();
                invDialog = null;
            }
        }

        public double timeAddedPerTempGear = 12 * 24; // 12 days

        private long powerDrainingListenerId;
        /// <summary>
        /// Absolute deadline in world calendar hours; 0 means no gear has been fed yet.
        /// </summary>
        public double turnOffAt = 0;

        private GuiDialogTemporalButcherBox clientDialog;

        
        /// <summary>
        /// Runs on every tick; once the calendar is past turnOffAt, SwitchToOff is called on each
        /// later tick as well.
        /// </summary>
        private void PowerDrain(float dt)
        {
            double TotalHours = Api.World.Calendar.TotalHours;
            if (TotalHours > turnOffAt)
            {
                SwitchToOff();
            }
        }

        private void SwitchToOff()
        {
            var offVariant = Api.World.GetBlock(Block.CodeWithVariant("state", "off"));
            var onVariant = Api.World.GetBlock(Block.CodeWithVariant("state", "on"));
            
            // Swaps only when the current block is the "on" variant, so repeated calls on an off
            // box do nothing but the MarkDirty below.
            if (offVariant != this.Block && this.Block != null &&  onVariant == this.Block)
            {
                // ExchangeBlock replaces the block at Pos with the off variant while keeping this
                // block entity.
                Api.World.BlockAccessor.ExchangeBlock(offVariant.BlockId, Pos);
                Api.World.BlockAccessor.MarkBlockDirty(Pos);
                if (Block?.Attributes != null)
                {
                    if (Block.Attributes["spoilSpeedMulByFoodCat"].Exists)
                    {
                        inventory.PerishableFactorByFoodCategory =
                            Block.Attributes["spoilSpeedMulByFoodCat"]
                                .AsObject<Dictionary<EnumFoodCategory, float>>();
                    }

                    if (Block.Attributes["transitionSpeedMul"].Exists)
                    {
                        inventory.TransitionableSpeedMulByType =
                            Block.Attributes["transitionSpeedMul"]
                                .AsObject<Dictionary<EnumTransitionType, float>>();
                    }
                }
            }

            MarkDirty(true);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            // A save without this key gives 0 here, which reads as out of power.
            turnOffAt = tree.GetDouble("turnOffAt");
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            // Saved with the base container data so the deadline persists and is sent to clients.
            tree.SetDouble("turnOffAt", turnOffAt);
        }
    }
}
