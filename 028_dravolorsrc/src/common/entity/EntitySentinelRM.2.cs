/*
 * Defines an agent entity that falls under gravity, reports a material density of 100 and builds
 * its own particle system during initialization. Its spawn, tick and interaction overrides add
 * nothing to the base entity behaviour.
 */
using dravolor.src.common.particle;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.entity
{
    public class EntitySentinelRM : EntityAgent
    {
        public static string NAME { get; } = "EntitySentinelRM";

        public ParticleSystemRM ParticlesRM;

        public long LastAttackTime { get; set; }

        double mul1_nh = default(double);
        double mul2_nh = default(double);

        public EntitySentinelRM()
        {
        }

        public override float MaterialDensity => 100;
        public override bool ApplyGravity { get => true; }

        public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            base.Initialize(properties, api, InChunkIndex3d);

            // Particles are set up after base initialization, with one system per entity instance.
            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();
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
