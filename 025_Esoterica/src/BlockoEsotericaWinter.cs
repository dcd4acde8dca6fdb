/*
 * Slows a player who stands or lands on this block for three seconds, with a cooldown kept per
 * player and per block position, a wind sound and three snow and frost particle layers.
 * Server-side collisions from above reach TriggerWinterEffect. It stores the trigger time in the
 * player's watched attributes and applies a negative walkspeed modifier with a timed removal. It
 * then plays the sound and spawns the particles.
 */
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace Esoterica
{
    public class BlockoEsotericaWinter : Block
    {
        public override void OnEntityCollide(
            IWorldAccessor world,
            Entity entity,
            BlockPos pos,
            BlockFacing facing,
            Vec3d collideSpeed,
            bool isImpact)
        {
            base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);

            if (world.Side == EnumAppSide.Server && facing == BlockFacing.UP)
            {
                if (entity is EntityPlayer player && collideSpeed.Y <= 0.01)
                {
                    TriggerWinterEffect(world, player, pos);
                }
            }
        }

        private void TriggerWinterEffect(IWorldAccessor world, EntityPlayer player, BlockPos pos)
        {
            // Including the coordinates gives each block its own cooldown, so stepping onto a
            // different winter block can trigger at once.
            string cooldownKey = $"winterblock_cooldown_{pos.X}_{pos.Y}_{pos.Z}";
            long lastTrigger = player.WatchedAttributes.GetLong(cooldownKey, 0);
            long now = world.ElapsedMilliseconds;

            // A touch within 3000 ms of the last trigger at this position is ignored; with a
            // trigger at 4000 ms, touches before 7000 ms return here. A stored time later than now
            // lets the effect fire.
            if (now >= lastTrigger && now - lastTrigger < 3000)
            {
                return;
            }

            // The time is stored before the health check, so the cooldown starts even when no slow
            // is applied.
            player.WatchedAttributes.SetLong(cooldownKey, now);

            // Frost slow
            if (player.Alive && player.GetBehavior<EntityBehaviorHealth>() != null)
            {
                // A value of -0.5 under the code "winterfrost" lowers walk speed and is not
                // persisted.
                player.Stats.Set("walkspeed", "winterfrost", -0.5f, false);
                world.Logger.Debug($"Winter block applied frost slow to player at {pos}");

                // Removal after 3000 ms matches the cooldown, so the slow normally ends just as a
                // new one can begin.
                world.RegisterCallback(_ =>
                {
                    // The modifier is removed even if the player is dead when the timer fires.
                    if (player != null)
                    {
                        player.Stats.Remove("walkspeed", "winterfrost");
                        world.Logger.Debug("Winter frost effect expired");
                    }
                }, 3000);
            }

            PlayWindSound(world, pos);
            SpawnSnowParticles(world, pos);
        }

        private void PlayWindSound(IWorldAccessor world, BlockPos pos)
        {
            AssetLocation sound = new AssetLocation("esoterica:sounds/wind1");
            // The wind sound plays at the block centre with no player given, randomized pitch,
            // range 16 and volume 1.
            world.PlaySoundAt(
                sound,
                pos.X + 0.5,
                pos.Y + 0.5,
                pos.Z + 0.5,
                null,
                true,
                16f,
                1f
            );
        }

        private void SpawnSnowParticles(IWorldAccessor world, BlockPos pos)
        {
            System.Random rnd = new System.Random();

            // 20 + Next(15) gives 20 to 34 snowflakes per trigger.
            int particleCount = 20 + rnd.Next(15);
            // The centre sits 1.2 above the block origin, 0.2 over its top face.
            Vec3d center = pos.ToVec3d().Add(0.5, 1.2, 0.5);

            // Main snow fall
            SimpleParticleProperties snow = new SimpleParticleProperties
            {
                MinPos = center.AddCopy(-0.5, 0.5, -0.5),
                AddPos = new Vec3d(1.0, 1.0, 1.0),
                MinVelocity = new Vec3f(-0.2f, -0.3f, -0.2f),
                AddVelocity = new Vec3f(0.4f, -0.2f, 0.4f),
                GravityEffect = 0.05f,
                LifeLength = 2.5f,
                addLifeLength = 1.5f,
                MinSize = 0.2f,
                MaxSize = 0.5f,
                MinQuantity = particleCount,
                Color = ColorUtil.ToRgba(255, 255, 255, 255),
                ParticleModel = EnumParticleModel.Quad,
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, 0.3f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.4f)
            };

            // Snow starts with a y velocity between -0.3 and -0.5 and a positive gravity effect,
            // so it falls; the frost layer below has negative gravity and lifts.
            world.SpawnParticles(snow, null);

            // Frost trail
            SimpleParticleProperties frost = new SimpleParticleProperties
            {
                MinPos = center.AddCopy(-0.4, 0.2, -0.4),
                AddPos = new Vec3d(0.8, 0.6, 0.8),
                MinVelocity = new Vec3f(-0.3f, 0.1f, -0.3f),
                AddVelocity = new Vec3f(0.6f, 0.2f, 0.6f),
                GravityEffect = -0.1f,
                LifeLength = 2.0f,
                addLifeLength = 1.0f,
                MinSize = 0.15f,
                MaxSize = 0.35f,
                MinQuantity = 12,
                Color = ColorUtil.ToRgba(255, 200, 230, 255),
                ParticleModel = EnumParticleModel.Cube,
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.5f)
            };

            world.SpawnParticles(frost, null);

            // Ice fog
            SimpleParticleProperties fog = new SimpleParticleProperties
            {
                MinPos = pos.ToVec3d().Add(0.1, 0.05, 0.1),
                AddPos = new Vec3d(0.8, 0.1, 0.8),
                MinVelocity = new Vec3f(-0.1f, 0.02f, -0.1f),
                AddVelocity = new Vec3f(0.2f, 0.05f, 0.2f),
                GravityEffect = -0.05f,
                LifeLength = 1.5f,
                addLifeLength = 1.0f,
                MinSize = 0.4f,
                MaxSize = 0.8f,
                MinQuantity = 8,
                Color = ColorUtil.ToRgba(200, 220, 240, 255),
                ParticleModel = EnumParticleModel.Quad,
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.6f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.7f)
            };

            // The ice fog sits just above the block's own origin, at y 0.05 to 0.15, and grows in
            // size while it fades.
            world.SpawnParticles(fog, null);
        }
    }
}
