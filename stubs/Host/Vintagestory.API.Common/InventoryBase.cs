// Stand-in for the host game's API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public abstract class InventoryBase : IInventory
    {
        public ICoreAPI Api;
        public string className;
        public string instanceID;
        public BlockPos Pos;
        public bool TakeLocked { get; set; }
        public bool PutLocked { get; set; }
        public bool IsDirty => dirtySlots.Count > 0;
        public HashSet<int> dirtySlots = new HashSet<int>();
        public float baseWeight;
        public float BaseWeight { get => baseWeight; set => baseWeight = value; }

        /// <summary>Swaps the slot's stack with the stack in this inventory's slot targetSlotId.</summary>
        public virtual bool TryFlipItems(int targetSlotId, ItemSlot itemSlot)
        {
            var target = this[targetSlotId];
            if (target == null || itemSlot == null) return false;
            var stack = target.Itemstack;
            target.Itemstack = itemSlot.Itemstack;
            itemSlot.Itemstack = stack;
            target.MarkDirty();
            itemSlot.MarkDirty();
            return true;
        }

        public event Action<int> SlotModified;
        public event Action<ItemStack> OnSlotModifiedWithStack;

        protected InventoryBase(string className, string instanceID, ICoreAPI api) { this.className = className; this.instanceID = instanceID; Api = api; }
        protected InventoryBase(string inventoryID, ICoreAPI api)
        {
            int i = inventoryID?.IndexOf('-') ?? -1;
            className = i < 0 ? inventoryID : inventoryID.Substring(0, i);
            instanceID = i < 0 ? null : inventoryID.Substring(i + 1);
            Api = api;
        }

        public string ClassName => className;
        public string InventoryID => instanceID == null ? className : className + "-" + instanceID;
        public abstract int Count { get; }
        public abstract ItemSlot this[int slotId] { get; set; }
        public virtual bool Empty => this.All(s => s.Empty);
        public virtual int CountForNetworkPacket => Count;
        /// <summary>Each subscriber gets the speed so far and returns the new one.</summary>
        public event CustomGetTransitionSpeedMulDelegate OnAcquireTransitionSpeed;

        public virtual float GetTransitionSpeedMul(EnumTransitionType transType, ItemStack stack)
        {
            float mul = 1;
            if (OnAcquireTransitionSpeed != null)
                foreach (CustomGetTransitionSpeedMulDelegate d in OnAcquireTransitionSpeed.GetInvocationList()) mul = d(transType, stack, mul);
            return mul;
        }

        /// <summary>Empties every slot; nothing is dropped.</summary>
        public virtual void Clear()
        {
            foreach (var slot in this) slot.Itemstack = null;
        }

        public virtual void LateInitialize(string inventoryID, ICoreAPI api)
        {
            Api = api;
            int i = inventoryID.IndexOf('-');
            className = i < 0 ? inventoryID : inventoryID.Substring(0, i);
            instanceID = i < 0 ? null : inventoryID.Substring(i + 1);
        }

        public event OnInventoryOpenedDelegate OnInventoryOpened;
        public event OnInventoryClosedDelegate OnInventoryClosed;
        InventoryNetworkUtil invNetworkUtil;
        public InventoryNetworkUtil InvNetworkUtil { get => invNetworkUtil ??= new InventoryNetworkUtil(this); set => invNetworkUtil = value; }
        /// <summary>Whether the player at that position may use the inventory.</summary>
        public virtual bool CanPlayerAccess(IPlayer player, Vintagestory.API.Common.Entities.EntityPos position) => true;
        public readonly HashSet<string> openedByPlayerUids = new HashSet<string>();

        /// <summary>A player opens this inventory: it is noted and OnInventoryOpened fires.</summary>
        public virtual object Open(IPlayer player)
        {
            openedByPlayerUids.Add(player.PlayerUID);
            OnInventoryOpened?.Invoke(player);
            // This stub returns null. The game's InventoryBase returns the packet its network
            // helper builds for the opening.
            return null;
        }

        public virtual object Close(IPlayer player)
        {
            openedByPlayerUids.Remove(player.PlayerUID);
            OnInventoryClosed?.Invoke(player);
            // This stub returns null. The game's InventoryBase returns the packet its network
            // helper builds for the closing.
            return null;
        }

        public virtual bool HasOpened(IPlayer player) => openedByPlayerUids.Contains(player.PlayerUID);
        /// <summary>Whether the inventory is dropped from the player's open inventories when closed.</summary>
        public virtual bool RemoveOnClose => true;

        public virtual void MarkSlotDirty(int slotId) => dirtySlots.Add(slotId);
        /// <summary>Whether the source slot's stack may go into the sink slot of this inventory.</summary>
        public virtual bool CanContain(ItemSlot sinkSlot, ItemSlot sourceSlot) => true;
        public virtual int GetSlotId(ItemSlot slot) { for (int i = 0; i < Count; i++) if (this[i] == slot) return i; return -1; }

        public virtual void DidModifyItemSlot(ItemSlot slot, ItemStack extractedStack = null)
        {
            int id = GetSlotId(slot);
            MarkSlotDirty(id);
            OnItemSlotModified(slot);
            SlotModified?.Invoke(id);
            OnSlotModifiedWithStack?.Invoke(extractedStack);
        }

        public virtual void DiscardAll()
        {
            foreach (var slot in this) { if (!slot.Empty) { slot.Itemstack = null; slot.MarkDirty(); } }
        }

        /// <summary>Drops the stacks of the given slots into the world at pos.</summary>
        public virtual void DropSlots(Vec3d pos, params int[] slotsIds)
        {
            foreach (int id in slotsIds)
            {
                var slot = this[id];
                if (slot == null || slot.Empty) continue;
                Api?.World.SpawnItemEntity(slot.Itemstack, pos);
                slot.Itemstack = null;
                slot.MarkDirty();
            }
        }

        /// <summary>
        /// maxStackSize is ignored here, so each stack drops whole. The game's InventoryBase, when
        /// maxStackSize is above zero, drops each stack in pieces of at most that size.
        /// </summary>
        public virtual void DropAll(Vec3d pos, int maxStackSize = 0)
        {
            foreach (var slot in this)
            {
                if (slot.Empty) continue;
                Api?.World.SpawnItemEntity(slot.Itemstack, pos);
                slot.Itemstack = null;
                slot.MarkDirty();
            }
        }

        public virtual ItemSlot GetBestSuitedSlot(ItemSlot sourceSlot, List<ItemSlot> skipSlots = null)
        {
            foreach (var s in this) if ((skipSlots == null || !skipSlots.Contains(s)) && !s.Empty && s.Itemstack.Equals(Api?.World, sourceSlot.Itemstack) && s.GetRemainingSlotSpace(sourceSlot.Itemstack) > 0) return s;
            foreach (var s in this) if ((skipSlots == null || !skipSlots.Contains(s)) && s.Empty && s.CanHold(sourceSlot)) return s;
            return null;
        }

        /// <summary>The slot and weight a stack would go to (weight 0 and no slot = none suits).</summary>
        public virtual WeightedSlot GetBestSuitedSlot(ItemSlot sourceSlot, ItemStackMoveOperation op, List<ItemSlot> skipSlots = null)
        {
            var slot = GetBestSuitedSlot(sourceSlot, skipSlots);
            // Any slot found here weighs 1. The game's InventoryBase weighs the candidate slots
            // with GetSuitability and picks the highest.
            return new WeightedSlot { slot = slot, weight = slot == null ? 0 : 1 };
        }

        /// <summary>How well the target slot suits the source's stack (higher is better); a merge weighs more than an empty slot.</summary>
        public virtual float GetSuitability(ItemSlot sourceSlot, ItemSlot targetSlot, bool isMerge) => baseWeight + (isMerge ? 3 : 1);

        public virtual ItemSlot GetAutoPushIntoSlot(BlockFacing atBlockFace, ItemSlot fromSlot) => GetBestSuitedSlot(fromSlot);

        protected ItemSlot[] GenEmptySlots(int quantity) => Enumerable.Range(0, quantity).Select(NewSlot).ToArray();

        /// <summary>Once the world's blocks and items are known: resolves the stacks against them.</summary>
        public virtual void AfterBlocksLoaded(IWorldAccessor world) => ResolveBlocksOrItems();

        public virtual void ResolveBlocksOrItems()
        {
            if (Api?.World == null) return;
            // A stack that fails to resolve stays in its slot in this stub, while the game's
            // InventoryBase empties that slot.
            foreach (var slot in this) slot?.Itemstack?.ResolveBlockOrItem(Api.World);
        }

        public ItemSlot FirstNonEmptySlot => this.FirstOrDefault(s => !s.Empty);

        public abstract void FromTreeAttributes(ITreeAttribute tree);
        public abstract void ToTreeAttributes(ITreeAttribute tree);

        public virtual void OnItemSlotModified(ItemSlot slot) { }

        protected ItemSlot[] SlotsFromTreeAttributes(ITreeAttribute tree, ItemSlot[] slots = null, List<ItemSlot> modifiedSlots = null)
        {
            int n = tree.GetInt("qslots");
            if (slots == null || slots.Length != n) slots = Enumerable.Range(0, n).Select(_ => NewSlot(0)).ToArray();
            var items = tree.GetTreeAttribute("slots");
            for (int i = 0; i < n; i++)
            {
                var stack = items?.GetItemstack(i.ToString());
                if (stack != null && Api != null) stack.ResolveBlockOrItem(Api.World);
                if (modifiedSlots != null && !Equals(slots[i].Itemstack?.Collectible, stack?.Collectible)) modifiedSlots.Add(slots[i]);
                slots[i].Itemstack = stack;
            }
            return slots;
        }

        protected void SlotsToTreeAttributes(ItemSlot[] slots, ITreeAttribute tree)
        {
            tree.SetInt("qslots", slots.Length);
            var items = new TreeAttribute();
            for (int i = 0; i < slots.Length; i++) if (slots[i].Itemstack != null) items.SetItemstack(i.ToString(), slots[i].Itemstack.Clone());
            tree["slots"] = items;
        }

        protected virtual ItemSlot NewSlot(int slotId) => new ItemSlot(this);

        public virtual IEnumerator<ItemSlot> GetEnumerator() { for (int i = 0; i < Count; i++) yield return this[i]; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public delegate float CustomGetTransitionSpeedMulDelegate(EnumTransitionType transType, ItemStack stack, float mulByConfig);

    public enum EnumTransitionType { Perish, Dry, Burn, Cure, Convert, Ripen, Melt, Harden, None }
}
