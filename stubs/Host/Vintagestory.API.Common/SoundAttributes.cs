// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A sound to play: its location (a sound location converts to and from it).</summary>
    public struct SoundAttributes
    {
        public AssetLocation Location;
        public bool Randomize;
        /// <summary>How far the sound is heard, in blocks.</summary>
        public float Range;
        public SoundAttributes(AssetLocation location, bool randomize) { Location = location; Randomize = randomize; Range = 32; }
        public static implicit operator SoundAttributes(AssetLocation location) => new SoundAttributes { Location = location };
        public static implicit operator AssetLocation(SoundAttributes sound) => sound.Location;
    }
}
