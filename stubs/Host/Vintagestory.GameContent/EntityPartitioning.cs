// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>Finds loaded entities near a position (the stand-in searches the world's loaded entities).</summary>
    public class EntityPartitioning : ModSystem
    {
        ICoreAPI api;

        public override void Start(ICoreAPI api) { this.api = api; }

        public Entity GetNearestEntity(Vec3d position, double radius, ActionConsumable<Entity> matches)
            => api.World.GetNearestEntity(position, (float)radius, (float)radius, matches);
    }
}
