// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A sound to play: its location (a sound location converts to and from it).</summary>
    public struct SoundAttributes
    {
        public AssetLocation Location;
        public static implicit operator SoundAttributes(AssetLocation location) => new SoundAttributes { Location = location };
        public static implicit operator AssetLocation(SoundAttributes sound) => sound.Location;
    }
}
