// Stand-in for the host game's API.
namespace Vintagestory.API.Datastructures
{
    /// <summary>One flag per block face, indexed by BlockFacing.Index.</summary>
    public struct SmallBoolArray
    {
        public const int OnAllSides = 0x3F;
        int bits;
        public SmallBoolArray(int bits) { this.bits = bits; }
        /// <summary>All six sides are set.</summary>
        public bool All => (bits & OnAllSides) == OnAllSides;
        public bool this[int index]
        {
            get => (bits & (1 << index)) != 0;
            set { if (value) bits |= 1 << index; else bits &= ~(1 << index); }
        }
    }
}
