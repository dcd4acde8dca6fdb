// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public class BlockSounds
    {
        public AssetLocation Walk;
        public AssetLocation Place;
        public AssetLocation Break;
        public AssetLocation Hit;
        public virtual AssetLocation GetBreakSound(IPlayer player) => Break;
        public BlockSounds Clone() => (BlockSounds)MemberwiseClone();
    }
}
