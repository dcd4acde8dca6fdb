using ObteLix.Compat;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using ObteLix.Inventory;
using IBakeableCallback = Vintagestory.GameContent.IBakeableCallback;

namespace ObteLix
{
    /// <summary>
    /// Baking sheet with four slots; the server samples heat, warms each occupied slot toward the
    /// sheet temperature, advances bake progress, and swaps finished items for their results. The
    /// client rebuilds meshes only when displayed items or rise factors change.
    /// </summary>
    public class BlockEntityObteLixBakingtop : BlockEntityDisplay
    {
        // -----------------------------------------------------------------------
        // Constants
        // -----------------------------------------------------------------------
        private const int   SLOT_COUNT            = 4;
        /// <summary>
        /// Also used as the fixed seconds-per-tick in the bake maths, so changing it changes both
        /// tick frequency and the heat and progress added per tick.
        /// </summary>
        private const float TICK_INTERVAL_MS      = 4000f;
        /// <summary>
        /// Upper clamp on the sampled sheet temperature, whatever the neighbouring distributor
        /// reports.
        /// </summary>
        private const float PEAK_TEMP             = 300f;

        private const float SCORCH_THRESHOLD      = 55f;

        private const int BAKE_STAGE_STEPS        = 100;


        // -----------------------------------------------------------------------
        // Inventory
        // -----------------------------------------------------------------------

        private InventoryHearth sheetInventory;
        public override InventoryBase Inventory => sheetInventory;
        public override string InventoryClassName => "obtelix-sheet";

        public override int DisplayedItems
        {
            // A centrepiece layout draws only one item, so the transform array and display count
            // shrink to 1 for large items.
            get { return LayoutMode == EnumHearthSurfaceLayout.QuadrantFill ? SLOT_COUNT : 1; }
        }

        // -----------------------------------------------------------------------
        // Bake State
        // -----------------------------------------------------------------------

        /// <summary>Sheet temperature, sampled from the adjacent heat sources.</summary>
        private float sheetTemperature  = 20f;

        /// <summary>
        /// Parallel to the inventory slots by index; every slot always holds an instance, even when
        /// the inventory slot is empty.
        /// </summary>
        private HearthBakeSlot[] bakeSlots;

        public float SheetTemperature => sheetTemperature;

        /// <summary>
        /// Switch to a single centrepiece display if the first filled slot contains
        /// a large item such as a whole cheese wheel or a full bread loaf.
        /// </summary>
        private EnumHearthSurfaceLayout LayoutMode
        {
            get
            {
                // Layout is decided by the first filled slot only; an empty sheet yields Empty,
                // which DisplayedItems treats as a single item.
                ItemSlot firstFilled = sheetInventory.FirstNonEmptySlot;
                if (firstFilled == null) return EnumHearthSurfaceLayout.Empty;

                BakingProperties bp = BakingProperties.ReadFrom(firstFilled.Itemstack);
                // Items with no baking properties, such as smeltables, still use the four-slot
                // layout.
                if (bp == null) return EnumHearthSurfaceLayout.QuadrantFill;
                return bp.LargeItem ? EnumHearthSurfaceLayout.Centrepiece : EnumHearthSurfaceLayout.QuadrantFill;
            }
        }

        // -----------------------------------------------------------------------
        // Misc state — placement facing and last collecting player's UID (for XSkills)
        // -----------------------------------------------------------------------

        private int    meshRotationDeg;
        /// <summary>
        /// Persisted so skill multipliers and XP keep going to the last player who interacted, even
        /// after a reload.
        /// </summary>
        private string lastPlacerUid          = null;
        /// <summary>
        /// Multiplies bake gain; a config value for this block path takes precedence over the block
        /// JSON value, and both default to 1.
        /// </summary>
        private float  cookBonus           = 1f;
        /// <summary>
        /// Remembers what was last picked up, so interacting again with that same stack keeps
        /// picking up instead of putting it back.
        /// </summary>
        private ItemStack lastRemovedStack = null;

