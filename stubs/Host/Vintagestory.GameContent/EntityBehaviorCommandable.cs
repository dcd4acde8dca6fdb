// Stand-in for the host game's API.
using Vintagestory.API.Common.Entities;

namespace Vintagestory.GameContent
{
    /// <summary>Lets an owner order a tamed creature to sit (stay) or follow.</summary>
    public class EntityBehaviorCommandable : EntityBehavior
    {
        public EntityBehaviorCommandable(Entity entity) : base(entity) { }
        /// <summary>Whether the creature was told to sit; kept in its watched attributes.</summary>
        public bool Sit
        {
            get => entity.WatchedAttributes.GetBool("commandSit");
            set => entity.WatchedAttributes.SetBool("commandSit", value);
        }
        public override string PropertyName() => "commandable";
    }
}
