/*
 * Makes the knife apply two damage-over-time effects on each server-side hit: a bleed and a weaker
 * poison. Each effect runs as a chain of 500 ms one-shot callbacks. The pending callback id and
 * the remaining tick count live in the target's watched attributes, so a new hit unregisters the
 * running chain and restarts the count instead of stacking a second chain. The hit itself and each
 * bleed tick spray blood particles from the top quarter of the target's selection box, all from
 * one shared particle template.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace Esoterica
{
    public class ItemBieddesBlade : ItemKnife
    {
        /// <summary>
        /// A single template used for every spawn; SpawnBloodParticles rewrites its position fields
        /// before each use.
        /// </summary>
        private static SimpleParticleProperties bloodParticles;

        static ItemBieddesBlade()
        {
            bloodParticles = new SimpleParticleProperties(
                2f, 5f,
                ColorUtil.ToRgba(255, 139, 0, 0), // dark red blood
                new Vec3d(),
                new Vec3d(),
                new Vec3f(-0.05f, -0.2f, -0.05f),
                new Vec3f(0.05f, -0.1f, 0.05f),
                1.5f,
                0.5f,
                0.15f,
                0.3f,
                EnumParticleModel.Quad
            );
            bloodParticles.ShouldDieInLiquid = true;
            // Opacity falls linearly over each particle's life, so the drops fade out.
            bloodParticles.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -170);
        }
        
        public override void OnHeldAttackStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandHandling handling)
        {
            // Normal attack - no right-click functionality
            base.OnHeldAttackStart(slot, byEntity, blockSel, entitySel, ref handling);
        }
        
        public override void OnAttackingWith(IWorldAccessor world, Entity byEntity, Entity attackedEntity, ItemSlot itemslot)
        {
            base.OnAttackingWith(world, byEntity, attackedEntity, itemslot);
            
            // Effects and particles start only on the server; on the client the method returns
            // after the base call.
            if (world.Side != EnumAppSide.Server || attackedEntity == null) return;
            
            ApplyBleedingEffect(attackedEntity, 15f);
            ApplyPoisonEffect(attackedEntity, 10f);
            SpawnBloodParticles(attackedEntity);
        }
        
        /// <summary>
        /// A 15 s duration becomes 30 ticks of 0.5 damage every 500 ms, 15 damage in all. Entities
        /// without a health behavior are skipped.
        /// </summary>
        private void ApplyBleedingEffect(Entity entity, float duration)
        {
            var behavior = entity.GetBehavior<EntityBehaviorHealth>();
            if (behavior == null) return;

            var existingCallback = entity.WatchedAttributes.GetLong("biedde_bleeding", 0);
            // A running bleed is cancelled here and its count is overwritten below, so repeated
            // hits reset the bleed to full length instead of adding to it.
            if (existingCallback != 0) api.Event.UnregisterCallback(existingCallback);
            
            float damagePerTick = 0.5f;
            int ticksRemaining = (int)(duration * 2);
            
            long callbackId = api.Event.RegisterCallback(dt => BleedingTick(entity, damagePerTick, ticksRemaining), 500);
            entity.WatchedAttributes.SetLong("biedde_bleeding", callbackId);
            entity.WatchedAttributes.SetInt("biedde_bleeding_ticks", ticksRemaining);
        }
        
        /// <summary>
        /// Reads the count from the watched attribute, deals one tick of damage and writes the
        /// decremented count. It then either schedules the next tick or removes both attributes. A
        /// dead entity, or a count already at zero, ends the chain without rescheduling.
        /// </summary>
        private void BleedingTick(Entity entity, float damage, int ticksRemaining)
        {
            if (entity == null || !entity.Alive) return;
            
            int currentTicks = entity.WatchedAttributes.GetInt("biedde_bleeding_ticks", 0);
            if (currentTicks <= 0) return;
            
            entity.ReceiveDamage(new DamageSource()
            {
                Source = EnumDamageSource.Internal,
                Type = EnumDamageType.Injury,
                DamageTier = 0
            }, damage);
            
            SpawnBloodParticles(entity);
            // Prefix decrement: a count of 1 deals its damage, stores 0 and falls into the cleanup
            // branch.
            entity.WatchedAttributes.SetInt("biedde_bleeding_ticks", --currentTicks);
            
            if (currentTicks > 0)
            {
                int remainingTicks = currentTicks;
                // The new id replaces the old one, so a later hit unregisters this pending tick.
                long callbackId = api.Event.RegisterCallback(dt => BleedingTick(entity, damage, remainingTicks), 500);
                entity.WatchedAttributes.SetLong("biedde_bleeding", callbackId);
            }
            else
            {
                entity.WatchedAttributes.RemoveAttribute("biedde_bleeding");
                entity.WatchedAttributes.RemoveAttribute("biedde_bleeding_ticks");
            }
        }
        
        /// <summary>
        /// Same scheme as the bleed, with 0.25 damage per tick and no particles: 10 s gives 20
        /// ticks and 5 damage in all.
        /// </summary>
        private void ApplyPoisonEffect(Entity entity, float duration)
        {
            var behavior = entity.GetBehavior<EntityBehaviorHealth>();
            if (behavior == null) return;

            var existingCallback = entity.WatchedAttributes.GetLong("biedde_poison", 0);
            if (existingCallback != 0) api.Event.UnregisterCallback(existingCallback);
            
            float damagePerTick = 0.25f;
            int ticksRemaining = (int)(duration * 2);
            
            long callbackId = api.Event.RegisterCallback(dt => PoisonTick(entity, damagePerTick, ticksRemaining), 500);
            entity.WatchedAttributes.SetLong("biedde_poison", callbackId);
            entity.WatchedAttributes.SetInt("biedde_poison_ticks", ticksRemaining);
        }
        
        private void PoisonTick(Entity entity, float damage, int ticksRemaining)
        {
            if (entity == null || !entity.Alive) return;
            
            int currentTicks = entity.WatchedAttributes.GetInt("biedde_poison_ticks", 0);
            if (currentTicks <= 0) return;
            
            entity.ReceiveDamage(new DamageSource()
            {
                Source = EnumDamageSource.Internal,
                Type = EnumDamageType.Poison,
                DamageTier = 0
            }, damage);
            
            entity.WatchedAttributes.SetInt("biedde_poison_ticks", --currentTicks);
            
            if (currentTicks > 0)
            {
                int remainingTicks = currentTicks;
                long callbackId = api.Event.RegisterCallback(dt => PoisonTick(entity, damage, remainingTicks), 500);
                entity.WatchedAttributes.SetLong("biedde_poison", callbackId);
            }
            else
            {
                entity.WatchedAttributes.RemoveAttribute("biedde_poison");
                entity.WatchedAttributes.RemoveAttribute("biedde_poison_ticks");
            }
        }
        
        /// <summary>
        /// Particles start anywhere in a box spanning the selection box's full width and depth and
        /// its top quarter. With Y1 = 0 and YSize = 2, that runs from 1.5 to 2.0 blocks above the
        /// entity's position.
        /// </summary>
        private void SpawnBloodParticles(Entity entity)
        {
            bloodParticles.MinPos = entity.SidedPos.XYZ.Add(entity.SelectionBox.X1, entity.SelectionBox.Y1 + entity.SelectionBox.YSize * 0.75, entity.SelectionBox.Z1);
            bloodParticles.AddPos = new Vec3d(entity.SelectionBox.XSize, entity.SelectionBox.YSize * 0.25, entity.SelectionBox.ZSize);
            api.World.SpawnParticles(bloodParticles);
        }
    }
}
