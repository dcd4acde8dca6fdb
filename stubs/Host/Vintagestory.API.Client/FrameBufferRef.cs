// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>An off-screen frame buffer: its size and the ids of its textures.</summary>
    public class FrameBufferRef
    {
        public int FboId;
        public int Width;
        public int Height;
        public int[] ColorTextureIds = new int[0];
        public int DepthTextureId;
    }
}
