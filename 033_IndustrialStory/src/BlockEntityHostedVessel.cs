using System;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace IndustrialStory;

// Host-driven block entity for the hosted reaction vessel. Reuses all of the
// vessel's reaction logic but binds directly to a host-owned set of six
// ItemSlots (via a proxy inventory) instead of allocating its own, so its
// contents live inside the host's slots.
public sealed class BlockEntityHostedVessel : ApparatusReactionVesselEntity
{
    // The heat that drives this vessel, set by the host.
    public float Temperature;

    protected override float HeatTemperature => Temperature;

    public void InitializeHosted(ICoreAPI api, BlockPos hostPos, ItemSlot[] vesselSlots)
    {
        // The proxy must mirror the base's six-slot layout, which the reaction code indexes
        // directly.
        if (vesselSlots == null || vesselSlots.Length != 6)
        {
            throw new ArgumentException("vesselSlots must be exactly 6 slots", nameof(vesselSlots));
        }
        // Api and Pos are set by hand because Initialize is empty, and the base code relies on
        // both.
        Api = api;
        Pos = hostPos;
        inventory = new VesselSlotProxy(vesselSlots);
    }

    // The host owns this block's render and tick registration; the base's
    // Initialize would register a redundant tick listener. Left intentionally
    // empty so a host-driven instance can't double-register.
    public override void Initialize(ICoreAPI api)
    {
    }

    // Host-driver entry point: reaction logic only.
    public void ServerTick(float dt)
    {
        TickServer(dt);
    }

    // A hosted vessel sits on a stove, so its gas output follows the stove's
    // vessel facing.
    protected override BlockFacing OutputFacing
    {
        get
        {
            // Pos is the host stove's position, so the facing is read from the stove's entity.
            BlockEntityStove stove = Api.World.BlockAccessor.GetBlockEntity(Pos) as BlockEntityStove;
            if (stove != null && !string.IsNullOrEmpty(stove.vesselFacing))
            {
                // A missing or unparseable facing falls back to north, as the resting variant
                // does.
                return BlockFacing.FromCode(stove.vesselFacing) ?? BlockFacing.NORTH;
            }
            return BlockFacing.NORTH;
        }
    }

    // Gas is emitted from the block above the host.
    protected override BlockPos EmissionPos => Pos.UpCopy(1);

    // Thin inventory facade exposing the host's six ItemSlots as this entity's.
    // Mutations go straight to the host's slots, which are persisted by the
    // host's own serialization.
    private sealed class VesselSlotProxy : InventoryBase
    {
        private readonly ItemSlot[] slots;

        public VesselSlotProxy(ItemSlot[] slots) : base(null, null)
        {
            this.slots = slots;
        }

        public override int Count => slots.Length;

        public override ItemSlot this[int slotId]
        {
            // The unsigned compare rejects negative and too-large indexes in one test; those reads
            // return null.
            get => (uint)slotId < (uint)slots.Length ? slots[slotId] : null;
            set
            {
                if ((uint)slotId < (uint)slots.Length)
                {
                    slots[slotId] = value;
                }
            }
        }

        /// <summary>
        /// Slots come only from the host, so the base inventory must never create its own.
        /// </summary>
        protected override ItemSlot NewSlot(int i) => throw new NotSupportedException();
        /// <summary>
        /// Serialisation is empty because the host persists these slots; writing them here would
        /// duplicate them.
        /// </summary>
        public override void ToTreeAttributes(ITreeAttribute tree) { }
        public override void FromTreeAttributes(ITreeAttribute tree) { }
    }
}