        /// <summary>
        /// Last values sent to clients, stored as whole percent and whole degrees, so a sync is
        /// sent only when a visible number changes.
        /// </summary>
        private int[] _lastSyncedPct = new int[SLOT_COUNT];
        private int   _lastSyncedTemp;
        private bool  _needsRedraw   = false;
        /// <summary>
        /// Kept on the client only; compared on each tree load to decide whether meshes need
        /// rebuilding.
        /// </summary>
        private long  _lastVisualHash = 0;

        // -----------------------------------------------------------------------
        // Construction: Initialize every slot as an empty HearthBakeSlot.
        // -----------------------------------------------------------------------

        public BlockEntityObteLixBakingtop()
        {
            sheetInventory = new InventoryHearth(SLOT_COUNT);
            bakeSlots      = new HearthBakeSlot[SLOT_COUNT];
            for (int i = 0; i < SLOT_COUNT; i++)
                bakeSlots[i] = new HearthBakeSlot();

        }

        // -----------------------------------------------------------------------
        // Lifecycle
        // -----------------------------------------------------------------------

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);

            // Give the inventory its position-based key for save/load continuity
            sheetInventory.LateInit(InventoryClassName + "-" + Pos, api);

            // Determine mesh rotation from the placed block's orientation variant
            meshRotationDeg = ResolveMeshRotation(Block.Variant["side"]);
            // load CookBonus
            float jsonBonus = Block.Attributes?["cookSpeedMultiplier"].AsFloat(1f) ?? 1f;
            // Config may be null before the mod system loads; the JSON value then applies
            // directly.
            cookBonus = ObteLixSystem.Config?.GetCookSpeed(Block.Code?.Path, jsonBonus) ?? jsonBonus;

