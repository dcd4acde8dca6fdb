// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public class BlockSounds
    {
        public AssetLocation Walk;
    }
}
