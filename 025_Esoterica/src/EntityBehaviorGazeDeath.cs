/*
 * Server-side behaviour that damages its entity while an online player looks toward it from
 * nearby. Every 100 ms of world time it scans the online players. The first one found within 20
 * blocks and facing the entity triggers 5 injury damage, and Die is called directly if the health
 * behaviour then reads zero or less. Client ticks and dead entities are skipped before any work.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace Esoterica
{
    public class EntityBehaviorGazeDeath : EntityBehavior
    {
        /// <summary>
        /// World time in milliseconds of the last scan. Because it starts at 0, the first scan
        /// waits until ElapsedMilliseconds reaches 100.
        /// </summary>
        private long lastDamageCheck;
        
        public EntityBehaviorGazeDeath(Entity entity) : base(entity)
        {
        }
        
        public override string PropertyName() { return "gazedeath"; }
        
        public override void OnGameTick(float deltaTime)
        {
            if (entity.World.Side != EnumAppSide.Server) return;
            if (!entity.Alive) return;
            
            // Check gaze every 100ms
            if (entity.World.ElapsedMilliseconds - lastDamageCheck < 100) return;
            lastDamageCheck = entity.World.ElapsedMilliseconds;
            
            var server = entity.World as IServerWorldAccessor;
            if (server == null) return;
            
            bool anyoneLooking = false;
            
            foreach (IPlayer player in server.AllOnlinePlayers)
            {
                if (player?.Entity == null) continue;
                
                double distance = player.Entity.Pos.DistanceTo(entity.Pos);
                if (distance > 20) continue;
                
                Vec3f playerView = player.Entity.SidedPos.GetViewVector();
                // Direction from the player to the entity, normalised so that its dot product with
                // the view vector below measures how closely the player faces the entity.
                Vec3d toMe = ((entity.Pos.XYZ - player.Entity.Pos.XYZ)).Normalize();
                
                double dot = playerView.X * toMe.X + playerView.Y * toMe.Y + playerView.Z * toMe.Z;
                
                // For unit vectors 0.85 is the cosine of roughly 32 degrees, so a player counts as
                // looking when the entity lies inside that cone around their view direction. One
                // such player is enough, so the loop stops at the first.
                if (dot > 0.85)
                {
                    anyoneLooking = true;
                    break;
                }
            }
            
            if (anyoneLooking)
            {
                (entity.Api as ICoreServerAPI)?.Logger.Warning("[HINTER] Being watched by player!");
                
                var damageSource = new DamageSource()
                {
                    Source = EnumDamageSource.Internal,
                    Type = EnumDamageType.Injury,
                    DamageTier = 10
                };
                
                // Actually apply damage
                bool damaged = entity.ReceiveDamage(damageSource, 5);
                
                // Force check if it died
                var healthBehavior = entity.GetBehavior<EntityBehaviorHealth>();
                (entity.Api as ICoreServerAPI)?.Logger.Warning($"[HINTER GAZE] Damaged: {damaged}, Health: {healthBehavior?.Health}, Alive: {entity.Alive}");
                
                // Force die if health is 0
                if (healthBehavior != null && healthBehavior.Health <= 0)
                {
                    // Reached only when the health behaviour exists and reads zero or below after
                    // the hit. If each hit removes the full 5, an entity with 20 health dies on
                    // the fourth scan, about 0.4 s of steady gaze.
                    entity.Die(EnumDespawnReason.Death, damageSource);
                    (entity.Api as ICoreServerAPI)?.Logger.Warning("[HINTER GAZE] Forced Die() call");
                }
            }
        }
    }
}
