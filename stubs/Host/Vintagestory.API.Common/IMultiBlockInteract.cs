// Stand-in for the host game's API.
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;
namespace Vintagestory.API.Common
{
    /// <summary>A block that handles interaction with its multiblock filler cells.</summary>
    public interface IMultiBlockInteract
    {
        bool MBDoPartialSelection(IWorldAccessor world, BlockPos pos, Vec3i offset);
        bool MBOnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, Vec3i offset);
        bool MBOnBlockInteractStep(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, Vec3i offset);
        void MBOnBlockInteractStop(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, Vec3i offset);
        bool MBOnBlockInteractCancel(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, EnumItemUseCancelReason cancelReason, Vec3i offset);
        ItemStack MBOnPickBlock(IWorldAccessor world, BlockPos pos, Vec3i offset);
        WorldInteraction[] MBGetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection blockSel, IPlayer forPlayer, Vec3i offset);
        BlockSounds MBGetSounds(IBlockAccessor blockAccessor, BlockSelection blockSel, ItemStack stack, Vec3i offset);
    }
}
