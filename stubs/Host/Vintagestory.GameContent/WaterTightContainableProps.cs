// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>How a liquid sits in a container; read from the liquid's "waterTightContainerProps" attribute.</summary>
    public class WaterTightContainableProps
    {
        public float ItemsPerLitre = 1f;
        /// <summary>Whether a liquid container may hold it.</summary>
        public bool Containable = true;
        public Vintagestory.API.Common.AssetLocation FillSound = new Vintagestory.API.Common.AssetLocation("sounds/effect/water-fill");
        public Vintagestory.API.Common.AssetLocation PourSound = new Vintagestory.API.Common.AssetLocation("sounds/effect/water-pour");
        /// <summary>The liquid's texture inside a container.</summary>
        public Vintagestory.API.Client.CompositeTexture Texture;
        public int GlowLevel;
        /// <summary>Whether the content is drawn as a solid (opaque) fill rather than a liquid.</summary>
        public bool IsOpaque;
        /// <summary>The climate colour map that tints it, or null.</summary>
        public string ClimateColorMap;
    }
}
