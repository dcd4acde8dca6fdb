// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.Common
{
    /// <summary>A texture atlas that gives each existing texture asset its own id and a position (no pixels are kept).</summary>
    public class TextureAtlasAPI : ITextureAtlasAPI
    {
        readonly IAssetManager assets;
        readonly Dictionary<AssetLocation, (int id, TextureAtlasPosition pos)> placed = new Dictionary<AssetLocation, (int, TextureAtlasPosition)>();

        public TextureAtlasAPI(IAssetManager assets) { this.assets = assets; }

        public Size2i Size { get; } = new Size2i(4096, 4096);
        public TextureAtlasPosition UnknownTexturePosition { get; } = new TextureAtlasPosition { atlasTextureId = 1 };
        public List<LoadedTexture> AtlasTextures { get; } = new List<LoadedTexture> { new LoadedTexture(null, 1, 4096, 4096) };

        public TextureAtlasPosition this[AssetLocation textureLocation] => textureLocation != null && placed.TryGetValue(new AssetLocation(textureLocation.Domain, textureLocation.Path), out var e) ? e.pos : null;
        public TextureAtlasPosition[] Positions
        {
            get
            {
                var arr = new TextureAtlasPosition[placed.Count + 1];
                foreach (var e in placed.Values) arr[e.id] = e.pos;
                return arr;
            }
        }
        public TextureAtlasPosition GetPosition(Block block, string textureName, bool returnNullWhenMissing = false)
        {
            if (block?.Textures != null && block.Textures.TryGetValue(textureName, out var ct) && GetOrInsertTexture(ct, out _, out var pos)) return pos;
            return returnNullWhenMissing ? null : UnknownTexturePosition;
        }
        /// <summary>
        /// All four colour queries return -1 here, whereas the host reads the colours from the
        /// atlas texture's pixels.
        /// </summary>
        public int GetRandomColor(int textureSubId) => -1;
        public int GetAverageColor(int textureSubId) => -1;
        public int GetRandomColor(int textureSubId, int rndIndex) => -1;
        public int GetRandomColor(TextureAtlasPosition texPos, int rndIndex = -1) => -1;
        public bool GetOrInsertTexture(CompositeTexture ct, out int textureSubId, out TextureAtlasPosition texPos, float alphaTest = 0)
        {
            if (ct.Baked == null) ct.Bake(assets);
            return GetOrInsertTexture(new AssetLocationAndSource(ct.Baked.BakedName), out textureSubId, out texPos, alphaTest);
        }

        public bool GetOrInsertTexture(AssetLocation path, out int textureSubId, out TextureAtlasPosition texPos) => GetOrInsertTexture(new AssetLocationAndSource(path), out textureSubId, out texPos);
        public bool GetOrInsertTexture(AssetLocationAndSource loc, out int textureSubId, out TextureAtlasPosition texPos, float alphaTest = 0)
        {
            var key = new AssetLocation(loc.Domain, loc.Path);
            if (!placed.TryGetValue(key, out var entry))
            {
                var file = key.Clone().WithPathPrefixOnce("textures/").WithPathAppendixOnce(".png");
                if (assets.TryGet(file) == null) { textureSubId = 0; texPos = null; return false; }
                placed[key] = entry = (placed.Count + 1, new TextureAtlasPosition { atlasTextureId = 1 });
            }
            textureSubId = entry.id;
            texPos = entry.pos;
            return true;
        }
    }
}
