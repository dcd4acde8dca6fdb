using System.Collections.Generic;
using System.IO;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace IndustrialStory
{
    // Inventory of the stove: a fuel slot, 4 cooking stations and a reaction setup
    // (heating pan, fill, reaction vessel and the vessel's content slots).
    //
    // Slot layout (indices):
    //   0            : fuel
    //   1..24        : 4 pot stations, 6 each (input, 4 ingredients, output), indices = 1 + 6*station.
    //   25           : dedicated heating-pan slot -- only a heating pan may live here.
    //   26           : reaction "fill" slot -- sand or water; only valid while the pan is present.
    //   27           : dedicated reaction-vessel slot -- at most one reaction vessel, once pan and
    //                  fill are present. Removing the pan ejects fill, vessel and vessel contents
    //                  as item drops.
    //   28..30       : vessel input slots, usable while a vessel is mounted.
    //   31..33       : vessel output slots; nothing may be put in by hand.
    public class InventoryStove : InventoryBase
    {
        public const int StationCount = 4;
        public const int IngredientsPerStation = 4;
        public const int SlotsPerStation = 6;       // input + 4 ingredients + output
        public const int FuelSlotIndex = 0;         // fuel is slot 0, full stop.
        public const int StationRegionStart = 1;     // first pot slot
        /// <summary>
        /// One past the last pot slot: 1 + 4 * 6 = 25. Every later index is derived from it, so
        /// changing StationCount or SlotsPerStation moves the pan, fill, vessel and content slots.
        /// </summary>
        public const int StationRegionEnd = 1 + StationCount * SlotsPerStation; // one past the last pot slot
        public const int PanSlotIndex = StationRegionEnd;           // 25 -- first slot after the pot stations
        public const int FillSlotIndex = PanSlotIndex + 1;          // 26 -- reaction fill
        public const int VesselSlotIndex = FillSlotIndex + 1;       // 27 -- reaction vessel
        public const int VesselContentStart = VesselSlotIndex + 1;  // 28..33 -- vessel inputs and outputs
        public const int VesselInputCount = 3;
        public const int VesselOutputCount = 3;
        public const int VesselContentCount = VesselInputCount + VesselOutputCount; // six dual-purpose vessel slots
        public const int TotalSlots = VesselContentStart + VesselContentCount;     // 34

        ItemSlot[] slots;
        public Vintagestory.API.MathTools.BlockPos pos;

        public InventoryStove(string inventoryID, ICoreAPI api) : base(inventoryID, api)
        {
            InitSlots();
        }

        public InventoryStove(string className, string instanceID, ICoreAPI api) : base(className, instanceID, api)
        {
            InitSlots();
        }

        void InitSlots()
        {
            // GenEmptySlots creates each slot through NewSlot, so each slot's class is fixed here
            // by its index.
            slots = GenEmptySlots(TotalSlots);
            baseWeight = 4;
        }

        public override int Count { get { return slots.Length; } }

        public override ItemSlot this[int slotId]
        {
            // Out-of-range reads return null instead of throwing. Writes throw, and a null slot is
            // rejected.
            get { return (slotId >= 0 && slotId < Count) ? slots[slotId] : null; }
            set
            {
                if (slotId < 0 || slotId >= Count) throw new System.ArgumentOutOfRangeException("slotId");
                slots[slotId] = value ?? throw new System.ArgumentNullException("value");
            }
        }

        // ----- Station geometry -------------------------------------------------

        public static int StationBase(int station) { return StationRegionStart + station * SlotsPerStation; }
        /// <summary>
        /// Station 2 has base 1 + 2 * 6 = 13: input 13, ingredients 14..17, output 18. The station
        /// is not range-checked, so callers must pass 0..StationCount - 1.
        /// </summary>
        public static int InputIndex(int station) { return StationBase(station); }
        public static int IngredientStartIndex(int station) { return StationBase(station) + 1; }
        public static int OutputIndex(int station) { return StationBase(station) + SlotsPerStation - 1; }

        static bool InStationRegion(int slotId)
        {
            return slotId >= StationRegionStart && slotId < StationRegionEnd;
        }

        static bool IsStationInput(int slotId)
        {
            // Slot 13 gives (13 - 1) % 6 = 0, so it is an input.
            return InStationRegion(slotId) && (slotId - StationRegionStart) % SlotsPerStation == 0;
        }

        static bool IsStationOutput(int slotId)
        {
            // Slot 18 gives (18 - 1) % 6 = 5, so it is an output.
            return InStationRegion(slotId) && (slotId - StationRegionStart) % SlotsPerStation == SlotsPerStation - 1;
        }

        static int StationOf(int slotId)
        {
            if (!InStationRegion(slotId)) return -1;
            // Slot 17 gives (17 - 1) / 6 = 2. Slots outside 1..24 return -1.
            return (slotId - StationRegionStart) / SlotsPerStation;
        }

        // ----- Dedicated reaction slots and upgrade content ---------------------------

        static bool IsVesselContentOutput(int slotId)
        {
            // Outputs start at 28 + 3 = 31, so they are 31..33.
            return slotId >= VesselContentStart + VesselInputCount && slotId < TotalSlots;
        }

        /// <summary>The stove fuel slot (absolute index 0).</summary>
        public ItemSlot FuelSlot { get { return slots[FuelSlotIndex]; } }

        public ItemSlot InputSlot(int station) { return slots[InputIndex(station)]; }
        public ItemSlot OutputSlot(int station) { return slots[OutputIndex(station)]; }

        /// <summary>Dedicated heating-pan slot. Only a heating pan may live here.</summary>
        public ItemSlot PanSlot { get { return slots[PanSlotIndex]; } }

        /// <summary>Dedicated reaction fill slot. Accepts only sand or water, while a pan is present.</summary>
        public ItemSlot FillSlot { get { return slots[FillSlotIndex]; } }

        /// <summary>Dedicated vessel slot. Only a reaction vessel may live here.</summary>
        public ItemSlot VesselSlot { get { return slots[VesselSlotIndex]; } }

        /// <summary>The <paramref name="i"/>th dual-purpose reaction/by-product slot.</summary>
        public ItemSlot VesselContentSlot(int i) { return slots[VesselContentStart + i]; }

        /// <summary>
        /// The first vessel content slot (slot 28).
        /// </summary>
        public ItemSlot VesselFluidSlot { get { return slots[VesselSlotIndex + 1]; } }

        /// <summary>True while reaction mode is active (heating pan present).</summary>
        public bool ReactionMode { get { return !PanSlot.Empty; } }

        /// <summary>True when a reaction vessel is mounted on the heating pan.</summary>
        public bool HasVessel { get { return !VesselSlot.Empty; } }

        /// <summary>Absolute slot indices of the vessel content slots, outside the station regions.</summary>
        public int[] VesselContentIds()
        {
            int[] ids = new int[VesselContentCount];
            for (int i = 0; i < ids.Length; i++) ids[i] = VesselContentStart + i;
            return ids;
        }

        /// <summary>The 4 ingredient slots of a station, in order.</summary>
        public ItemSlot[] IngredientSlots(int station)
        {
            int start = IngredientStartIndex(station);
            ItemSlot[] r = new ItemSlot[IngredientsPerStation];
            for (int i = 0; i < IngredientsPerStation; i++) r[i] = slots[start + i];
            return r;
        }

        /// <summary>The inventory indices of a station's ingredient slots, for slotChangeCallback.</summary>
        public int[] IngredientSlotIds(int station)
        {
            int start = IngredientStartIndex(station);
            int[] ids = new int[IngredientsPerStation];
            for (int i = 0; i < IngredientsPerStation; i++) ids[i] = start + i;
            return ids;
        }

        /// <summary>A station is live (heated, cooking) iff its input slot holds something.</summary>
        public bool StationHasPot(int station) { return !InputSlot(station).Empty; }

        // ----- ItemSlots --------------------------------------------------------

        protected override ItemSlot NewSlot(int i)
        {
            // Slot classes by index: a survival slot for fuel, output slots for station outputs,
            // and 10-litre dual-purpose slots for 28..33, where 31..33 refuse all input. Pan,
            // fill, vessel, pot inputs and ingredients are plain slots.
            if (i == FuelSlotIndex) return new ItemSlotSurvival(this);
            if (IsStationOutput(i)) return new ItemSlotOutput(this);
            if (i >= VesselContentStart && i < VesselContentStart + VesselInputCount)
                return new ApparatusReactionVesselEntity.ItemSlotDualPurpose(this, 10f);
            if (i >= VesselContentStart + VesselInputCount && i < TotalSlots)
                return new ItemSlotDualPurposeOutput(this, 10f);
            return new ItemSlot(this);
        }

        /// <summary>What may live in a given slot. Used by shift-click and InventoryBase.IsSuitableFor.</summary>
        public override bool CanContain(ItemSlot sinkSlot, ItemSlot sourceSlot)
        {
            int id = GetSlotId(sinkSlot);
            CollectibleObject collectible = sourceSlot.Itemstack?.Collectible;
            // A source slot with no stack fits nowhere.
            if (collectible == null) return false;

            // Fuel slot: only burnable fuel.
            if (id == FuelSlotIndex)
            {
                Vintagestory.API.Common.CombustibleProperties cp = collectible.CombustibleProps;
                // Both burn temperature and duration must be positive. Items with no combustible
                // properties are refused.
                return cp != null && cp.BurnTemperature > 0 && cp.BurnDuration > 0;
            }

            // Pan slot is dedicated: pan -> pan only.
            if (id == PanSlotIndex)
            {
                return collectible is ItemHeatingPan;
            }

            // Fill slot is dedicated: sand or water only, and only while a pan is present.
            if (id == FillSlotIndex)
            {
                // The check matches the code path only, so any item whose path contains "sand" or
                // "water" passes. While the pan slot is empty, everything is refused.
                return !PanSlot.Empty && (
                    collectible.Code.Path.Contains("sand") ||
                    collectible.Code.Path.Contains("water")
                );
            }

            // The dedicated vessel slot accepts one reaction vessel once pan and fill are present.
            if (id == VesselSlotIndex)
                return (!PanSlot.Empty) && (!FillSlot.Empty) && VesselSlot.Empty && collectible is ApparatusReactionVessel;

            // Vessel content slots require a vessel in slot 27.
            if (id >= VesselContentStart && id < VesselContentStart + VesselInputCount)
                return HasVessel;

            // Vessel content outputs accept nothing.
            if (IsVesselContentOutput(id))
                return false;

            // Everything else is the 4 pot stations. Reaction mode locks the stations.
            if (InStationRegion(id))
            {
                // While a pan is present, every station slot refuses new items, but items already
                // in them stay.
                if (ReactionMode) return false;
                // Station outputs are filled by code only, never by placement.
                if (IsStationOutput(id)) return false;
                if (IsStationInput(id))
                    return collectible is BlockCookingContainer;
                // Ingredients need a pot at their station.
                int s = StationOf(id);
                // An ingredient slot refuses everything while its station has no pot.
                return s >= 0 && StationHasPot(s);
            }

            // All 34 indices are handled above. A slot that is not in this inventory (id -1) ends
            // here.
            return false;
        }

        /// <summary>
        /// Shift-click never targets the pan, vessel, pot input or output slots, the ingredient slots
        /// of stations without a pot, nor vessel content slots other than the inputs of a mounted vessel.
        /// </summary>
        public override WeightedSlot GetBestSuitedSlot(ItemSlot sourceSlot, ItemStackMoveOperation op, List<ItemSlot> skipSlots = null)
        {
            // A list passed in by the caller is added to in place, not copied.
            if (skipSlots == null) skipSlots = new List<ItemSlot>();
            skipSlots.Add(PanSlot);
            skipSlots.Add(VesselSlot);
            for (int s = 0; s < StationCount; s++)
            {
                skipSlots.Add(InputSlot(s));
                skipSlots.Add(OutputSlot(s));
                if (!StationHasPot(s)) skipSlots.AddRange(IngredientSlots(s));
            }
            for (int i = 0; i < VesselContentCount; i++)
            {
                // Vessel outputs are always skipped. Vessel inputs are skipped unless a vessel is
                // mounted.
                if (i >= VesselInputCount || !HasVessel)
                    skipSlots.Add(VesselContentSlot(i));
            }
            // Fuel, fill and the ingredient slots of stations with a pot remain candidates.
            return base.GetBestSuitedSlot(sourceSlot, op, skipSlots);
        }

        /// <summary>
        /// A vessel output slot: nothing may be put in, its contents can only be taken out.
        /// </summary>
        public class ItemSlotDualPurposeOutput : ApparatusReactionVesselEntity.ItemSlotDualPurpose
        {
            public ItemSlotDualPurposeOutput(InventoryBase inventory, float capacityLitres) : base(inventory, capacityLitres) { }
            /// <summary>
            /// Refusing every source means these slots can only be emptied.
            /// </summary>
            public override bool CanHold(ItemSlot sourceSlot) { return false; }
        }

        // ----- Ejection ---------------------------------------------------------

        /// <summary>
        /// Drops everything in a station's ingredient slots next to the stove. Called when the
        /// station's pot (input) slot is emptied.
        /// </summary>
        public void DropIngredients(int station)
        {
            // Without a position or api nothing is dropped and the items stay in their slots.
            if (pos == null || Api == null) return;

            // Drops spawn at the block's centre, 1.1 above its base, just over the stove top. The
            // other eject helpers use the same point.
            Vintagestory.API.MathTools.Vec3d dropPos = pos.ToVec3d().Add(0.5, 1.1, 0.5);
            foreach (ItemSlot s in IngredientSlots(station))
                EjectSlotAt(s, dropPos);
        }

        void DropVesselContents()
        {
            if (pos == null || Api == null) return;
            Vintagestory.API.MathTools.Vec3d dropPos = pos.ToVec3d().Add(0.5, 1.1, 0.5);
            for (int i = 0; i < VesselContentCount; i++) EjectSlotAt(VesselContentSlot(i), dropPos);
        }

        void EjectSlot(ItemSlot s)
        {
            if (pos == null || Api == null) return;
            EjectSlotAt(s, pos.ToVec3d().Add(0.5, 1.1, 0.5));
        }

        void EjectSlotAt(ItemSlot s, Vintagestory.API.MathTools.Vec3d dropPos)
        {
            // Empty slots are skipped. The stack is handed to the world and then the slot is
            // cleared directly.
            if (s?.Itemstack == null) return;
            Api.World.SpawnItemEntity(s.Itemstack, dropPos);
            s.Itemstack = null;
        }

        /// <summary>
        /// Drops the contents that depend on a slot when that slot is emptied.
        /// </summary>
        public override void DidModifyItemSlot(ItemSlot slot, ItemStack extractedStack = null)
        {
            // The base bookkeeping runs first, then the dependent slots are emptied.
            base.DidModifyItemSlot(slot, extractedStack);
            int id = GetSlotId(slot);

            // A station's input slot is the pot; losing it releases that station's ingredients.
            if (IsStationInput(id) && slot.Empty)
            {
                // Runs only once the pot slot has ended up empty, so no station keeps ingredients
                // without a pot.
                DropIngredients(StationOf(id));
            }

            // Pan removed: drop the fill + vessel + contents.
            if (id == PanSlotIndex && slot.Empty)
            {
                // Order is fill, then vessel, then contents. The contents are dropped even if the
                // vessel slot was already empty.
                EjectSlot(FillSlot);
                EjectSlot(VesselSlot);
                DropVesselContents();
            }

            // Fill removed: drop the vessel and its contents.
            if (id == FillSlotIndex && slot.Empty)
            {
                // Without fill there can be no vessel, so the vessel goes too, followed by its
                // contents.
                EjectSlot(VesselSlot);
                DropVesselContents();
            }

            // Vessel removed: drop its contents.
            if (id == VesselSlotIndex && slot.Empty)
            {
                DropVesselContents();
            }
        }

        public override void ToTreeAttributes(Vintagestory.API.Datastructures.ITreeAttribute tree)
        {
            // Contents are saved per slot index, so changing the layout constants moves items in
            // existing saves into different slots.
            SlotsToTreeAttributes(slots, tree);
        }

        public override void FromTreeAttributes(Vintagestory.API.Datastructures.ITreeAttribute tree)
        {
            slots = SlotsFromTreeAttributes(tree, slots);
        }
    }
}
