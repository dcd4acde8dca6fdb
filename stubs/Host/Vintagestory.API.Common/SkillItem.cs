// Stand-in for the host game's API.
using Vintagestory.API.Client;

namespace Vintagestory.API.Common
{
    /// <summary>One choice of a tool mode (or skill) menu: code, name and icon.</summary>
    public class SkillItem
    {
        public AssetLocation Code;
        public string Name;
        public bool Linebreak;
        public LoadedTexture Texture;
        public bool TexturePremultipliedAlpha = true;

        /// <summary>Uses the texture as the icon.</summary>
        public SkillItem WithIcon(ICoreClientAPI capi, LoadedTexture texture)
        {
            Texture = texture;
            return this;
        }
    }
}
