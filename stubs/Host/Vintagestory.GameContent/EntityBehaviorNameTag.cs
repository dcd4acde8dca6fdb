// Stand-in for the host game's API.
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>The name shown above an entity, kept in its watched "nametag" tree.</summary>
    public class EntityBehaviorNameTag : EntityBehavior
    {
        public EntityBehaviorNameTag(Entity entity) : base(entity) { }

        public string DisplayName => entity.WatchedAttributes.GetTreeAttribute("nametag")?.GetString("name");

        public void SetName(string playername)
        {
            var tree = entity.WatchedAttributes.GetTreeAttribute("nametag");
            if (tree == null) entity.WatchedAttributes["nametag"] = tree = new TreeAttribute();
            tree.SetString("name", playername);
            entity.WatchedAttributes.MarkPathDirty("nametag");
        }

        public override string PropertyName() => "nametag";
    }
}
