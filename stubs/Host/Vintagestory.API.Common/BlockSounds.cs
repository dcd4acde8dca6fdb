// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A block's sounds; a sound not set is null, and its Location (SoundLocationExtensions) reads as null.</summary>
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
