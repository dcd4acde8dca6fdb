// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>Finds loaded entities near a position (the stand-in searches the world's loaded entities).</summary>
    public class EntityPartitioning : ModSystem
    {
        /// <summary>The nearest interactable entity within radius that matches.</summary>
        public Entity GetNearestInteractableEntity(Vec3d position, double radius, ActionConsumable<Entity> matches = null)
            => api.World.GetNearestEntity(position, (float)radius, (float)radius, e => e.IsInteractable && (matches == null || matches(e)));
        ICoreAPI api;

        public override void Start(ICoreAPI api) { this.api = api; }

        public Entity GetNearestEntity(Vec3d position, double radius, ActionConsumable<Entity> matches)
            => api.World.GetNearestEntity(position, (float)radius, (float)radius, matches);

        /// <summary>Calls callback for each entity within radius of position (creatures: alive ones) until it returns false.</summary>
        public void WalkEntities(Vec3d position, double radius, ActionConsumable<Entity> callback, EnumEntitySearchType searchType = EnumEntitySearchType.Creatures)
        {
            foreach (var e in api.World.GetEntitiesAround(position, (float)radius, (float)radius, e => e.Pos.DistanceTo(position) <= radius))
            {
                if (searchType == EnumEntitySearchType.Creatures && !e.Alive) continue;
                if (!callback(e)) return;
            }
        }
    }
}
