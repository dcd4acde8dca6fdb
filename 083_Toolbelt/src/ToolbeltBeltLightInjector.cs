/*
 * Makes the local player's entity emit the strongest light given off by items in the visible
 * toolbelt slots, but only while character slot 9 holds an item. Construction waits for
 * LevelFinalize, or starts at once if the player is already ready, and fires a series of delayed
 * initialization attempts until the player entity exists. Initialization hooks SlotModified on the
 * toolbelt and character inventories and schedules a second series of refreshes. Each hook,
 * callback and change re-checks the inventory references and rescans the slots to pick a light.
 * Disposal stops all work, removes handlers and clears the light.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace Toolbelt
{
    public sealed class ToolbeltBeltLightInjector : IDisposable
    {
        private const string ToolbeltInvClassName = "toolbelt";
        /// <summary>
        /// Both watched-attribute keys are read in GetVisibleSlots: a missing worn flag counts as
        /// worn, and a missing slot count means all allowed slots.
        /// </summary>
        private const string WatchedKeyWorn = "toolbelt-worn";
        private const string WatchedKeySlotCount = "toolbelt-qslots";
        private const int DefaultSlotCount = 4;

        private readonly ICoreClientAPI capi;
        private bool disposed;
        private bool initialized;
        /// <summary>
        /// Makes sure at most one fallback ToolbeltInventory is ever created and opened for this
        /// instance.
        /// </summary>
        private bool attemptedEnsureInventory;

        /// <summary>
        /// The delegate is kept so the same instance can be unsubscribed later.
        /// </summary>
        private Action onLevelFinalize;

        private IInventory toolbeltInv;
        private Action<int> toolbeltSlotModifiedHandler;

        private IInventory characterInv;
        private Action<int> characterSlotModifiedHandler;

        /// <summary>
        /// These flags stop each series from being scheduled more than once; neither flag is reset.
        /// </summary>
        private bool initBurstScheduled;
        private bool refreshBurstScheduled;

        public ToolbeltBeltLightInjector(ICoreClientAPI capi)
        {
            this.capi = capi;

            onLevelFinalize = () => OnLevelFinalize();
            capi.Event.LevelFinalize += onLevelFinalize;

            // When the object is constructed after the player is ready, the series starts now
            // instead of waiting only on LevelFinalize.
            if (capi.PlayerReadyFired)
            {
                ScheduleInitBurst();
            }
        }

        private void OnLevelFinalize()
        {
            ScheduleInitBurst();
        }

        private void ScheduleInitBurst()
        {
            if (disposed) return;
            if (initialized) return;
            if (initBurstScheduled) return;
            initBurstScheduled = true;

            // Delays are in milliseconds, so six attempts are spread over about 1.5 seconds. The
            // callbacks that run after a successful attempt return at the initialized check.
            int[] delays = { 0, 50, 150, 350, 800, 1500 };
            foreach (int delay in delays)
            {
                capi.Event.RegisterCallback((dt) =>
                {
                    if (disposed) return;
                    if (initialized) return;
                    TryInitialize();
                }, delay);
            }
        }

        private void TryInitialize()
        {
            if (disposed) return;
            if (initialized) return;

            IPlayer player = capi.World?.Player;
            // Returns without setting initialized, so a later delayed callback tries again.
            if (player?.Entity == null) return;

            HookToolbeltInventory(player);
            HookCharacterInventory(player);

            RecomputeAndApply();
            // Follow-up passes catch inventories or attributes that appear or change shortly after
            // initialization.
            ScheduleRefreshBurst();

            if (onLevelFinalize != null)
            {
                try { capi.Event.LevelFinalize -= onLevelFinalize; } catch { }
                onLevelFinalize = null;
            }

            initialized = true;
        }

        private void ScheduleRefreshBurst()
        {
            if (disposed) return;
            if (refreshBurstScheduled) return;
            refreshBurstScheduled = true;

            // Five passes over about 1.2 seconds. Unlike the init series these do not stop once
            // initialized; each pass re-hooks inventories if needed and then recomputes.
            int[] delays = { 0, 100, 250, 600, 1200 };
            foreach (int delay in delays)
            {
                capi.Event.RegisterCallback((dt) =>
                {
                    if (disposed) return;

                    IPlayer player = capi.World?.Player;
                    if (player != null)
                    {
                        RefreshInventoryHooks(player);
                    }

                    RecomputeAndApply();
                }, delay);
            }
        }

        private void RefreshInventoryHooks(IPlayer player)
        {
            if (disposed) return;
            if (player?.InventoryManager == null) return;

            IInventory inv = player.InventoryManager.GetOwnInventory(ToolbeltInvClassName);
            if (inv != null)
            {
                // Compares references: it re-hooks only when the manager now returns a different
                // instance.
                if (toolbeltInv == null || toolbeltInv != inv)
                {
                    HookToolbeltInventory(player);
                }
            }
            else
            {
                // With no toolbelt inventory present, HookToolbeltInventory creates one, and only
                // the first time.
                if (toolbeltInv == null && !attemptedEnsureInventory)
                {
                    HookToolbeltInventory(player);
                }
            }

            IInventory waist = player.InventoryManager.GetOwnInventory("character");
            if (waist != null)
            {
                if (characterInv == null || characterInv != waist)
                {
                    HookCharacterInventory(player);
                }
            }
        }

        private void HookToolbeltInventory(IPlayer player)
        {
            if (disposed) return;
            if (player?.InventoryManager == null) return;

            IInventory inv = player.InventoryManager.GetOwnInventory(ToolbeltInvClassName);
            if (inv == null)
            {
                if (attemptedEnsureInventory) return;
                attemptedEnsureInventory = true;

                // Without a PlayerUID the fallback inventory is built with the id "client".
                string invId = player.PlayerUID ?? "client";
                var created = new ToolbeltInventory(invId, capi, DefaultSlotCount);
                player.InventoryManager.OpenInventory(created);
                inv = created;
            }

            if (toolbeltInv != null && toolbeltSlotModifiedHandler != null)
            {
                // If this instance is already hooked, the existing handler is kept, which avoids
                // subscribing twice.
                if (toolbeltInv == inv) return;

                try { toolbeltInv.SlotModified -= toolbeltSlotModifiedHandler; } catch { }
            }

            toolbeltInv = inv;
            // Any toolbelt slot change re-checks the hooks and recomputes the light.
            toolbeltSlotModifiedHandler = (slotId) =>
            {
                if (disposed) return;

                IPlayer p = capi.World?.Player;
                if (p != null) RefreshInventoryHooks(p);

                RecomputeAndApply();
            };

            toolbeltInv.SlotModified += toolbeltSlotModifiedHandler;
        }

        private void HookCharacterInventory(IPlayer player)
        {
            if (disposed) return;
            if (player?.InventoryManager == null) return;

            IInventory waist = player.InventoryManager.GetOwnInventory("character");
            if (waist == null) return;

            if (characterInv != null && characterSlotModifiedHandler != null)
            {
                if (characterInv == waist) return;

                try { characterInv.SlotModified -= characterSlotModifiedHandler; } catch { }
            }

            characterInv = waist;
            // Only changes to character slot 9 trigger a recompute; other equipment slots are
            // ignored.
            const int waistSlotId = 9;

            characterSlotModifiedHandler = (slotId) =>
            {
                if (disposed) return;
                if (slotId == waistSlotId)
                {
                    IPlayer p = capi.World?.Player;
                    if (p != null) RefreshInventoryHooks(p);
                    RecomputeAndApply();
                }
            };

            characterInv.SlotModified += characterSlotModifiedHandler;
        }

        private static bool IsWearingBeltByWaist(IPlayer player)
        {
            if (player?.InventoryManager == null) return false;

            IInventory waist = player.InventoryManager.GetOwnInventory("character");
            if (waist == null) return false;

            const int waistSlotId = 9;
            // The unsigned comparison rejects character inventories with 9 or fewer slots. For
            // example, Count 9 gives 9 >= 9, so the result is false.
            if ((uint)waistSlotId >= (uint)waist.Count) return false;

            ItemSlot slot = waist[waistSlotId];
            // Any item in slot 9 counts as wearing a belt; the item's type is not checked.
            return slot != null && slot.Itemstack != null;
        }

        private static int GetVisibleSlots(EntityPlayer playerEntity, IInventory inv, int fallbackMax)
        {
            // The result is clamped to at most min(fallbackMax, inv.Count). Example: Count 6 and
            // fallbackMax 4 give 4; an attribute of 7 is clamped to 4 and -2 to 0. A worn flag of
            // false returns 0.
            int invMax = Math.Max(0, inv != null ? inv.Count : 0);
            int maxSlots = Math.Min(fallbackMax, invMax);
            int value = maxSlots;

            try
            {
                bool worn = playerEntity.WatchedAttributes.GetBool(WatchedKeyWorn, true);
                if (!worn) return 0;

                int n = playerEntity.WatchedAttributes.GetInt(WatchedKeySlotCount, maxSlots);
                if (n < 0) n = 0;
                if (n > maxSlots) n = maxSlots;
                value = n;
            }
            catch { }

            return value;
        }

        private void ClearInjectedLight(EntityPlayer playerEntity)
        {
            // Setting LightHsv to null removes the entity's light.
            try { playerEntity.LightHsv = null; } catch { }
        }

        private void RecomputeAndApply()
        {
            if (disposed) return;

            IPlayer player = capi.World?.Player;
            EntityPlayer playerEntity = player?.Entity;
            if (playerEntity == null) return;

            if (player != null)
            {
                // Runs on every recompute, so inventories replaced by the manager are picked up
                // before the scan.
                RefreshInventoryHooks(player);
            }

            if (!IsWearingBeltByWaist(player))
            {
                ClearInjectedLight(playerEntity);
                return;
            }

            IInventory inv = toolbeltInv;
            if (inv == null)
            {
                HookToolbeltInventory(player);
                inv = toolbeltInv;
            }

            if (inv == null)
            {
                ClearInjectedLight(playerEntity);
                return;
            }

            int visibleSlots = GetVisibleSlots(playerEntity, inv, DefaultSlotCount);
            if (visibleSlots <= 0)
            {
                ClearInjectedLight(playerEntity);
                return;
            }

            // Picks the highest brightness (index 2 of the HSV bytes). Because the comparison is
            // strict, an earlier slot wins ties. Example: slot 0 V=14 and slot 1 V=14 keep slot 0;
            // slot 2 V=18 then wins.
            byte[] winningLightHsv = null;
            int winningIntensity = -1;

            // Only the first visibleSlots slots are scanned, bounded again by inv.Count.
            int max = Math.Min(visibleSlots, inv.Count);
            for (int i = 0; i < max; i++)
            {
                ItemSlot slot = inv[i];
                ItemStack stack = slot?.Itemstack;
                // Empty slots and stacks without a collectible are skipped.
                if (stack?.Collectible == null) continue;

                byte[] lightHsv = null;
                try
                {
                    // No block position is passed. An exception here is treated the same as an
                    // item that gives no light.
                    lightHsv = stack.Collectible.GetLightHsv(capi.World.BlockAccessor, null, stack);
                }
                catch
                {
                    lightHsv = null;
                }

                // Results shorter than three bytes have no brightness value and are ignored.
                if (lightHsv == null || lightHsv.Length < 3) continue;

                int intensity = lightHsv[2];
                if (intensity > winningIntensity)
                {
                    winningIntensity = intensity;
                    winningLightHsv = lightHsv;
                }
            }

            // If no scanned slot gave light, winningLightHsv is still null and this clears the
            // light.
            try { playerEntity.LightHsv = winningLightHsv; }
            catch { }
        }

        public void Dispose()
        {
            // Repeated calls do nothing after the first.
            if (disposed) return;
            disposed = true;

            if (onLevelFinalize != null)
            {
                try { capi.Event.LevelFinalize -= onLevelFinalize; } catch { }
                onLevelFinalize = null;
            }

            // Handlers are removed before the references are cleared, because the stored delegate
            // is needed to unsubscribe.
            if (toolbeltInv != null && toolbeltSlotModifiedHandler != null)
            {
                try { toolbeltInv.SlotModified -= toolbeltSlotModifiedHandler; } catch { }
            }

            if (characterInv != null && characterSlotModifiedHandler != null)
            {
                try { characterInv.SlotModified -= characterSlotModifiedHandler; } catch { }
            }

            toolbeltInv = null;
            toolbeltSlotModifiedHandler = null;
            characterInv = null;
            characterSlotModifiedHandler = null;

            IPlayer player = capi.World?.Player;
            EntityPlayer playerEntity = player?.Entity;
            if (playerEntity != null)
            {
                ClearInjectedLight(playerEntity);
            }

            // disposed stays true, so pending delayed callbacks return early and nothing
            // initializes again.
            initialized = false;
        }
    }
}
