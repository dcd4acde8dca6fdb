/*
 * Runs on the server when a player walks or stands on top of this block, healing 1 health at most
 * once every three seconds per player and per block position. The cooldown timestamp lives in the
 * player's watched attributes under a key built from the block's coordinates. Healing edits the
 * "health" watched tree directly, and falls back to a negative heal-type damage call when that
 * tree is absent. Once the cooldown passes, a random drum sound and a particle pulse play whether
 * or not any health was gained.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Client;

namespace Esoterica
{
    public class BlockoEsotericaHeart : Block
    {
        /// <summary>
        /// Short names, each resolved under esoterica:sounds/ when played.
        /// </summary>
        static readonly string[] DrumSounds = 
        {
            "drum1", "drum2", "drum3", "drum4", "drum5", "drum6"
        };

        public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact)
        {
            base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);
            
            // Only trigger on the server side to avoid duplicate effects
            if (world.Side == EnumAppSide.Server && facing == BlockFacing.UP)
            {
                EntityPlayer player = entity as EntityPlayer;
                // The cast yields null for non-player entities, so only players are healed.
                if (player != null && collideSpeed.Y <= 0.01) // Player is walking/standing on top (not falling fast)
                {
                    TriggerHeartEffect(world, player, pos);
                }
            }
        }

        private void TriggerHeartEffect(IWorldAccessor world, EntityPlayer player, BlockPos pos)
        {
            // Check if player hasn't been healed by this heart block recently (cooldown)
            long lastHeal = player.WatchedAttributes.GetLong($"heartblock_cooldown_{pos.X}_{pos.Y}_{pos.Z}", 0);
            long currentTime = world.ElapsedMilliseconds;
            
            // Three-second window. With lastHeal 10000, currentTime 12500 returns, while 13000
            // proceeds. If the stored time is later than the current clock, the cooldown does not
            // block.
            if (currentTime >= lastHeal && currentTime - lastHeal < 3000) // 3 second cooldown per block position
            {
                return;
            }
            
            // Set cooldown
            player.WatchedAttributes.SetLong($"heartblock_cooldown_{pos.X}_{pos.Y}_{pos.Z}", currentTime);
            
            // Heal the player (1 HP)
            if (player.Alive)
            {
                // The health values are read from the player's synced watched-attribute tree
                // instead of through a behavior.
                ITreeAttribute healthTree = player.WatchedAttributes.GetTreeAttribute("health");
                if (healthTree != null)
                {
                    float currentHealth = healthTree.GetFloat("currenthealth", 0);
                    // Missing keys read as 0, and with both at 0 the comparison below fails, so no
                    // healing happens.
                    float maxHealth = healthTree.GetFloat("maxhealth", 0);
                    
                    if (currentHealth < maxHealth)
                    {
                        // Capped at the maximum. For example, 14.5 of 15 becomes 15, not 15.5.
                        float newHealth = Math.Min(currentHealth + 1f, maxHealth);
                        healthTree.SetFloat("currenthealth", newHealth);
                        // Marks the "health" path dirty so the changed value is synced to the
                        // client.
                        player.WatchedAttributes.MarkPathDirty("health");
                        world.Logger.Debug($"Heart block healed player from {currentHealth} to {newHealth}");
                    }
                }
                else
                {
                    // Fallback to damage method if health stats not found
                    world.Logger.Warning("Health tree attribute not found, trying fallback healing method");
                    DamageSource healingSource = new DamageSource()
                    {
                        Type = EnumDamageType.Heal,
                        Source = EnumDamageSource.Block
                    };
                    // A negative amount combined with the Heal damage type is handed to the
                    // entity's damage handling.
                    player.ReceiveDamage(healingSource, -1f);
                }
            }
            
            // Play random beat sound
            PlayRandomDrumSound(world, pos);
            
            // Spawn custom healing particles
            SpawnHealingParticles(world, pos);
        }

        private void PlayRandomDrumSound(IWorldAccessor world, BlockPos pos)
        {
            System.Random rand = new System.Random();
            // Next(6) yields an index from 0 to 5, covering every entry of DrumSounds.
            string selectedSound = DrumSounds[rand.Next(DrumSounds.Length)];
            AssetLocation soundLoc = new AssetLocation($"esoterica:sounds/{selectedSound}");
            
            world.PlaySoundAt(soundLoc, pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5, null, true, 16, 1f);
        }

        private void SpawnHealingParticles(IWorldAccessor world, BlockPos pos)
        {
            Random rand = new Random();
            
            // Spawn particles above the block center where the player would be standing
            int particleCount = 8 + rand.Next(8); // 8-15 particles
            
            // Position for particles - centered above the heart block so entire burst is visible
            Vec3d blockCenter = pos.ToVec3d().Add(0.5, 1.0, 0.5);
            
            // Beating heart pulse effect
            SimpleParticleProperties pulseParticles = new SimpleParticleProperties()
            {
                MinPos = blockCenter.AddCopy(-0.4, 0.0, -0.4),
                AddPos = new Vec3d(0.8, 0.3, 0.8),
                MinVelocity = new Vec3f(-0.1f, 0.2f, -0.1f),
                AddVelocity = new Vec3f(0.2f, 0.3f, 0.2f),
                GravityEffect = -0.1f, // Slight upward float
                LifeLength = 1.5f,
                addLifeLength = 0.5f,
                MinSize = 0.3f,
                MaxSize = 0.8f,
                MinQuantity = particleCount,
                Color = ColorUtil.ToRgba(255, 255, 100, 100),
                ParticleModel = EnumParticleModel.Cube,
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.3f)
            };

            // A single burst is spawned; the size shrinks over each particle's lifetime through
            // SizeEvolve.
            world.SpawnParticles(pulseParticles);
        }
    }
}
