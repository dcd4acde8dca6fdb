// Stand-in for the host game's API.
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;
namespace Vintagestory.API.Common
{
    /// <summary>A block that handles the breaking of its multiblock filler cells (offsetInv leads from the cell to the main block).</summary>
    public interface IMultiBlockBlockBreaking
    {
        float MBOnGettingBroken(IPlayer player, BlockSelection blockSel, ItemSlot itemslot, float remainingResistance, float dt, int counter, Vec3i offsetInv);
        void MBOnBlockBroken(IWorldAccessor world, BlockPos pos, Vec3i offsetInv, IPlayer byPlayer, float dropQuantityMultiplier = 1);
        int MBGetRandomColor(ICoreClientAPI capi, BlockPos pos, BlockFacing facing, int rndIndex, Vec3i offsetInv);
        int MBGetColorWithoutTint(ICoreClientAPI capi, BlockPos pos, Vec3i offsetInv);
    }
}
