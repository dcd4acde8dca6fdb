// Stand-in for the host game's API.
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;

namespace Vintagestory.GameContent
{
    /// <summary>Draws an entity from its shape, tilted by its angles (nothing is drawn in the stand-in).</summary>
    public class EntityShapeRenderer : EntityRenderer
    {
        public float nowSwivelRad;
        public float xangle, yangle, zangle;

        public EntityShapeRenderer(Entity entity, ICoreClientAPI api) : base(entity, api) { }
    }
}
