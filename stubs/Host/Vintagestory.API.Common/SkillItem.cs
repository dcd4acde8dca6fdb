// Stand-in for the host game's API.
using Vintagestory.API.Client;

namespace Vintagestory.API.Common
{
    /// <summary>One choice of a tool mode (or skill) menu: code, name and icon.</summary>
    public delegate void DrawSkillIconDelegate(Cairo.Context cr, int x, int y, float w, float h, double[] rgba);

    public class SkillItem
    {
        public AssetLocation Code;
        public string Name;
        /// <summary>The tooltip text under the name.</summary>
        public string Description;
        /// <summary>Draws the icon itself each frame instead of the texture (client).</summary>
        public RenderSkillItemDelegate RenderHandler;
        public bool Linebreak;
        public LoadedTexture Texture;
        public bool TexturePremultipliedAlpha = true;

        /// <summary>Draws the icon with the handler on a 48x48 surface.</summary>
        public SkillItem WithIcon(ICoreClientAPI capi, DrawSkillIconDelegate onDrawIcon)
        {
            using (var surface = new Cairo.ImageSurface(Cairo.Format.Argb32, 48, 48))
            using (var ctx = new Cairo.Context(surface)) onDrawIcon(ctx, 0, 0, 48, 48, new double[] { 1, 1, 1, 1 });
            Texture = new LoadedTexture(capi, 0, 48, 48);
            return this;
        }

        public void Dispose() => Texture?.Dispose();

        /// <summary>Uses the texture as the icon.</summary>
        public SkillItem WithIcon(ICoreClientAPI capi, LoadedTexture texture)
        {
            Texture = texture;
            return this;
        }
    }

    /// <summary>Draws a skill item's icon at a screen position.</summary>
    public delegate void RenderSkillItemDelegate(AssetLocation code, float dt, double atPosX, double atPosY);
}
