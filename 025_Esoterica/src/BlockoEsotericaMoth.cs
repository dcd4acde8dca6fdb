/*
 * Gives a player who stands or lands on this block a temporary walk speed boost, with a per-player
 * cooldown, a sound and four particle layers. Server-side collisions from above start
 * TriggerMothEffect. It checks and stores the last trigger time in the player's watched
 * attributes, sets a walkspeed modifier and schedules its removal, then plays the sound and spawns
 * the particles.
 */
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent; // For EntityBehaviorHealth

namespace Esoterica
{
    public class BlockoEsotericaMoth : Block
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
                // A vertical collision speed of at most 0.01 admits both resting contact and
                // downward landings, while upward motion is ignored.
                if (entity is EntityPlayer player && collideSpeed.Y <= 0.01)
                {
                    TriggerMothEffect(world, player, pos);
                }
            }
        }

        private void TriggerMothEffect(IWorldAccessor world, EntityPlayer player, BlockPos pos)
        {
            // The key holds no position, so the cooldown is shared across every block of this type
            // for that player.
            string cooldownKey = "mothblock_cooldown";
            long lastTrigger = player.WatchedAttributes.GetLong(cooldownKey, 0);
            long now = world.ElapsedMilliseconds;

            // With the default of 0, the first touch fires once the clock passes 5000 ms; after a
            // trigger at 10000 ms, a touch at 12000 ms (2000 ms later) is skipped and one at 16000
            // ms fires. If the stored time is later than now, the check passes and the effect
            // fires.
            if (now >= lastTrigger && now - lastTrigger < 5000)
            {
                world.Logger.Debug($"Moth block on cooldown. Time since last: {now - lastTrigger}ms");
                return;
            }

            player.WatchedAttributes.SetLong(cooldownKey, now);
            // Marking the path dirty makes the updated timestamp sync to clients.
            player.WatchedAttributes.MarkPathDirty(cooldownKey);

            world.Logger.Debug($"Moth block boosting player speed at {pos}. Last trigger: {lastTrigger}, Current: {now}");

            // The boost applies only to a living player with a health behavior; the sound and
            // particles below run either way.
            if (player.Alive && player.GetBehavior<EntityBehaviorHealth>() != null)
            {
                // The modifier is stored on walkspeed under the code "mothspeed" with value 0.5
                // and is not persisted (last argument false).
                player.Stats.Set("walkspeed", "mothspeed", 0.5f, false);
                world.Logger.Debug($"Moth block applied speed boost to player at {pos}");

                // Removal is scheduled for 5000 ms, the same span as the cooldown.
                world.RegisterCallback(_ =>
                {
                    // The modifier is removed whether or not the player is alive when the timer
                    // fires.
                    if (player != null)
                    {
                        player.Stats.Remove("walkspeed", "mothspeed");
                        world.Logger.Debug("Moth speed effect expired");
                    }
                }, 5000);
            }

            PlayBounceSound(world, pos);
            SpawnMothParticles(world, pos);
        }

        private void PlayBounceSound(IWorldAccessor world, BlockPos pos)
        {
            AssetLocation sound = new AssetLocation("esoterica:sounds/bounce1");
            // The sound plays at the block centre with no player given, randomized pitch, range 16
            // and volume 1.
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

        private void SpawnMothParticles(IWorldAccessor world, BlockPos pos)
        {
            // The new Random only varies the dust count: 15 + Next(10) gives 15 to 24 particles.
            System.Random rnd = new System.Random();

            int particleCount = 15 + rnd.Next(10);
            // The centre is the middle of the block's top face; each layer spreads from MinPos
            // over AddPos, so the dust spans x and z from centre -0.6 to +0.6 and y from +0.2 to
            // +1.0.
            Vec3d center = pos.ToVec3d().Add(0.5, 1.0, 0.5);

            // Main dust cloud
            SimpleParticleProperties dust = new SimpleParticleProperties
            {
                MinPos = center.AddCopy(-0.6, 0.2, -0.6),
                AddPos = new Vec3d(1.2, 0.8, 1.2),
                MinVelocity = new Vec3f(-0.15f, 0.1f, -0.15f),
                AddVelocity = new Vec3f(0.3f, 0.2f, 0.3f),
                GravityEffect = -0.05f,
                LifeLength = 3.0f,
                addLifeLength = 2.0f,
                MinSize = 0.25f,
                MaxSize = 0.4f,
                MinQuantity = particleCount,
                Color = ColorUtil.ToRgba(255, 245, 230, 200),
                ParticleModel = EnumParticleModel.Quad,
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, 0.2f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.3f)
            };

            // Negative gravity effects make these layers drift upward, while the negative opacity
            // evolution fades them out.
            world.SpawnParticles(dust, null);

            // Moth dust trail
            SimpleParticleProperties trail = new SimpleParticleProperties
            {
                MinPos = center.AddCopy(-0.5, 0.3, -0.5),
                AddPos = new Vec3d(1.0, 0.7, 1.0),
                MinVelocity = new Vec3f(-0.2f, 0.08f, -0.2f),
                AddVelocity = new Vec3f(0.4f, 0.15f, 0.4f),
                GravityEffect = -0.03f,
                LifeLength = 2.5f,
                addLifeLength = 1.5f,
                MinSize = 0.2f,
                MaxSize = 0.35f,
                MinQuantity = 8,
                Color = ColorUtil.ToRgba(255, 140, 120, 100),
                ParticleModel = EnumParticleModel.Quad,
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, 0.25f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.35f)
            };

            world.SpawnParticles(trail, null);

            // Bright mote sparks
            SimpleParticleProperties sparks = new SimpleParticleProperties
            {
                MinPos = center.AddCopy(-0.4, 0.1, -0.4),
                AddPos = new Vec3d(0.8, 0.5, 0.8),
                MinVelocity = new Vec3f(-0.1f, 0.05f, -0.1f),
                AddVelocity = new Vec3f(0.2f, 0.1f, 0.2f),
                GravityEffect = -0.08f,
                LifeLength = 2.0f,
                addLifeLength = 1.5f,
                MinSize = 0.1f,
                MaxSize = 0.2f,
                MinQuantity = 12,
                Color = ColorUtil.ToRgba(255, 255, 240, 180),
                ParticleModel = EnumParticleModel.Cube,
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.15f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.5f)
            };

            world.SpawnParticles(sparks, null);

            // Ambient dust motes
            SimpleParticleProperties ambient = new SimpleParticleProperties
            {
                MinPos = pos.ToVec3d().Add(0.2, 0.5, 0.2),
                AddPos = new Vec3d(0.6, 0.3, 0.6),
                MinVelocity = new Vec3f(-0.25f, 0.15f, -0.25f),
                AddVelocity = new Vec3f(0.5f, 0.1f, 0.5f),
                GravityEffect = -0.02f,
                LifeLength = 2.5f,
                addLifeLength = 1.0f,
                MinSize = 0.15f,
                MaxSize = 0.3f,
                MinQuantity = 10,
                Color = ColorUtil.ToRgba(255, 220, 200, 150),
                ParticleModel = EnumParticleModel.Quad,
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, 0.3f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.4f)
            };

            // The ambient motes are placed from the block's own origin rather than the top centre,
            // covering x and z 0.2 to 0.8 and y 0.5 to 0.8 of the cell.
            world.SpawnParticles(ambient, null);
        }
    }
}
