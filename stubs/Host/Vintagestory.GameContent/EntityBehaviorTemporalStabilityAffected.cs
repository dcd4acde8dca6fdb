// Stand-in for the host game's API.
using Vintagestory.API.Common.Entities;

namespace Vintagestory.GameContent
{
    /// <summary>The entity's own temporal stability, 0..1, kept in its watched attributes (1 when never set).</summary>
    public class EntityBehaviorTemporalStabilityAffected : EntityBehavior
    {
        /// <summary>Added to the stability the entity senses; and how fast its own stability follows.</summary>
        public double stabilityOffset;
        public double TempStabChangeVelocity;
        public EntityBehaviorTemporalStabilityAffected(Entity entity) : base(entity) { }

        public double OwnStability
        {
            get => entity.WatchedAttributes.GetDouble("temporalStability", 1);
            set => entity.WatchedAttributes.SetDouble("temporalStability", value);
        }

        public override string PropertyName() => "temporalstability";
    }
}
