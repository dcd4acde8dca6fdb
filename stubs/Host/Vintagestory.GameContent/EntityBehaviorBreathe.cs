// Stand-in for the host game's API.
using Vintagestory.API.Common.Entities;

namespace Vintagestory.GameContent
{
    /// <summary>Lets an entity run out of air under water; the stand-in keeps its air full.</summary>
    public class EntityBehaviorBreathe : EntityBehavior
    {
        /// <summary>Whether the entity has air to breathe.</summary>
        public bool HasAir { get => entity.WatchedAttributes.GetBool("hasair", true); set => entity.WatchedAttributes.SetBool("hasair", value); }
        public EntityBehaviorBreathe(Entity entity) : base(entity) { }

        public override string PropertyName() => "breathe";
    }
}
