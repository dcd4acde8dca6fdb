/*
 * An item that opens a 3.5 second effect window when its held action animation starts. During the
 * window, a 500 ms game tick listener spawns fog around the holder, and each hit on an entity
 * deals random piercing damage plus a denser fog burst. The fields carry this state between the
 * event handlers: isActive, the holder, the end time and the listener id. StopEffect ends the
 * window on expiry, on an out-of-window hit and on unload. Damage therefore depends on
 * OnHeldActionAnimStart having run first.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace ModTemplate.assets
{
    class ItemParticles : Item
    {
        /// <summary>
        /// World elapsed-time millisecond at which the effect window closes; compared against
        /// World.ElapsedMilliseconds.
        /// </summary>
        private long endTimeMs;
        private bool isActive = false;
        /// <summary>
        /// Kept so StopEffect can unregister the same listener it started.
        /// </summary>
        private long tickListenerId;
        private Entity activeEntity;
        private ICoreServerAPI sapi;



        public override void OnHeldActionAnimStart(ItemSlot slot, EntityAgent byEntity, EnumHandInteract type)
        {
            // While a window is open, a repeated trigger returns here, so it neither stacks
            // listeners nor extends the end time.
            if (isActive)
            {
                api.Logger.Event("консел от ретурна");
                // уже идёт эффект – игнорируем
                return;
            }
                api.Logger.Event("после ретурна");
            // Регистрируем тик‑листенер и запускаем эффект
            isActive = true;
            tickListenerId = api.Event.RegisterGameTickListener(SpawnFogTick, 500);
            activeEntity = byEntity;
            // Example: if the world clock reads 10000 ms, the window runs until 13500 ms, giving
            // about seven 500 ms fog ticks.
            endTimeMs = byEntity.World.ElapsedMilliseconds + 3500;
        }

        public override void OnHeldAttackStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandHandling handling)
        {
            base.OnHeldAttackStart(slot, byEntity, blockSel, entitySel, ref handling);

            // Suppresses the default attack handling and records the attacker as the effect's
            // entity.
            handling = EnumHandHandling.PreventDefault;
            activeEntity = byEntity;
        }

        public override void OnAttackingWith(IWorldAccessor world, Entity byEntity, Entity attackedEntity, ItemSlot itemslot)
        {
            if (attackedEntity != null)
            {


                // Uses the same window test as the tick, so a hit after expiry ends the effect
                // instead of dealing damage.
                if (!isActive || activeEntity == null ||
                            activeEntity.World.ElapsedMilliseconds >= endTimeMs)
                {
                    api.Logger.Event("Ошибка удара");
                    StopEffect();
                    return;
                }
                Random random = new Random();
                // NextDouble is in [0, 1), so the damage lies in [0, 120); a roll of 0.25 gives
                // 30.
                double randomNumber = random.NextDouble() * 120;
                float damage = (float)randomNumber;
                DamageSource damageSource = new DamageSource
                {
                    Type = EnumDamageType.PiercingAttack,
                    SourceEntity = byEntity,
                    KnockbackStrength = 0f
                };
                api.Logger.Error($"покет: {damage}");
                attackedEntity.ReceiveDamage(damageSource, damage);
                // The burst centres on the holder, not on the struck entity.
                SpawnConselFogParticles(activeEntity);
            }
        
        }

        private void SpawnFogTick(float dt)
        {
            if (!isActive || activeEntity == null ||
                        activeEntity.World.ElapsedMilliseconds >= endTimeMs)
            {
                StopEffect();
                return;
            }
            api.Logger.Event("Дым");
            SpawnFogParticles(activeEntity);
        }

        private void SpawnFogParticles(Entity byEntity)
        {
            Vec3d pos = byEntity.Pos.XYZ.AddCopy(0, 0.5f, 0);

            // Spawns 10 to 20 quads in a box from 4 blocks left to 4 right and 1 below to 2 above
            // a point half a block over the entity, drifting slowly sideways and upward with no
            // gravity.
            SimpleParticleProperties particles = new SimpleParticleProperties(
                10f, 20f,
                ColorUtil.ColorFromRgba(22, 58, 74, 80),
                pos.AddCopy(-4, -1, -4),
                pos.AddCopy(4, 2, 4),
                new Vec3f(-0.02f, 0.05f, -0.02f),   // медленно в стороны
                new Vec3f(0.02f, 0.15f, 0.02f),  // лёгкий подъём
                0.3f,
                0f,                              // gravityEffect
                4.8f,                            // minSize
                9f,                              // maxSize
                EnumParticleModel.Quad
            );
            // Particles grow linearly over their life while their opacity fades.
            particles.SizeEvolve = new EvolvingNatFloat(EnumTransformFunction.LINEAR, 1.5f);
            particles.OpacityEvolve = new EvolvingNatFloat(EnumTransformFunction.LINEAR, -15f);

            particles.SelfPropelled = true;
            particles.AddVelocity = new Vec3f(0, 0.03f, 0);
            byEntity.World.SpawnParticles(particles);
        }
        private void SpawnConselFogParticles(Entity byEntity)
        {
            Vec3d pos = byEntity.Pos.XYZ.AddCopy(0, 0.5f, 0);

            // Same shape and motion as the tick fog, but 60 to 90 particles and a different colour
            // for a denser burst.
            SimpleParticleProperties particles = new SimpleParticleProperties(
                60f, 90f,
                ColorUtil.ColorFromRgba(22, 58, 166, 80),
                pos.AddCopy(-4, -1, -4),
                pos.AddCopy(4, 2, 4),
                new Vec3f(-0.02f, 0.05f, -0.02f),   // медленно в стороны
                new Vec3f(0.02f, 0.15f, 0.02f),  // лёгкий подъём
                0.3f,
                0f,                              // gravityEffect
                4.8f,                            // minSize
                9f,                              // maxSize
                EnumParticleModel.Quad
            );
            particles.SizeEvolve = new EvolvingNatFloat(EnumTransformFunction.LINEAR, 1.5f);
            particles.OpacityEvolve = new EvolvingNatFloat(EnumTransformFunction.LINEAR, -15f);

            particles.SelfPropelled = true;
            particles.AddVelocity = new Vec3f(0, 0.03f, 0);
            byEntity.World.SpawnParticles(particles);
        }


        private void StopEffect()
        {
            // Returning when already inactive lets the tick, the hit path and unload all call this
            // without unregistering twice.
            if (!isActive) return;

            isActive = false;
            api.Event.UnregisterGameTickListener(tickListenerId);
            api.Logger.Event("Сработка конца");
            activeEntity = null;
        }

        

        public override void OnHeldAttackStop(float secondsPassed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {

        }

        /// <summary>
        /// Stopping here ensures the tick listener does not keep firing after the item is unloaded.
        /// </summary>
        public override void OnUnloaded(ICoreAPI api)
        {
            StopEffect();
            api.Logger.Event("Стоп эффект онлоуд");
        }
    }
}
