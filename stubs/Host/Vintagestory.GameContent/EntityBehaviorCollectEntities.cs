// Stand-in for the host game's API.
using System.Runtime.CompilerServices;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace Vintagestory.GameContent
{
    /// <summary>On the server, a sneaking agent picks up the dropped items within 1.5 blocks that it may collect.</summary>
    public class EntityBehaviorCollectEntities : EntityBehavior
    {
        public EntityBehaviorCollectEntities(Entity entity) : base(entity) { }

        public override string PropertyName() => "collectitems";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnGameTick(float deltaTime)
        {
            float radius = 1.5f;
            if (!entity.Alive || entity.World?.Side != EnumAppSide.Server) return;
            if (entity is EntityAgent agent && !agent.Controls.Sneak) return;
            foreach (var e in entity.World.GetEntitiesAround(entity.ServerPos.XYZ, radius, radius, e => e is EntityItem))
            {
                var item = (EntityItem)e;
                if (item.Alive && item.CanCollect(entity)) OnFoundCollectible(item);
            }
        }

        /// <summary>Gives the item's stack to the collector, whose collectible hears of it (OnCollected); the item is gone once all of it is taken.</summary>
        public virtual void OnFoundCollectible(Entity foundEntity)
        {
            var stack = (foundEntity as EntityItem)?.Itemstack?.Clone();
            if (foundEntity is EntityItem item && item.Itemstack != null && entity is EntityAgent agent && agent.TryGiveItemStack(item.Itemstack))
            {
                stack.Collectible.OnCollected(stack, entity);
                item.Die(EnumDespawnReason.PickedUp);
            }
        }
    }
}
