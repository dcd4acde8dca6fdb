// Stand-in for the host game's API.
using Vintagestory.API.Common.Entities;

namespace Vintagestory.GameContent
{
    /// <summary>Seats on a creature or boat that carries its passengers.</summary>
    public class EntityBehaviorCreatureCarrier : EntityBehaviorSeatable
    {
        public EntityBehaviorCreatureCarrier(Entity entity) : base(entity) { }

        public override string PropertyName() => "creaturecarrier";
    }
}
