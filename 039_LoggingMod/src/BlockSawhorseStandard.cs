/*
 * Standard sawhorse that reads its log, debark and plank yields from the Standard config values
 * and replaces two help labels, inheriting the axe label. Its axe handling drops the base rule
 * that gives a single debarked log when only one piece is loaded.
 */
using Vintagestory.API.Common;

namespace LoggingMod
{
    public class BlockSawhorseStandard : BlockSawhorse
    {
        protected override int LogYield => LoggingConfig.Current.StandardSawhorseLogYield;
        protected override int DebarkYield => LoggingConfig.Current.StandardSawhorseDebarkYield;
        protected override int PlankYield => LoggingConfig.Current.StandardSawhorsePlankYield;
        protected override string SawLangCode => "loggingmod:wi-sawhorsestandard-saw";
        protected override string DebarkLangCode => "loggingmod:wi-sawhorsestandard-debark";

        protected override bool ProcessWithTool(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, BEWorkstation be, ItemSlot toolSlot, ItemStack toolStack)
        {
            if (be.Inventory.Empty) return false;

            if (toolStack.Collectible?.Tool == EnumTool.Axe)
            {
                // With a hammer in the left hand, every action gives DebarkYield debarked logs for
                // one consumed piece, even when only one piece remains.
                if (byPlayer.Entity.LeftHandItemSlot?.Itemstack?.Collectible?.Tool == EnumTool.Hammer)
                    return ProduceOne(world, byPlayer, blockSel, be, toolSlot, GetDebarkedLogOutput(world, be.Inventory.WoodType, DebarkYield), "sounds/block/wood");
                return ProduceOne(world, byPlayer, blockSel, be, toolSlot, GetLogOutput(world, be.Inventory.WoodType, LogYield), "sounds/block/wood");
            }

            if (toolStack.Collectible?.Tool == EnumTool.Saw)
                return ProduceOne(world, byPlayer, blockSel, be, toolSlot, GetPlankOutput(world, be.Inventory.WoodType, PlankYield), "sounds/tool/saw");

            return false;
        }
    }
}
