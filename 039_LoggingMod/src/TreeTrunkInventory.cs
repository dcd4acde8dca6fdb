using System;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace LoggingMod
{
    /// <summary>
    /// Single-slot inventory that holds a stack of logs.
    /// </summary>
    public class TreeTrunkInventory : InventoryGeneric
    {
        private const string InvId = "LM_TreeTrunk-trunk";

        public TreeTrunkInventory(ICoreAPI api, BlockPos pos) : base(1, InvId, api, OnNewSlot)
        {
            Pos = pos;
        }

        public override bool Empty => this[0].Empty;

        /// <summary>
        /// Returns the wood type string from the stored log (e.g. "oak"), or null if empty.
        /// </summary>
        public string WoodType
        {
            get
            {
                if (Empty) return null;
                // A missing block yields an empty path, which matches neither prefix and so
                // returns null.
                string code = this[0].Itemstack?.Block?.Code?.Path ?? "";
                if (code.StartsWith("log-placed-"))
                {
                    string material = code.Substring("log-placed-".Length);
                    string[] parts = material.Split('-');
                    if (parts.Length < 2) return null;
                    // The last part is the orientation, so "log-placed-dark-oak-ud" gives
                    // "dark-oak".
                    return string.Join("-", parts, 0, parts.Length - 1);
                }
                else if (code.StartsWith("log-"))
                {
                    string[] parts = code.Split('-');
                    if (parts.Length < 3) return null;
                    // Any "grown" part stays in the result, so "log-grown-oak-ud" gives
                    // "grown-oak".
                    return string.Join("-", parts, 1, parts.Length - 2);
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the number of logs currently stored, or 0 if empty.
        /// </summary>
        public int LogCount => Empty ? 0 : this[0].Itemstack?.StackSize ?? 0;

        /// <summary>
        /// Flag that is persisted with the inventory's tree attributes.
        /// </summary>
        public bool LoadedFromLogs { get; set; }

        /// <summary>
        /// Attempts to fill the trunk with <paramref name="count"/> logs of the given wood type.
        /// Returns true on success, false if no matching log block exists for that wood.
        /// </summary>
        public bool TrySetLogs(string woodType, int count)
        {
            // Try the placed forms first, then the plain forms,
            // each for both the plain and grown variants.
            Block logBlock = null;
            // Order sets the preference when several forms exist; the first that resolves to a
            // real block wins.
            foreach (string candidate in new[]
            {
                $"game:log-placed-{woodType}-ud",
                $"game:log-placed-grown-{woodType}-ud",
                $"game:log-{woodType}-ud",
                $"game:log-grown-{woodType}-ud",
            })
            {
                logBlock = Api.World.GetBlock(new AssetLocation(candidate));
                // A block with Id 0 is treated as not found, the same as a null result.
                if (logBlock != null && logBlock.Id != 0) break;
                logBlock = null;
            }
            if (logBlock == null) return false;

            // Replaces whatever the slot held, including a different wood; count is not checked
            // for zero or negative.
            this[0].Itemstack = new ItemStack(logBlock, count);
            this[0].MarkDirty();
            return true;
        }

        /// <summary>
        /// Adds more logs to an already-filled trunk. No-op if the slot is empty.
        /// </summary>
        public void AddLogs(int count)
        {
            if (Empty) return;
            if (this[0].Itemstack == null) return;
            // Unbounded addition can overflow int once near int.MaxValue, the slot's stack limit.
            this[0].Itemstack.StackSize += count;
            this[0].MarkDirty();
        }

        /// <summary>
        /// Removes all logs from the trunk and returns them as a new ItemStack,
        /// scaled by the configured recovery rate (at least 1).
        /// Returns null if the trunk is empty.
        /// </summary>
        public ItemStack TakeAll()
        {
            if (Empty) return null;
            float recoveryRate = LoggingConfig.Current.LogRecoveryRate;
            // Rounding is to even at halves, with a floor of 1, so 3 logs at 0.5 give 2 and 1 log
            // at 0.1 still gives 1.
            int recoveredCount = Math.Max(1, (int)Math.Round(LogCount * recoveryRate));
            if (this[0].Itemstack == null) return null;
            ItemStack result = this[0].Itemstack.Clone();
            result.StackSize = recoveredCount;
            // The slot is cleared whatever the rate, so logs lost to rounding are gone.
            this[0].Itemstack = null;
            this[0].MarkDirty();
            return result;
        }

        /// <summary>
        /// Decrements the stored log count by 1 (call when the player removes one log).
        /// Clears the trunk entirely if the count reaches 0.
        /// </summary>
        public void DecrementOne()
        {
            if (Empty) return;
            if (this[0].Itemstack == null) return;
            if (this[0].Itemstack.StackSize <= 1)
                this[0].Itemstack = null;
            else
                this[0].Itemstack.StackSize -= 1;
            this[0].MarkDirty();
        }

        /// <summary>
        /// Clears all stored logs without returning them.
        /// </summary>
        public void Clear()
        {
            this[0].Itemstack = null;
            this[0].MarkDirty();
        }

        // -----------------------------------------------------------------------
        // Serialization / Deserialization
        // -----------------------------------------------------------------------

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetBool("loadedFromLogs", LoadedFromLogs);
        }

        public override void FromTreeAttributes(ITreeAttribute tree)
        {
            base.FromTreeAttributes(tree);
            LoadedFromLogs = tree.GetBool("loadedFromLogs", false);
        }

        // -----------------------------------------------------------------------
        // Slot factory — single slot, nothing special required
        // -----------------------------------------------------------------------

        private static ItemSlot OnNewSlot(int slotId, InventoryGeneric self)
        {
            // The stack cap is raised to int.MaxValue so one slot can hold a whole trunk beyond
            // normal stack sizes.
            return new ItemSlotUniversal(self) { MaxSlotStackSize = int.MaxValue };
        }
    }
}
