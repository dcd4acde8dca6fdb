// Stand-in for the host game's API.
using Vintagestory.API.Common.Entities;

namespace Vintagestory.API.Common
{
    public class EntityItem : Entity
    {
        /// <summary>The player who dropped the item, if any.</summary>
        public string ByPlayerUid;
        public EntityItemSlot Slot;
        public long itemSpawnedMilliseconds;

        public EntityItem() { Slot = new EntityItemSlot(null); }

        /// <summary>The stack lies in the slot; its class is also kept in the synced "item/itemstack" tree that callers read.</summary>
        public ItemStack Itemstack
        {
            get => Slot.Itemstack;
            set
            {
                Slot.Itemstack = value;
                if (value != null) WatchedAttributes.GetOrAddTreeAttribute("item").GetOrAddTreeAttribute("itemstack").SetString("class", value.Class.ToString().ToLowerInvariant());
            }
        }

        public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            base.Initialize(properties, api, InChunkIndex3d);
            itemSpawnedMilliseconds = World?.ElapsedMilliseconds ?? 0;
        }

        /// <summary>While it lies there alive, its collectible's OnGroundIdle runs each tick.</summary>
        public override void OnGameTick(float dt)
        {
            if (Alive) Itemstack?.Collectible?.OnGroundIdle(this);
            base.OnGameTick(dt);
        }

        /// <summary>A live item may be collected once it has lain for a second (the pickup delay).</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual bool CanCollect(Entity byEntity) => Alive && (World == null || World.ElapsedMilliseconds - itemSpawnedMilliseconds >= 1000);
    }

    public class EntityItemSlot : ItemSlot
    {
        public EntityItem Ei;
        public EntityItemSlot(InventoryBase inventory) : base(inventory) { }
    }
}
