// Stand-in for the host game's API.
using System.Collections.Generic;

namespace Vintagestory.API.Common.Entities
{
    /// <summary>The client side's part of an entity type.</summary>
    /// <remarks>Derives from the server's part so that either side's part can stand in one variable.</remarks>
    public class EntityClientProperties : EntityServerProperties
    {
        /// <summary>The animations the entity type lists.</summary>
        public AnimationMetaData[] Animations = new AnimationMetaData[0];
        /// <summary>The type's animations by their code.</summary>
        /// <summary>The render scale of the shape.</summary>
        public float Size = 1;
        public CompositeShape Shape;
        /// <summary>The shape loaded for this entity (null until loaded).</summary>
        public Shape LoadedShapeForEntity;
        /// <summary>The type's first texture (with its alternates).</summary>
        public Vintagestory.API.Client.CompositeTexture FirstTexture;
        /// <summary>The renderer drawing the entity on the client, if any.</summary>
        public Vintagestory.API.Client.EntityRenderer Renderer;
        /// <summary>The renderer class the type names (registered with RegisterEntityRendererClass); the client makes one per entity.</summary>
        public string RendererName;
        internal EntityClientProperties Copy() => (EntityClientProperties)MemberwiseClone();
        public Dictionary<string, AnimationMetaData> AnimationsByMetaCode = new Dictionary<string, AnimationMetaData>();
    }
}
