// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    /// <summary>Textures of an item shown in a container, by code, placed in the given atlas.</summary>
    public class ContainedTextureSource : ITexPositionSource
    {
        public ITextureAtlasAPI Atlas;
        public Dictionary<string, AssetLocation> Textures;
        public string SourceForErrorLogging;

        public ContainedTextureSource(ICoreClientAPI capi, ITextureAtlasAPI atlas, Dictionary<string, AssetLocation> textures, string sourceForErrorLogging)
        {
            Atlas = atlas;
            Textures = textures;
            SourceForErrorLogging = sourceForErrorLogging;
        }

        /// <summary>The named texture's place in the atlas; null for an unknown code.</summary>
        public TextureAtlasPosition this[string textureCode]
            => textureCode != null && Textures != null && Textures.TryGetValue(textureCode, out var loc) && Atlas.GetOrInsertTexture(new AssetLocationAndSource(loc), out _, out var pos) ? pos : null;
    }
}
