/*
 * Maps a shape's texture codes to positions in the client's block texture atlas, so the shape's
 * textures can be looked up by code.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
namespace IndustrialStory
{
    public class ShapeTextureSource : ITexPositionSource
    {
        private ICoreClientAPI capi;
        private Shape shape;
        public ShapeTextureSource(ICoreClientAPI capi, Shape shape)
        {
            this.capi = capi;
            this.shape = shape;
        }
        /// <summary>
        /// Reports the block atlas size, the same atlas the indexer reads positions from.
        /// </summary>
        public Vintagestory.API.MathTools.Size2i AtlasSize {
            get { return capi.BlockTextureAtlas.Size; }
        }
        public TextureAtlasPosition this[string textureCode]
        {
            get {

                AssetLocation textureLocation;
                // A code missing from the shape's Textures map falls back to the atlas's
                // unknown-texture position.
                if (shape.Textures.TryGetValue(textureCode, out textureLocation))
                {
                    return capi.BlockTextureAtlas[textureLocation];
                }
                return capi.BlockTextureAtlas.UnknownTexturePosition;
            }
        }
    }
}
