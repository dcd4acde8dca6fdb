// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
namespace Vintagestory.GameContent
{
    /// <summary>Lighting the selected block with a held fire starter: it asks the block (or its entity) while the use lasts and lights it when it says IgniteNow.</summary>
    internal static class IgniteHelper
    {
        public static IIgnitable Target(EntityAgent byEntity, BlockSelection blockSel)
        {
            if (blockSel == null || byEntity?.World == null) return null;
            var ba = byEntity.World.BlockAccessor;
            return ba.GetBlockEntity(blockSel.Position) as IIgnitable ?? ba.GetBlock(blockSel.Position) as IIgnitable;
        }

        public static bool Start(EntityAgent byEntity, BlockSelection blockSel)
        {
            var target = Target(byEntity, blockSel);
            if (target == null) return false;
            var state = target.OnTryIgniteBlock(byEntity, blockSel.Position, 0);
            return state == EnumIgniteState.Ignitable || state == EnumIgniteState.IgniteNow || state == EnumIgniteState.NotIgnitablePreventDefault;
        }

        public static bool Step(float secondsUsed, EntityAgent byEntity, BlockSelection blockSel)
        {
            var target = Target(byEntity, blockSel);
            if (target == null) return false;
            var state = target.OnTryIgniteBlock(byEntity, blockSel.Position, secondsUsed);
            if (state == EnumIgniteState.IgniteNow)
            {
                EnumHandling handling = EnumHandling.PassThrough;
                target.OnTryIgniteBlockOver(byEntity, blockSel.Position, secondsUsed, ref handling);
                return false;
            }
            return state == EnumIgniteState.Ignitable;
        }
    }
}