            if (api.Side == EnumAppSide.Server)
            {
                // Only the server ticks; clients receive state through tree sync.
                RegisterGameTickListener(OnServerTick, (int)TICK_INTERVAL_MS);
            }
        }

        private static int ResolveMeshRotation(string side)
        {
            switch (side)
            {
                // Unknown or missing side variants fall back to the north rotation of 90 degrees.
                case "north":  return 90;
                case "south":  return 270;
                case "east":   return 0;
                case "west":   return 180;
                default:       return 90;
            }
        }

        // -----------------------------------------------------------------------
        // Server Tick
        // Called every 4 s. Handles temperature sampling, per-slot thermal inertia,
        // bake progression, and conditional network updates.
        // -----------------------------------------------------------------------

        private void OnServerTick(float dt)
        {
            // Sample ambient and derive the sheet surface temperature first —
            // both are needed regardless of whether items are present.
            // 1. Environment
            int ambientTemp = SampleAmbientTemperature();

            // 2. Data Gathering
            sheetTemperature = SampleNetworkHeat(ambientTemp);

            // 3. Inventory Loop
            bool hasItems = false;
            // Only checks whether anything is present; heat sampling above still runs on an empty
            // sheet so the temperature keeps syncing.
            for (int i = 0; i < SLOT_COUNT; i++)
            {
                if (!sheetInventory[i].Empty)
                {
                    hasItems = true;
                    break;
                }
            }

            if (hasItems)
                AdvanceAllBakeSlots(dt);

            // 4. Communication: full redraw when visuals changed, otherwise a light sync
            if (_needsRedraw)
            {
                // A full redraw also snapshots state, so the light sync below does not fire again
                // for the same change.
                _needsRedraw = false;
                SnapshotSyncState();
                MarkDirty(true);
                return;
            }

            // Skips the packet entirely when neither the whole-degree temperature nor any
            // whole-percent progress has changed.
            if (!HasSyncStateChanged(hasItems, ambientTemp)) return;

            SnapshotSyncState();
            MarkDirty(false);
        }

        private bool HasSyncStateChanged(bool hasItems, int ambientTemp)
        {
            // Truncates to whole degrees, matching the tooltip precision, so fractional drift
            // sends nothing.
            if ((int)sheetTemperature != _lastSyncedTemp) return true;
            if (!hasItems) return false;

            for (int i = 0; i < SLOT_COUNT; i++)
            {
                // Empty slots are ignored here and snapshot as 0, so stale progress left in an
                // emptied slot never triggers a sync.
                if (!sheetInventory[i].Empty &&
                    (int)(bakeSlots[i].BakeProgress * 100f) != _lastSyncedPct[i])
                    return true;
            }

            return false;
        }

        private void SnapshotSyncState()
        {
            _lastSyncedTemp = (int)sheetTemperature;
            for (int i = 0; i < SLOT_COUNT; i++)
                _lastSyncedPct[i] = sheetInventory[i].Empty ? 0 : (int)(bakeSlots[i].BakeProgress * 100f);
        }

        // -----------------------------------------------------------------------
        // Network Heat Sampling
        //
        // Probe the five valid thermal iron faces and take the highest
        // adjacent temperature that exceeds the ambient baseline.
        //
        // Output is capped at PEAK_TEMP rather than the node maximum
        // because an open iron sheet cannot retain the same temperature
        // as a fully enclosed firebox.
        // -----------------------------------------------------------------------
        private int SampleAmbientTemperature()
        {
            ClimateCondition clim = Api.World.BlockAccessor.GetClimateAt(Pos, EnumGetClimateMode.NowValues);
            // Falls back to 20 when no climate is available.
            return clim != null ? (int)clim.Temperature : 20;
        }

        private float SampleNetworkHeat(int ambientFloor)
        {
            // The ambient temperature is the floor; a neighbour counts only if it is hotter than
            // ambient.
            float best = ambientFloor;

            // The face above is not probed; only the four sides and the block below can feed the
            // sheet.
            BlockPos[] neighbors = new[] {
                Pos.EastCopy(1), Pos.WestCopy(1), 
                Pos.NorthCopy(1), Pos.SouthCopy(1), 
                Pos.DownCopy(1)
            };

            foreach (BlockPos p in neighbors)
            {
                if (Api.World.BlockAccessor.GetBlockEntity(p) is BlockEntityObteLixHeatdistrub distributor)
                {
                    // Only heat distributors are read, with 6% lost in transfer; for example, 250
                    // becomes 235.
                    float temp = distributor.GetThermalOutput() * 0.94f;
                    if (temp > best) best = temp;
                }
            }

            return System.Math.Min(best, PEAK_TEMP);
        }

        // -----------------------------------------------------------------------
        // Bake Progress Loop & Per-Slot Actions
        //
        // Each occupied slot has its own independent SlotHeat that closes the gap
        // toward the sheet temperature at a rate of ≈ (2 + deficit/40) °C per second
        // of tick time, without needing to track a full timestamp history.
        //
        // Bake progress is only accumulated while SlotHeat is at or above the
        // slot's browning threshold.
        //
        // Items without BakingProperties (such as raw meat) are smelted once
        // their progress completes, on the same gradual-heat schedule.
        // -----------------------------------------------------------------------
        private void AdvanceAllBakeSlots(float dt)
        {
            // Uses the nominal interval rather than dt, so server lag slows real-time baking
            // instead of making up for it.
            float tickSecs = TICK_INTERVAL_MS / 1000f;   // ← fixed tick duration

            for (int i = 0; i < SLOT_COUNT; i++)
            {
                if (sheetInventory[i].Empty) continue;

                UpdateSlotHeat(i, tickSecs);

                // No progress below 80; AdvanceBakeProgress then applies the per-item browning
                // threshold, default 160, so the 80 gate matters only when an item's threshold is
                // below 80.
                if (bakeSlots[i].SlotHeat >= 80f)
                    AdvanceBakeProgress(i, tickSecs);
            }
        }


        /// <summary>
        /// Moves slot heat toward the sheet temperature without overshooting. For example, slot 20,
        /// sheet 220: gap 200, step (2+5)*4 = 28, giving 48 after one tick.
        /// </summary>
        private void UpdateSlotHeat(int slotIndex, float tickSecs)
        {
            float current = bakeSlots[slotIndex].SlotHeat;
            float target  = sheetTemperature;
            float gap     = System.Math.Abs(target - current);

            // Large temperature gap → faster movement.
            float step = (2f + gap / 40f) * tickSecs;

            if (current < target)
                bakeSlots[slotIndex].SlotHeat =
                    System.Math.Min(current + step, target);
            else if (current > target)
                bakeSlots[slotIndex].SlotHeat =
                    System.Math.Max(current - step, target);
        }

        private void AdvanceBakeProgress(int slotIndex, float tickSecs)
        {
            ItemSlot    slot = sheetInventory[slotIndex];
            HearthBakeSlot bakeData = bakeSlots[slotIndex];

            float slotHeat = bakeData.SlotHeat;
            // A zero or unset threshold falls back to 160.
            float threshold = bakeData.BrowningThreshold > 0
                              ? bakeData.BrowningThreshold
                              : 160f;

            // Prevents division by zero in the gain; a duration of 1 second finishes in one tick.
            float duration = bakeData.FullBakeDuration > 0
                             ? bakeData.FullBakeDuration
                             : 1f; // safety net for old saves

            if (slotHeat < threshold) return;

            // Hotter than threshold speeds baking proportionally. For example, heat 240 over
            // threshold 160 gives 1.5x, and the multiplier never drops below 1x.
            float heatMul = GameMath.Clamp(slotHeat / threshold, 1f, 30f);
            float skillMul = XSkillsBridge.GetCookingSpeedMultiplier(lastPlacerUid);
            // Progress per tick. For example, 1.5 * 4 / 120 * 1 * 1 = 0.05, so about 20 ticks to
            // finish.
            float gain = heatMul * tickSecs / duration * cookBonus * skillMul;
            bakeData.BakeProgress += gain;
            
            // Update RiseFactor for bread
            BakingProperties bp = BakingProperties.ReadFrom(slot.Itemstack);
            if (bp != null)
            {
                // Maps progress between LevelFrom and LevelTo onto 0..1; progress outside that
                // range clamps, so rise holds at its start or end scale.
                float delta = GameMath.Clamp(
                    (bakeData.BakeProgress - bp.LevelFrom) / (bp.LevelTo - bp.LevelFrom),
                    0f, 1f);
                // Rounded to hundredths so small progress steps do not force a redraw every tick.
                float rise = (float)System.Math.Round(
                            GameMath.Mix(bp.StartScaleY, bp.EndScaleY, delta) * 100f) / 100f;

                if (System.Math.Abs(rise - bakeData.RiseFactor) > 0.001f)
                {
                    _needsRedraw = true;
                    
                }
                bakeData.RiseFactor = rise; 
            }

            // Check completion
            if (bakeData.BakeProgress >= 1.0f)
            {
                // Baking-property items turn into their ResultCode; everything else goes through
                // the vanilla smelt path.
                if (bp != null)
                    CompleteBake(slotIndex, bp);
                else
                    AttemptSmelt(slotIndex);
            }
        }

        private void CompleteBake(int slotIndex, BakingProperties bp)
        {
            ItemSlot slot = sheetInventory[slotIndex];
            // Heat is carried over so the result, if it bakes again, does not restart cold.
            float savedHeat = bakeSlots[slotIndex].SlotHeat;
            // Read whatever attributes were already on the input item before transforming
            string[] madeWithFlavours = (slot.Itemstack?.Attributes["madeWith"] as StringArrayAttribute)?.value;
            float[] expandedSats = (slot.Itemstack?.Attributes["expandedSats"] as FloatArrayAttribute)?.value;
            // The result uses the input's item class, so an item input can only yield an item and
            // a block input only a block. An unresolved code leaves the slot at full progress and
            // retries every tick.
            ItemStack result = ResolveItemStack(bp.ResultCode, slot.Itemstack.Class);
            if (result == null) return;
            // Forward flavour data to the output so the sheet mesh shows the right appearance
            if (madeWithFlavours != null)
                result.Attributes["madeWith"] = new StringArrayAttribute(madeWithFlavours);
            if (expandedSats != null)
                result.Attributes["expandedSats"] = new FloatArrayAttribute(expandedSats);
            // Notify the collectible of the transition
            var spoilBehavior = slot.Itemstack.Collectible as IBakeableCallback;
            // The callback runs before the slot is replaced, while both the input and result
            // stacks are still available.
            spoilBehavior?.OnBaked(slot.Itemstack, result);
            slot.Itemstack = result;

            // Reset progress for this slot, keep sheet hot
            bakeSlots[slotIndex] = new HearthBakeSlot(result) { SlotHeat = savedHeat };

            // Award XP if the player has XSkills cooking progression installed
            XSkillsBridge.OnBakeComplete(lastPlacerUid, slot, bp.LevelFrom, bp.LevelTo);
            _needsRedraw = true;
        }

        /// <summary>
        /// Vanilla smelting into a throwaway output slot. When the item cannot smelt or produces
        /// nothing, progress stays at 1 or more and this retries each tick.
        /// </summary>
        private void AttemptSmelt(int slotIndex)
        {
            ItemSlot slot        = sheetInventory[slotIndex];
            DummySlot dummySlot     = new DummySlot(null);
            float savedHeat = bakeSlots[slotIndex].SlotHeat;
            // Only smelt items that declare themselves smeltable
            if (!slot.Itemstack.Collectible.CanSmelt(Api.World,
                 sheetInventory, slot.Itemstack, null)) return;

            slot.Itemstack.Collectible.DoSmelt(Api.World,
                                               sheetInventory, slot, dummySlot);

            if (dummySlot.Empty) return;

            // Write the cooked result back and reset the slot's progress
            slot.Itemstack = dummySlot.Itemstack;
            bakeSlots[slotIndex] = new HearthBakeSlot(dummySlot.Itemstack) { SlotHeat = savedHeat };

            // Lightweight cooking XP for vanilla smelting on the hearth
            XSkillsBridge.OnBakeComplete(lastPlacerUid, slot, 0f, 1f);
            _needsRedraw = true;
        }

        private ItemStack ResolveItemStack(string code, EnumItemClass itemClass)
        {
            if (string.IsNullOrEmpty(code)) return null;

            AssetLocation loc = new AssetLocation(code);

            if (itemClass == EnumItemClass.Block)
            {
                Block block = Api.World.GetBlock(loc);
                return block == null ? null : new ItemStack(block);
            }
            else
            {
                Item item = Api.World.GetItem(loc);
                return item == null ? null : new ItemStack(item);
            }
        }


        // -----------------------------------------------------------------------
        // Player Interaction
        // -----------------------------------------------------------------------

        public bool OnPlayerInteract(IPlayer byPlayer, BlockSelection bs)
        {
            // Every interaction, including pickups, reassigns skill ownership to the interacting
            // player.
            lastPlacerUid = byPlayer.PlayerUID;

            // Ctrl held by player is used as a "place/take all at once" modifier.
            bool all = byPlayer.Entity.Controls.CtrlKey;
            ItemSlot activeSlot = byPlayer.InventoryManager.ActiveHotbarSlot;

            // Empty hand: pick up the topmost item
            if (activeSlot.Empty) return DoPickup(byPlayer, all);

            CollectibleObject ch = activeSlot.Itemstack.Collectible;
            
            // Anything with bakingProperties, or a bake-type combustible melting below 260, counts
            // as placeable.
            bool isSmeltable = ch.Attributes?["bakingProperties"] != null ||
                (ch.CombustibleProps != null && ch.CombustibleProps.SmeltingType == EnumSmeltType.Bake && ch.CombustibleProps.MeltingPoint < 260f);

            if (isSmeltable)
            {
                // holding the stack that was just taken off: take the next one instead
                if (!all && lastRemovedStack != null && activeSlot.Itemstack.Equals(Api.World, lastRemovedStack, GlobalConstants.IgnoredStackAttributes))
                {
                    // With an empty sheet this falls through and places the held stack back.
                    if (!sheetInventory.Empty) return DoPickup(byPlayer, false);

                }
                // place item on sheet
                return DoPlace(activeSlot, byPlayer, all);
            }
            else
            {
                // Holding a non-placeable item still picks up one item from the sheet.
                return DoPickup(byPlayer, false);
            }   
        }

        private bool DoPickup(IPlayer byPlayer, bool all)
        {
            bool anythingTaken = false;
            bool tookThisRound;

            do
            {
                tookThisRound = false;

                // Iterate in reverse so the newest addition comes off first,
                // mirroring the natural Last-On / First-Off behavior.
                for (int i = SLOT_COUNT - 1; i >= 0; i--)
                {
                    if (sheetInventory[i].Empty) continue;

                    // Takes one item at a time; with Ctrl held, the outer loop repeats until the
                    // sheet is empty.
                    ItemStack taken = sheetInventory[i].TakeOut(1);
                    lastRemovedStack = taken?.Clone();

                    // Player inventory takes priority; overflow spawns as a world item
                    if (!byPlayer.InventoryManager.TryGiveItemstack(taken, slotNotifyEffect: false))
                    {
                        Api.World.SpawnItemEntity(
                            taken,
                            Pos.ToVec3d().Add(0.5, 0.5, 0.5)
                        );
                    }

                    

                    // Reset bakeSlot for empty slot
                    bakeSlots[i].RiseFactor = 1f;

                    anythingTaken = true;
                    tookThisRound = true;
                    // Leaving after one item means each take starts again from the highest slot.
                    break;  // one item per inner pass — then re-scan from the top
                }

            } while (tookThisRound && all);

            if (anythingTaken)
            {
                Api.World.PlaySoundAt(new AssetLocation("sounds/player/throw"), byPlayer.Entity,
                    byPlayer, true, 16);
                updateMeshes();
                MarkDirty(true);
                byPlayer.InventoryManager.BroadcastHotbarSlot();
            }

            return anythingTaken;
        }
        private bool DoPlace(ItemSlot initialSlot, IPlayer byPlayer, bool fillAll)
        {
            bool anythingPlaced = false;


            // The code is captured before the loop, because the clicked slot may be emptied and
            // replaced by another slot with the same code.
            AssetLocation itemCode = initialSlot.Itemstack?.Collectible?.Code;

            // The slot the player is actively clicking with
            ItemSlot currentSlot = initialSlot;

            while (true)
            {
                // --- Source slot exhausted; try to refill from inventory ---
                if (currentSlot.Empty)
                {

                    // when filling all, continue from the next player slot holding the same item code
                    if (fillAll && itemCode != null)
                    {
                        // Searches hotbar and then backpack for more of the same item; this
                        // happens only in fill-all mode.
                        currentSlot = FindBakeableSlotInInventory(byPlayer, itemCode);
                        if (currentSlot == null) break;
                    }
                    else { break; }
                }
                BakingProperties bp = BakingProperties.ReadFrom(currentSlot.Itemstack);

                // Items without baking properties (bake-type smeltables) are placed too and smelt
                // once baked. A large item is placed only onto a completely empty sheet.
                if (bp != null && bp.LargeItem && !sheetInventory.Empty)
                    break;  // large items require an exclusive slot

                bool placedThisRound = false;

                for (int i = 0; i < SLOT_COUNT; i++)
                {
                    if (sheetInventory[i].Empty &&
                        currentSlot.TryPutInto(Api.World, sheetInventory[i], 1) > 0)
                    {
                        // Initialise the slot's individual heat and progress tracker
                        bakeSlots[i] = new HearthBakeSlot(sheetInventory[i].Itemstack);

                        // Placing clears the pickup memory, so the next click with this stack
                        // places again.
                        lastRemovedStack = null;
                        placedThisRound = anythingPlaced = true;
                        break;  // one item per inner pass — then re-scan from the top
                    }
                }

                // Stops once the sheet is full, or after one item when not filling all.
                if (!placedThisRound || !fillAll) break;
            }

            if (anythingPlaced)
            {
                updateMeshes();
                MarkDirty(true);
                Api.World.PlaySoundAt(new AssetLocation("sounds/player/buildhigh"),
                byPlayer.Entity, byPlayer, true, 16);
                byPlayer.InventoryManager.BroadcastHotbarSlot();
            }

            return anythingPlaced;
        }


        /// <summary>
        /// Scans the player's hotbar and backpack inventories for the first
        /// non-empty slot whose Collectible.Code matches <paramref name="itemCode"/>.
        /// Returns null when no match is found.
        /// </summary>
        private ItemSlot FindBakeableSlotInInventory(
            IPlayer byPlayer,
            AssetLocation itemCode)
        {
            // Inventory IDs the player owns: hotbar first, then main backpack.
            string[] inventoryIds = { "hotbar", "backpack" };

            foreach (string invId in inventoryIds)
            {
                IInventory playerInv = byPlayer.InventoryManager.GetOwnInventory(invId);
                if (playerInv == null) continue;

                foreach (ItemSlot slot in playerInv)
                {
                    if (slot.Empty) continue;

                    // Compares by code only, so attributes such as flavours may differ from the
                    // first stack.
                    if (slot.Itemstack.Collectible?.Code == itemCode)
                        return slot;
                }
            }

            return null;
        }





        // -----------------------------------------------------------------------
        // Lifecycle Cleanup
        // -----------------------------------------------------------------------

        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
        }

        // -----------------------------------------------------------------------
        // Serialization
        // -----------------------------------------------------------------------

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            sheetInventory.ToTreeAttributes(tree);

            tree.SetFloat("sheetTemp", sheetTemperature);
            tree.SetInt("meshRot", meshRotationDeg);

            if (lastPlacerUid != null)
                tree.SetString("placerUid", lastPlacerUid);

            // Persist per-slot data to the save file alongside the inventory contents
            for (int i = 0; i < SLOT_COUNT; i++)
                bakeSlots[i].WriteToTree(tree, i);
            
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            sheetInventory.FromTreeAttributes(tree);

            sheetTemperature = tree.GetFloat("sheetTemp", 20f);
            // Reloads default to 0 rotation, not the 90-degree fallback used when resolving the
            // side.
            meshRotationDeg  = tree.GetInt("meshRot", 0);
            lastPlacerUid    = tree.GetString("placerUid", null);

            // Restore individual slot data from save
            for (int i = 0; i < SLOT_COUNT; i++)
               bakeSlots[i] = HearthBakeSlot.ReadFromTree(tree, i);

            // Sanitize: each restored bakeSlot may have been written by an
            // older version of the code that didn't store FullBakeDuration or
            // BrowningThreshold.  Any occupied slot whose FullBakeDuration is
            // below 5 is rebuilt from the current input item so the hearth
            // picks up where it was instead of stalling silently.
            for (int i = 0; i < SLOT_COUNT; i++)
            {
                // Occupied slots with durations below 5 are rebuilt from the current item; this
                // also resets their progress.
                if (!sheetInventory[i].Empty && bakeSlots[i].FullBakeDuration < 5f)
                {
                    // Preserve accumulated heat; everything else starts fresh
                    float preservedHeat = bakeSlots[i].SlotHeat;
                    bakeSlots[i] = new HearthBakeSlot(sheetInventory[i].Itemstack)
                    {
                        SlotHeat = preservedHeat
                    };
                }
            }

            // Only clients rebuild meshes, and only when item ids or rise factors changed.
            if (Api?.Side == EnumAppSide.Client)
            {
                long newHash = ComputeVisualHash();
                if (newHash != _lastVisualHash)
                {
                    _lastVisualHash = newHash;
                    updateMeshes();
                }
            }

        }

        // Hash of the displayed item ids and rise factors; meshes only rebuild when it changes
        private long ComputeVisualHash()
        {
            long hash = 17L;
            for (int i = 0; i < SLOT_COUNT; i++)
            {
                ItemStack stack = sheetInventory[i]?.Itemstack;
                hash = hash * 31L + (stack?.Collectible?.Id ?? 0);
                // Rise is counted in thousandths, finer than the hundredths rounding, so every
                // rise change alters the hash.
                hash = hash * 31L + (int)(bakeSlots[i].RiseFactor * 1000f);
            }
            return hash;
        }

        // -----------------------------------------------------------------------
        // Client Block Info Tooltip
        // -----------------------------------------------------------------------

        public override void GetBlockInfo(IPlayer forPlayer, System.Text.StringBuilder sb)
        {
            sb.AppendLine(
                sheetTemperature <= 25f 
                ? Lang.Get("Temperature: {0}", Lang.Get("Cold")) 
                : Lang.Get("Temperature: {0}°C", (int)sheetTemperature)
            );
            sb.AppendLine();

            for (int i = 0; i < SLOT_COUNT; i++)
            {
                if (sheetInventory[i].Empty) continue;

                ItemStack   stack = sheetInventory[i].Itemstack;
                BakingProperties bp = BakingProperties.ReadFrom(stack);

                sb.Append(stack.GetName());
                // show slot temperature
                sb.Append($" ({(int)bakeSlots[i].SlotHeat}°C)");
                if (bp != null)
                {
                    // Capped at 100 because progress can pass 1 while a result fails to resolve.
                    int percent = (int)System.Math.Min(bakeSlots[i].BakeProgress * 100, 100);
                    sb.Append($" — {percent}%");
                }
                sb.AppendLine();
            }
        }

        // Generate model transforms for each slot
        protected override float[][] genTransformationMatrices()
        {
            // The matrix count follows the layout, with four quadrant offsets or one centred
            // offset.
            int count = DisplayedItems;
            float[][] matrices = new float[count][];

            Vec3f[] offsets = new Vec3f[count];

            if (LayoutMode == EnumHearthSurfaceLayout.QuadrantFill)
            {
                offsets[0] = new Vec3f(-0.125f, 0.0625f, -0.15625f);
                if (count > 1) offsets[1] = new Vec3f(-0.125f, 0.0625f, +0.15625f);
                if (count > 2) offsets[2] = new Vec3f(+0.1875f, 0.0625f, -0.15625f);
                if (count > 3) offsets[3] = new Vec3f(+0.1875f, 0.0625f, +0.15625f);
            }
            else // Centrepiece
            {
                offsets[0] = new Vec3f(0, 0.0625f, 0);
            }

            for (int i = 0; i < count; i++)
            {
                // Transform i takes the rise of bake slot i; in centrepiece mode that is slot 0.
                float rise = bakeSlots.Length > i ? bakeSlots[i].RiseFactor : 1f;

                matrices[i] = new Matrixf()
                    .Translate(offsets[i].X, offsets[i].Y, offsets[i].Z)
                    .Translate(0.5f, 0f, 0.5f)
                    .RotateYDeg(meshRotationDeg)
                    .Scale(0.9f, rise, 0.9f) // horizontal size; vertical size for breads
                    .Translate(-0.5f, 0f, -0.5f)
                    .Values;
            }
            return matrices;
        }

        protected override string getMeshCacheKey(ItemStack stack)
        {
            float rise = 1.0f;

            for (int i = 0; i < SLOT_COUNT; i++)
            {
                // Matches by reference to find the slot's rise, so differing rises produce
                // separate cached meshes.
                if ((object)Inventory[i]?.Itemstack == stack)
                {
                    rise = bakeSlots[i].RiseFactor;
                    break;
                }
            }

            return base.getMeshCacheKey(stack) + "-r" + rise;
        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            // Recalculate matrices to use updated RiseFactor for bread items
            tfMatrices = genTransformationMatrices();
            return base.OnTesselation(mesher, tessThreadTesselator);
        }
    }
}
