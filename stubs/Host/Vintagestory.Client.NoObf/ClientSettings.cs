// Stand-in for the host game's API.
namespace Vintagestory.Client.NoObf
{
    /// <summary>The client's settings that parts read.</summary>
    public class ClientSettings : Vintagestory.Common.SettingsBase
    {
        public static ClientSettings Inst { get; } = new ClientSettings();

        ClientSettings()
        {
            IntSettings["maxTextureAtlasWidth"] = 4096;
            IntSettings["maxTextureAtlasHeight"] = 4096;
        }

        /// <summary>How far the client sees, in blocks.</summary>
        public static int ViewDistance { get; set; } = 256;
        public static int MaxTextureAtlasWidth => Inst.GetIntSetting("maxTextureAtlasWidth");
        public static int MaxTextureAtlasHeight => Inst.GetIntSetting("maxTextureAtlasHeight");
    }
}
