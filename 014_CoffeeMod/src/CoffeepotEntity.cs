/*
 * Block entity for a placed coffee pot with two slots: slot 0 holds liquid, and slot 1 takes input
 * pushed in from above or put in by players. Besides the inventory, it keeps an item stack
 * standing for the pot itself; that stack's attributes are saved under "blockTree", and it
 * receives the inventory contents on every state update. A tick every 200 ms and every slot change
 * both run UpdateState, which heats the pot and its liquid to 100 when a firepit sits below.
 * Opening goes through block entity packets: the client asks, and the server opens the inventory
 * for that player.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

using System;

namespace CoffeeMod
{
    class CoffeepotEntity : BlockEntityLiquidContainer
    {
        /// <summary>
        /// Stands for the pot as an item: it is created lazily by EnsureItemStack, restored from
        /// the saved blockTree, and given to the player by Pickup.
        /// </summary>
        public ItemStack ItemStack;
        public LiquidTopOpenContainerProps Props;

        Coffeepot ownBlock;

        public override string InventoryClassName => "coffeepot";

        /// <summary>
        /// True only when slot 0's stack is above 20 degrees; an empty slot yields the default 0
        /// and so false.
        /// </summary>
        public bool IsHot
        {
            get
            {
                ItemStack stack = inventory[0].Itemstack;
                return (stack?.Collectible?.GetTemperature(Api.World, stack)).GetValueOrDefault() > 20;
            }
        }

        public CoffeepotEntity() : base()
        {
            // Api is not yet set while the constructor runs, so the input slot may be built
            // without a world; Initialize hands it the world afterwards.
            inventory = new InventoryGeneric(2, null, null, (id, self) =>
            {
                if (id == 1)
                {
                    return new ItemSlotCoffeepotInput(self, Api?.World);
                }

                return new ItemSlotCoffeepotLiquid(self, 2f);
            })
            {
                BaseWeight = 1f,
                OnGetSuitability = GetSuitability
            };
            inventory.SlotModified += Inventory_SlotModified;
        }

        /// <summary>
        /// On the client this only sends an Open packet; the server's OnReceivedClientPacket then
        /// opens the inventory for that player.
        /// </summary>
        public void OnPlayerRightClick(IPlayer player)
        {
            if (Api.Side == EnumAppSide.Client)
            {
                (Api as ICoreClientAPI)?.Network.SendBlockEntityPacket(Pos, (int)EnumBlockEntityPacketId.Open);

                return;
            }

            if (player == null) return;

            player.InventoryManager?.OpenInventory(Inventory);
        }

        protected override ItemSlot GetAutoPushIntoSlot(BlockFacing atBlockFace, ItemSlot fromSlot)
        {
            // Automated pushes enter only through the top face, into the input slot; other faces
            // get no target.
            if (atBlockFace == BlockFacing.UP) return inventory[1];
            return null;
        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            (inventory[1] as ItemSlotCoffeepotInput)?.Initialize(api.World);

            ownBlock = Block as Coffeepot;

            Props = new LiquidTopOpenContainerProps();
            if (ownBlock?.Attributes?["liquidContainerProps"]?.Exists ?? false)
            {
                Props = ownBlock.Attributes["liquidContainerProps"].AsObject<LiquidTopOpenContainerProps>(null,
                    ownBlock.Code.Domain);
            }

            // CoolNow(0) brings every slot to slot 0's temperature, or to 20 if slot 0 is empty,
            // before the first state update.
            CoolNow(0);
            UpdateState();
            RegisterGameTickListener(RegularUpdate, 200);
        }

        public override void OnBlockPlaced(ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(byItemStack);

            if (byItemStack == null) return;

            ItemSlot inputSlot = Inventory[1];
            ItemSlot liquidSlot = Inventory[0];
            // When a placed pot's liquid landed in the input slot, it is flipped into slot 0, but
            // only if slot 0 is empty.
            if (!inputSlot.Empty && liquidSlot.Empty && BlockLiquidContainerBase.GetContainableProps(inputSlot.Itemstack) != null)
            {
                Inventory.TryFlipItems(0, inputSlot);
            }

            ItemStack = byItemStack.Clone();
            ItemStack.StackSize = 1;
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);

            if (ItemStack?.Attributes != null)
            {
                tree["blockTree"] = ItemStack.Attributes;
            }
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);

            if (tree["blockTree"] is ITreeAttribute blockTree)
            {
                ItemStack = new ItemStack(Block) { Attributes = blockTree };
            }
        }

        public override void OnReceivedClientPacket(IPlayer player, int packetid, byte[] data)
        {
            base.OnReceivedClientPacket(player, packetid, data);

            // Ids below 1000 are handled as inventory operations, and the chunk is marked modified
            // so the changed contents are saved.
            if (packetid < 1000)
            {
                Inventory.InvNetworkUtil.HandleClientPacket(player, packetid, data);
                Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
                return;
            }

            if (packetid == (int)EnumBlockEntityPacketId.Open)
            {
                if (player == null) return;
                player.InventoryManager?.OpenInventory(Inventory);
            }

            if (packetid == (int)EnumBlockEntityPacketId.Close)
            {
                if (player == null) return;
                player.InventoryManager?.CloseInventory(Inventory);
            }
        }

        public override void OnReceivedServerPacket(int packetid, byte[] data)
        {
            base.OnReceivedServerPacket(packetid, data);

            if (packetid == (int)EnumBlockEntityPacketId.Close)
            {
                if (Api.World is IClientWorldAccessor clientWorld)
                {
                    (clientWorld.Player as IPlayer)?.InventoryManager?.CloseInventory(Inventory);
                }
            }
        }

        /// <summary>
        /// Empty override, so the base class's break handling does not run; Pickup is where the pot
        /// is handed out and the block removed.
        /// </summary>
        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
        }

        public void Pickup(IPlayer byPlayer)
        {
            EnsureItemStack();
            if (ItemStack == null) return;

            UpdateState();
            if (!byPlayer.Entity.TryGiveItemStack(ItemStack))
            {
                Api.World.SpawnItemEntity(ItemStack, Pos, null);
            }
            Api.World.BlockAccessor.SetBlock(0, Pos);
        }

        /// <summary>
        /// Cools relative to slot 0: with slot 0 at 90, CoolNow(5) sets every non-empty slot to 85,
        /// and the target never goes below 20. Slots already at the target are skipped so they are
        /// not marked dirty.
        /// </summary>
        public void CoolNow(float amountRel)
        {
            ItemStack stack = inventory[0]?.Itemstack;
            float temp = (stack?.Collectible?.GetTemperature(Api.World, stack)).GetValueOrDefault(20);
            float targetTemp = Math.Max(20, temp - amountRel);

            foreach (ItemSlot slot in inventory)
            {
                ItemStack contentStack = slot.Itemstack;
                if (contentStack?.Collectible == null) continue;
                if (contentStack.Collectible.GetTemperature(Api.World, contentStack) == targetTemp) continue;

                contentStack.Collectible.SetTemperature(Api.World, contentStack, targetTemp, true);
                slot.MarkDirty();
            }
        }

        float GetSuitability(ItemSlot sourceSlot, ItemSlot targetSlot, bool isMerge)
        {
            // Avoid merge target loops (return to same slot), common in shift+click flows.
            if (targetSlot == inventory[0] && inventory[1].StackSize > 0)
            {
                ItemStack targetStack = inventory[0].Itemstack;
                ItemStack sourceStack = sourceSlot?.Itemstack;
                if (targetStack?.Collectible != null && sourceStack != null && targetStack.Collectible.Equals(targetStack, sourceStack, GlobalConstants.IgnoredStackAttributes))
                {
                    return -1f;
                }
            }

            // Outside that case, merges weigh BaseWeight+3 and plain moves BaseWeight+1, plus 1
            // when the source is a player inventory. A merge from the player's inventory thus
            // scores 1+3+1 = 5.
            float mul = isMerge ? inventory.BaseWeight + 3f : inventory.BaseWeight + 1f;
            return mul + (sourceSlot?.Inventory is InventoryBasePlayer ? 1 : 0);
        }

        ItemStack[] GetStacks()
        {
            return GetContentStacks(false);
        }

        void Inventory_SlotModified(int slotId)
        {
            // A change in the input slot pulls its contents to slot 0's temperature before the
            // state is rebuilt.
            if (slotId == 1) CoolNow(0);

            UpdateState();
        }

        void RegularUpdate(float dt)
        {
            UpdateState();
        }

        void UpdateState()
        {
            EnsureItemStack();
            if (ItemStack == null || ownBlock == null) return;

            // Any block below whose path contains "firepit", in any case, counts as a heat source;
            // the pot and its liquid are raised to 100 here but never lowered.
            Block onBlock = Api.World.BlockAccessor.GetBlock(Pos.DownCopy());
            if (onBlock?.Code?.Path?.Contains("firepit", StringComparison.OrdinalIgnoreCase) == true)
            {
                float ownTemp = ownBlock.GetTemperature(Api.World, ItemStack);
                if (ownTemp < 100)
                {
                    ownBlock.SetTemperature(Api.World, ItemStack, 100, true);
                    SyncInventoryLiquidTemperature(100);
                    MarkDirty();
                }
            }

            // Runs on every update, so the pot stack's stored contents follow the inventory;
            // Pickup calls UpdateState for this reason before giving the stack away.
            ownBlock.SetContents(ItemStack, GetStacks());
            ownBlock.Update(Api.World, ItemStack, Inventory, false);
        }

        void SyncInventoryLiquidTemperature(float targetTemperature)
        {
            ItemStack stack = inventory[0]?.Itemstack;
            if (stack?.Collectible == null || !stack.Collectible.IsLiquid() || stack.StackSize <= 0) return;

            float current = stack.Collectible.GetTemperature(Api.World, stack);
            // A gap under 0.25 degrees counts as equal, so repeated ticks over a firepit do not
            // keep marking the slot dirty.
            if (Math.Abs(current - targetTemperature) < 0.25f) return;

            stack.Collectible.SetTemperature(Api.World, stack, targetTemperature, true);
            inventory[0].MarkDirty();
        }

        void EnsureItemStack()
        {
            // Needs Block, so without it nothing is created and callers must handle a null
            // ItemStack.
            if (ItemStack != null || Block == null) return;

            ItemStack = new ItemStack(Block, 1);
            ownBlock?.SetContents(ItemStack, GetContentStacks(false));
        }
    }
}
