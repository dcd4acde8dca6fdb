/*
 * Drains a player's temporal stability by a set total amount, spread evenly over a set duration.
 * Initialize only supplies default amounts; nothing drains until ApplyDebuff arms the behavior,
 * resets its elapsed time and copies the state into watched attributes. Each server tick then
 * subtracts the per-second share times dt from OwnStability, clamped to 0 to 1, until the duration
 * runs out or the entity lacks the stability behavior.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Client;
using Vintagestory.API.Config;
using Vintagestory.GameContent;

namespace SyreraBehaviors
{
    public class BehaviorTemporalInstabilityDebuff : EntityBehavior
    {
        public static string NAME = "temporalInstabilityDebuff";
        public override string PropertyName()
        {
            return NAME;
        }

        private float totalStabilityLoss;
        private float durationSeconds;
        private float elapsedTime;
        private bool isActive;

        public BehaviorTemporalInstabilityDebuff(Entity entity) : base(entity)
        {
        }

        public override void Initialize(EntityProperties properties, JsonObject attributes)
        {
            base.Initialize(properties, attributes);
            // Fallback values in case no attributes are passed
            totalStabilityLoss = attributes["totalStabilityLoss"].AsFloat(0.1f);
            durationSeconds = attributes["durationSeconds"].AsFloat(10f);
        }

        public void ApplyDebuff(float totalLoss, float duration)
        {

            // Non-player entities are ignored and keep their previous state.
            if (!(entity is EntityPlayer)) return;
            totalStabilityLoss = totalLoss;
            durationSeconds = duration;
            elapsedTime = 0f;
            isActive = true;

            // Watched attributes are synced to clients, so these copies let client code see the
            // debuff's progress.
            entity.WatchedAttributes.SetFloat("temporalDebuffTotalLoss", totalStabilityLoss);
            entity.WatchedAttributes.SetFloat("temporalDebuffDuration", durationSeconds);
            entity.WatchedAttributes.SetFloat("temporalDebuffElapsed", 0);
            entity.WatchedAttributes.SetBool("temporalDebuffActive", true);
        }

        public override void OnGameTick(float dt)
        {
            // Only run on server
            if (entity.World.Side != EnumAppSide.Server || !isActive || !entity.Alive) return;

            elapsedTime += dt;
            entity.WatchedAttributes.SetFloat("temporalDebuffElapsed", elapsedTime);

            // The end check runs before any loss, so the tick that reaches the duration drains
            // nothing. A duration of zero or less ends on the first tick, before the division
            // below.
            if (elapsedTime >= durationSeconds)
            {
                isActive = false;
                entity.WatchedAttributes.SetBool("temporalDebuffActive", false);
                return;
            }

            // Apply gradual stability loss
            var stabilityBehavior = entity.GetBehavior<EntityBehaviorTemporalStabilityAffected>();
            if (stabilityBehavior == null)
            {
                isActive = false;
                entity.WatchedAttributes.SetBool("temporalDebuffActive", false);
                return;
            }

            // For example, 0.1 over 10 seconds is 0.01 per second, and a 0.05-second tick removes
            // 0.0005.
            float stabilityLossPerSecond = totalStabilityLoss / durationSeconds;
            float loss = stabilityLossPerSecond * dt;

            // Directly modify OwnStability
            stabilityBehavior.OwnStability = GameMath.Clamp(
                stabilityBehavior.OwnStability - loss,
                0.0,   // minStability
                1.0    // maxStability
            );
        }
    }
}
