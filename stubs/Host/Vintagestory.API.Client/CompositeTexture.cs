// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    /// <summary>A texture reference of a shape or block type: its base image location.</summary>
    public class CompositeTexture
    {
        public AssetLocation Base;
        /// <summary>Its place in the atlas once baked.</summary>
        public BakedCompositeTexture Baked;
        public CompositeTexture() { }
        public CompositeTexture(AssetLocation Base) { this.Base = Base; }
        /// <summary>Other images the texture may show instead, picked per block position.</summary>
        public CompositeTexture[] Alternates;
        public CompositeTexture Clone() => new CompositeTexture(Base?.Clone()) { Alternates = Alternates == null ? null : System.Array.ConvertAll(Alternates, a => a.Clone()) };
        /// <summary>Replaces the placeholder (e.g. "{wood}") in the image paths with the value.</summary>
        public void FillPlaceholder(string search, string replace)
        {
            if (Base != null) Base.Path = Base.Path.Replace(search, replace);
            foreach (var alt in Alternates ?? new CompositeTexture[0]) alt.FillPlaceholder(search, replace);
        }
        /// <summary>Works out the image names the atlas will hold (Baked); the stand-in reads no pixels.</summary>
        public void Bake(IAssetManager assetManager)
        {
            Baked = new BakedCompositeTexture { BakedName = Base?.Clone() };
            if (Alternates != null)
            {
                Baked.BakedVariants = new BakedCompositeTexture[Alternates.Length + 1];
                Baked.BakedVariants[0] = new BakedCompositeTexture { BakedName = Base?.Clone() };
                for (int i = 0; i < Alternates.Length; i++) Baked.BakedVariants[i + 1] = new BakedCompositeTexture { BakedName = Alternates[i].Base?.Clone() };
            }
        }
    }
}
