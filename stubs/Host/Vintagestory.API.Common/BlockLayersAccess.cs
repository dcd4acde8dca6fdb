// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public static class BlockLayersAccess
    {
        public const int Default = 0;
        public const int Solid = 1;
        public const int SolidBlocks = 1;
        public const int Fluid = 2;
        public const int FluidOrSolid = 3;
        public const int MostSolid = 4;
    }
}
