/*
 * On the server, each tick lowers the temporal stability of living players inside a flat cylinder
 * around the entity, more strongly near its axis. Initialize reads radius, strength, multiplier
 * and verticalScale from the type attributes. OnGameTick first fetches players within a box, then
 * filters them by horizontal distance and by a vertical tolerance of radius × verticalScale.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace SyreraBehaviors
{
    public class BehaviorInstabilityField : EntityBehavior
    {
        public override string PropertyName() { return NAME; }

        public static string NAME = "instabilityfield";

        float radius = 5f;
        float strengthPerSecond = 0.8f;
        float multiplier = 2f;
        float verticalScale = 0.1f;

        public BehaviorInstabilityField(Entity entity) : base(entity)
        {
        }

        public override void Initialize(EntityProperties properties, JsonObject typeAttributes)
        {
            base.Initialize(properties, typeAttributes);

            radius = typeAttributes["radius"].AsFloat(radius);
            strengthPerSecond = typeAttributes["strength"].AsFloat(strengthPerSecond);
            multiplier = typeAttributes["multiplier"].AsFloat(multiplier);
            verticalScale = typeAttributes["verticalScale"].AsFloat(verticalScale);
        }

        public override void OnGameTick(float dt)
        {
            if (entity.World.Side != EnumAppSide.Server || !entity.Alive)
                return;

            Vec3d pos = entity.Pos.XYZ;

            // This is a coarse box query; the exact cylinder checks follow in the loop.
            IPlayer[] nearbyPlayers = entity.World.GetPlayersAround(
                pos,
                radius,
                radius
            );

            if (nearbyPlayers == null || nearbyPlayers.Length == 0)
                return;

            // With the defaults this is 5 × 0.1 = 0.5 blocks above or below the entity.
            double verticalTolerance = radius * verticalScale;

            foreach (IPlayer p in nearbyPlayers)
            {
                EntityPlayer player = p.Entity;
                if (player == null || !player.Alive)
                    continue;

                // Players without this behavior cannot lose stability and are skipped.
                EntityBehaviorTemporalStabilityAffected stab =
                    player.GetBehavior<EntityBehaviorTemporalStabilityAffected>();

                if (stab == null)
                    continue;


                double dx = player.Pos.X - pos.X;
                double dz = player.Pos.Z - pos.Z;
                // Distance is measured on the X/Z plane only; height is checked separately.
                double horizontalDist = System.Math.Sqrt(dx * dx + dz * dz);

                if (horizontalDist > radius)
                    continue;

                double dy = System.Math.Abs(player.Pos.Y - pos.Y);
                if (dy > verticalTolerance)
                    continue;

                // closeness ranges from 1.0 at center to 0 at edge
                double closeness = 1.0 - (horizontalDist / radius);

                // scaled multiplier based on closeness
                double scaledMultiplier =
                    strengthPerSecond *
                    (1.0 + (closeness * (multiplier - 1.0))) *
                    dt;

                // increase instability
                stab.OwnStability -= scaledMultiplier;
            }
        }
    }
}
