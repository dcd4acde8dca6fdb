/*
 * Declares a creature that adds no logic of its own: every override forwards to EntityAgent, and
 * the only settings it fixes are a material density of 100 and gravity turned on.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.entity
{
    public class EntityRustWatcherRM : EntityAgent
    {
        public static string NAME { get; } = "EntityRustWatcherRM";

        public EntityRustWatcherRM()
        {
        }

        public override float MaterialDensity => 100;

        public override bool ApplyGravity => true;

        public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            base.Initialize(properties, api, InChunkIndex3d);
        }

        public override void OnEntitySpawn()
        {
            base.OnEntitySpawn();
        }

        public override void OnGameTick(float dt)
        {
            base.OnGameTick(dt);
        }

        public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode)
        {
            base.OnInteract(byEntity, itemslot, hitPosition, mode);
        }
    }
}
