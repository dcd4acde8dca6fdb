// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>How an item is about to be drawn; the stand-in draws nothing, so it carries only the mesh a collectible may swap in.</summary>
    public class ItemRenderInfo
    {
        public MultiTextureMeshRef ModelRef;
        public Vintagestory.API.Common.ModelTransform Transform;
        public float AlphaTest;
        public float DamageEffect;
        public float OverlayOpacity;
        public LoadedTexture OverlayTexture;
        public Vintagestory.API.MathTools.Size2i TextureSize;
        public bool NormalShaded = true;
        public bool CullFaces = true;
    }
}
