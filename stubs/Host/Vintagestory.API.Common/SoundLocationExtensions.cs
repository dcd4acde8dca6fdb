// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>
    /// Block sounds are sound attributes in the host and AssetLocation fields here: a sound's Location is the location
    /// itself, and null for a sound that is not set (as a default sound attribute's Location is).
    /// </summary>
    public static class SoundLocationExtensions
    {
        extension(AssetLocation sound)
        {
            public AssetLocation Location => sound;
        }
    }
}
