/*
 * Once a second on the server, compares each hive smoker stack's stored burn end, in calendar
 * total hours, with the current time. It then swaps expired stacks for the block whose code ends
 * in "-empty" instead of the last segment. ShouldDecay makes the per-stack decision, and
 * MakeEmptyVariant builds the replacement. Slots and dropped-item entities are marked dirty so
 * clients see the new stack.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;

namespace ExpandedBeekeeping
{
    // Converts burned-out lit hivesmokers to their "-empty" variants.
    // Runs as a server-only game tick that walks every player inventory
    // and every ground item entity.
    public class ModSystemHiveSmokerDecay : ModSystem
    {
        /// <summary>
        /// Attribute holding the calendar TotalHours at which burning ends. A value of 0 means no
        /// burn end is set.
        /// </summary>
        private const string AttrBurnEndHours = "hfBurnEndTotalHours";
        private const string AttrState = "hfState";

        private ICoreServerAPI? sapi;
        private long listenerId;

        public override void StartServerSide(ICoreServerAPI api)
        {
            sapi = api;
            // The id is kept so Dispose can unregister the listener. A value of 0 doubles as the
            // not-registered marker.
            listenerId = api.Event.RegisterGameTickListener(_ => Tick(), 1000);
        }

        public override void Dispose()
        {
            if (sapi != null && listenerId != 0)
            {
                sapi.Event.UnregisterGameTickListener(listenerId);
                listenerId = 0;
            }
            base.Dispose();
        }

        private void Tick()
        {
            // Takes one clock reading per tick, shared by both passes.
            double now = sapi!.World.Calendar.TotalHours;

            // 1) Player inventories
            foreach (var player in sapi.World.AllOnlinePlayers)
            {
                if (player?.Entity == null) continue;
                var invs = player.InventoryManager?.Inventories;
                if (invs == null) continue;
                foreach (var inv in invs.Values)
                {
                    if (inv == null) continue;
                    DecayInInventory(inv, now);
                }
            }

            // 2) Ground items (EntityItem wrapping an ItemStack)
            foreach (var entity in sapi.World.LoadedEntities.Values)
            {
                if (entity is not EntityItem ei) continue;
                var stack = ei.Itemstack;
                if (stack == null) continue;
                if (!ShouldDecay(stack, now)) continue;

                var newStack = MakeEmptyVariant(stack);
                if (newStack == null) continue;

                // Updates both the entity's stack and its synced watched attribute. Marking the
                // path dirty sends the new stack to clients.
                ei.Itemstack = newStack;
                if (ei.WatchedAttributes != null)
                {
                    ei.WatchedAttributes.SetItemstack("itemstack", newStack);
                    ei.WatchedAttributes.MarkPathDirty("itemstack");
                }
            }
        }

        private void DecayInInventory(IInventory inv, double now)
        {
            // Skip creative-mode inventories.
            if (inv.GetType().Name.Contains("Creative")) return;

            int count;
            // Count and indexer reads are guarded, so one inventory that throws only logs and is
            // skipped instead of aborting the whole tick.
            try
            {
                count = inv.Count;
            }
            catch (Exception e)
            {
                sapi!.Logger.Warning("[ExpandedBeekeeping] Failed to read inventory count: {0}", e.Message);
                return;
            }
            for (int i = 0; i < count; i++)
            {
                ItemSlot? slot;
                try
                {
                    slot = inv[i];
                }
                catch (Exception e)
                {
                    sapi!.Logger.VerboseDebug("[ExpandedBeekeeping] Failed to read inventory slot {0}: {1}", i, e.Message);
                    continue;
                }

                var stack = slot?.Itemstack;
                if (stack == null) continue;
                if (!ShouldDecay(stack, now)) continue;

                var newStack = MakeEmptyVariant(stack);
                if (newStack == null) continue;

                slot!.Itemstack = newStack;
                slot.MarkDirty();
            }
        }

        private bool ShouldDecay(ItemStack stack, double now)
        {
            var code = stack.Collectible?.Code;
            if (code == null) return false;
            if (!code.Path.StartsWith("hivesmoker-")) return false;
            // Lit smokers match by code; other variants need state 2.
            if (!code.Path.EndsWith("-lit"))
            {
                if (stack.Attributes?.GetInt(AttrState, 0) != 2) return false;
            }
            double burnEnd = stack.Attributes?.GetDouble(AttrBurnEndHours, 0) ?? 0;
            // Example: a burn end of 100.5 with the calendar at 101.0 decays. At 100.2 it waits,
            // and an unset burn end of 0 never decays.
            return burnEnd > 0 && burnEnd <= now;
        }

        private ItemStack? MakeEmptyVariant(ItemStack oldStack)
        {
            var code = oldStack.Collectible?.Code;
            if (code == null) return null;

            // Domain + path: hivesmoker-<type>-lit → hivesmoker-<type>-empty
            string emptyPath = ToEmptyPath(code.Path);
            // The lookup keeps the original domain. If no such block exists, null is returned and
            // the stack stays as it is.
            var emptyBlock = sapi!.World.GetBlock(new AssetLocation(code.Domain, emptyPath));
            if (emptyBlock == null) return null;

            // Preserve the old stack's attributes
            var newStack = new ItemStack(emptyBlock, 1);
            // The replacement always has a stack size of 1. Attributes are cloned so the new stack
            // does not share a tree with the old one.
            newStack.Attributes = oldStack.Attributes?.Clone() ?? new TreeAttribute();
            newStack.Attributes!.SetInt(AttrState, 0);
            // Zeroing the burn end makes ShouldDecay return false for the new stack, so later
            // ticks leave it alone.
            newStack.Attributes.SetDouble(AttrBurnEndHours, 0);
            return newStack;
        }

        private string ToEmptyPath(string path)
        {
            // "hivesmoker-bellows-lit" → "hivesmoker-bellows-empty"
            int lastDash = path.LastIndexOf('-');
            // Both callers reach here only after ShouldDecay confirmed the path starts with
            // "hivesmoker-", so a dash is present.
            if (lastDash < 0) return "hivesmoker-empty";
            return path.Substring(0, lastDash) + "-empty";
        }
    }
}
