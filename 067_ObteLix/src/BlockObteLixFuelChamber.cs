using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace ObteLix
{
    /// <summary>
    /// The fuel chamber block: right click opens the chamber's fuel dialog, and a firestarter
    /// lights the fuel inside it.
    /// </summary>
    public class BlockObteLixFuelChamber : Block, IIgnitable
    {
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            // A player without use rights on the land claim cannot use the chamber.
            if (blockSel != null && !world.Claims.TryAccess(byPlayer, blockSel.Position, EnumBlockAccessFlags.Use))
                return false;

            if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityObteLixHeatsource be)
                return be.OnPlayerRightClick(byPlayer, blockSel);

            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        EnumIgniteState IIgnitable.OnTryIgniteStack(EntityAgent byEntity, BlockPos pos, ItemSlot slot, float secondsIgniting)
            => EnumIgniteState.NotIgnitable;

        /// <summary>Only a chamber with fuel that is not burning yet can be lit; it lights after 3 seconds.</summary>
        public EnumIgniteState OnTryIgniteBlock(EntityAgent byEntity, BlockPos pos, float secondsIgniting)
        {
            if (byEntity.World.BlockAccessor.GetBlockEntity(pos) is not BlockEntityObteLixHeatsource be
                || be.IsBurning || be.fuelSlot.Empty)
                return EnumIgniteState.NotIgnitablePreventDefault;

            return secondsIgniting > 3 ? EnumIgniteState.IgniteNow : EnumIgniteState.Ignitable;
        }

        public void OnTryIgniteBlockOver(EntityAgent byEntity, BlockPos pos, float secondsIgniting, ref EnumHandling handling)
        {
            if (byEntity.World.BlockAccessor.GetBlockEntity(pos) is not BlockEntityObteLixHeatsource be) return;

            // The firepit logic lights the next piece of fuel on its next tick.
            handling = EnumHandling.PreventDefault;
            be.canIgniteFuel = true;
            be.MarkDirty(true);
        }
    }
}
