// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>How a liquid sits in a container; read from the liquid's "waterTightContainerProps" attribute.</summary>
    public class WaterTightContainableProps
    {
        public float ItemsPerLitre = 1f;
        /// <summary>The liquid's texture inside a container.</summary>
        public Vintagestory.API.Client.CompositeTexture Texture;
        public int GlowLevel;
    }
}
