// Stand-in for the host game's API.
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>
    /// Lets an animal breed. Its state is the watched tree "multiply": "totalDaysLastBirth", "totalDaysCooldownUntil"
    /// and "isPregnant"; after a birth it waits MultiplyCooldownDaysMax days at most before it may mate again.
    /// </summary>
    public class EntityBehaviorMultiply : EntityBehavior
    {
        public double MultiplyCooldownDaysMax = 6;

        public EntityBehaviorMultiply(Entity entity) : base(entity) { }

        public override string PropertyName() => "multiply";

        ITreeAttribute MultiplyTree => entity.WatchedAttributes.GetTreeAttribute("multiply");

        public bool IsPregnant => MultiplyTree?.GetBool("isPregnant") ?? false;

        public override void Initialize(EntityProperties properties, JsonObject attributes)
        {
            base.Initialize(properties, attributes);
            MultiplyCooldownDaysMax = attributes?["multiplyCooldownDaysMax"].AsDouble(MultiplyCooldownDaysMax) ?? MultiplyCooldownDaysMax;
            if (MultiplyTree == null) entity.WatchedAttributes.SetAttribute("multiply", new TreeAttribute());
        }
    }
}
