// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    /// <summary>A shape's textures by code; looking one up hands out its atlas position (one per code, kept), or null for an unknown code.</summary>
    public class ShapeTextureSource : ITexPositionSource
    {
        public Dictionary<string, CompositeTexture> textures = new Dictionary<string, CompositeTexture>();
        readonly Dictionary<string, TextureAtlasPosition> positions = new Dictionary<string, TextureAtlasPosition>();

        public ShapeTextureSource() { }
        /// <summary>The textures the shape names (shapeSourceForLogging names it in warnings).</summary>
        public ShapeTextureSource(ICoreClientAPI capi, Shape shape, string shapeSourceForLogging)
        {
            if (shape?.Textures == null) return;
            foreach (var pair in shape.Textures) textures[pair.Key] = new CompositeTexture(pair.Value);
        }

        public TextureAtlasPosition this[string textureCode]
        {
            get
            {
                if (textureCode == null || !textures.ContainsKey(textureCode)) return null;
                if (!positions.TryGetValue(textureCode, out var pos)) positions[textureCode] = pos = new TextureAtlasPosition();
                return pos;
            }
        }
    }
}
