/*
 * Makes a block that hurts players standing on its top face. Server-side collision checks pass any
 * player whose vertical speed is at most 0.01 on to the edge effect. The effect enforces a
 * three-second cooldown per player and block position and deals 1.5 piercing damage to a living
 * player. It then plays a slice sound and spawns two groups of red particles above the block.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Esoterica
{
    public class BlockoEsotericaEdge : Block
    {
        public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact)
        {
            base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);

            // Only apply damage on server side
            if (world.Side == EnumAppSide.Server && facing == BlockFacing.UP)
            {
                if (entity is EntityPlayer player)
                {
                    // Only trigger effect if player is standing still (moving downward slowly)
                    if (collideSpeed.Y <= 0.01)
                    {
                        TriggerEdgeEffect(world, player, pos);
                    }
                }
            }
        }

        private void TriggerEdgeEffect(IWorldAccessor world, EntityPlayer player, BlockPos pos)
        {
            // Check cooldown using player's WatchedAttributes to prevent spam damage
            long lastDamageTime = player.WatchedAttributes.GetLong($"edgeblock_cooldown_{pos.X}_{pos.Y}_{pos.Z}", 0);
            long currentTime = world.ElapsedMilliseconds;
            
            // With a stored time of 10000, contact at 12000 is skipped and contact at 13000
            // proceeds. If the stored time is greater than the current time, the first test fails
            // and the cooldown does not apply.
            if (currentTime >= lastDamageTime && currentTime - lastDamageTime < 3000) // 3 second cooldown (3000 ms)
            {
                return;
            }
            
            // Set the cooldown timer
            player.WatchedAttributes.SetLong($"edgeblock_cooldown_{pos.X}_{pos.Y}_{pos.Z}", currentTime);
            
            // Damage the player for 1.5 HP
            if (player.Alive)
            {
                // The damage source names a block as the cause and records this block's position
                // as where the hit came from.
                DamageSource damageSource = new DamageSource()
                {
                    Type = EnumDamageType.PiercingAttack,
                    Source = EnumDamageSource.Block,
                    SourcePos = pos.ToVec3d()
                };
                
                player.ReceiveDamage(damageSource, 1.5f);
                
                // Log the interaction
                world.Logger.Debug($"Edge block damaged player for 1.5 HP at {pos}");
            }
            
            // Play slice sound
            PlaySliceSound(world, pos);
            
            // Spawn blood particles
            SpawnBloodParticles(world, pos);
        }

        private void PlaySliceSound(IWorldAccessor world, BlockPos pos)
        {
            // Play the slice sound
            AssetLocation[] sliceSounds = new AssetLocation[]
            {
                new AssetLocation("esoterica:sounds/slice1")
            };
            
            // The array holds one sound, so index 0 always picks it, and pitch randomization
            // supplies the variation. The sound plays whether or not damage was dealt.
            AssetLocation randomSound = sliceSounds[0];
            
            // Play the sound at the block position
            world.PlaySoundAt(
                randomSound,
                pos.X + 0.5,
                pos.Y + 0.5,
                pos.Z + 0.5,
                null,
                randomizePitch: true,
                range: 16f,
                volume: 1f
            );
        }

        private void SpawnBloodParticles(IWorldAccessor world, BlockPos pos)
        {
            // Spawn blood red particles to indicate health was lost
            
            Random rand = new Random();
            
            // Main blood burst - more particles for visibility
            int baseParticles = 12 + rand.Next(8); // 12-19 particles
            
            // Particles start at the center of the block's top face, where the player stands.
            Vec3d bloodPos = pos.ToVec3d().Add(0.5, 1.0, 0.5);
            
            // Create blood splatter with Dark Red color
            SimpleParticleProperties bloodParticles = new SimpleParticleProperties
            {
                MinPos = bloodPos.AddCopy(-0.3, 0, -0.3),
                AddPos = new Vec3d(0.6, 0.2, 0.6),
                MinVelocity = new Vec3f(-0.05f, -0.3f, -0.05f),
                AddVelocity = new Vec3f(0.1f, -0.1f, 0.1f),
                GravityEffect = 1.0f,
                LifeLength = 2.0f,
                addLifeLength = 1.0f,
                MinSize = 0.15f,
                MaxSize = 0.35f,
                MinQuantity = baseParticles,
                Color = ColorUtil.ToRgba(255, 139, 0, 0), // Dark Red
                ParticleModel = EnumParticleModel.Cube,
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.1f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.5f),
            };
            
            // The main cube particles start moving downward at 0.3 to 0.4, because the Y addition
            // is negative. Full gravity keeps them falling for their 2 to 3 second life.
            world.SpawnParticles(bloodParticles);
            
            // Secondary floating blood particles
            SimpleParticleProperties floatingBlood = new SimpleParticleProperties
            {
                MinPos = bloodPos.AddCopy(-0.2, 0.1, -0.2),
                AddPos = new Vec3d(0.4, 0.1, 0.4),
                MinVelocity = new Vec3f(-0.15f, 0.05f, -0.15f),
                AddVelocity = new Vec3f(0.3f, 0.1f, 0.3f),
                GravityEffect = -0.05f,
                LifeLength = 0.8f,
                addLifeLength = 0.4f,
                MinSize = 0.2f,
                MaxSize = 0.5f,
                MinQuantity = 4,
                Color = ColorUtil.ToRgba(180, 100, 0, 0), // Slightly darker red variation
                ParticleModel = EnumParticleModel.Quad,
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
            };
            
            // The secondary group of 4 quads rises under slight negative gravity and fades within
            // 0.8 to 1.2 seconds.
            world.SpawnParticles(floatingBlood);
        }
    }
}
