// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>What a frame buffer to create is made of: its name, size and attached textures.</summary>
    public class FramebufferAttrs
    {
        public string Name;
        public int Width;
        public int Height;
        public FramebufferAttrsAttachment[] Attachments;
        public FramebufferAttrs(string name, int width, int height) { Name = name; Width = width; Height = height; }
    }

    public class FramebufferAttrsAttachment
    {
        public EnumFramebufferAttachment AttachmentType;
        public RawTexture Texture;
    }

    public enum EnumFramebufferAttachment { ColorAttachment0, DepthAttachment }

    /// <summary>The host's own frame buffers, as indices into IRenderAPI.FrameBuffers.</summary>
    public enum EnumFrameBuffer { Primary, Transparent }
}
