// Replaces the Alchemy plug-in (not served): the entity behaviour holding active potion effects.
using System.Collections.Generic;
using Vintagestory.API.Common.Entities;

namespace Alchemy.Behavior
{
    public class EntityBehaviorPotionEffect : EntityBehavior
    {
        /// <summary>Active effects: effect code to its strength.</summary>
        public readonly Dictionary<string, float> Effects = new Dictionary<string, float>();

        public EntityBehaviorPotionEffect(Entity entity) : base(entity) { }

        public override string PropertyName() => "potionEffects";
    }
}
