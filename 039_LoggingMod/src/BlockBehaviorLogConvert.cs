/*
 * Adds an axe right-click to placed upright logs that replaces the log with the mod's splitting
 * log of the same wood. The wood type is cut out of the block code path between the log-placed-
 * prefix and the -ud suffix. The server sets the block, wears the axe by one point and plays a
 * sound, while the client plays the first-person swing animation.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace LoggingMod
{
    public class BlockBehaviorLogConvert : BlockBehavior
    {
        public BlockBehaviorLogConvert(Block block) : base(block)
        {
        }

        public override bool OnBlockInteractStart(
            IWorldAccessor world,
            IPlayer byPlayer,
            BlockSelection blockSel,
            ref EnumHandling handling)
        {
            var held = byPlayer.InventoryManager.ActiveHotbarSlot;
            if (held == null || held.Itemstack?.Collectible?.Tool != EnumTool.Axe) return false;

            string logPath = block.Code.Path;
            // Only codes shaped like log-placed-<wood>-ud qualify. For log-placed-birch-ud (length
            // 19), the substring below starts at 11 with length 19 - 11 - 3 = 5, giving birch.
            if (!logPath.StartsWith("log-placed-") || !logPath.EndsWith("-ud")) return false;

            string woodType = logPath.Substring("log-placed-".Length, logPath.Length - "log-placed-".Length - "-ud".Length);
            Block splittingLog = world.GetBlock(new AssetLocation("loggingmod:splittinglog-" + woodType));
            if (splittingLog == null || splittingLog.Id == 0) return false;

            // Handling is claimed only after every check passes, so a wrong tool, an unmatched
            // code or an unregistered splitting log keeps default handling and returns false.
            handling = EnumHandling.PreventDefault;

            if (world.Side == EnumAppSide.Server)
            {
                world.BlockAccessor.SetBlock(splittingLog.Id, blockSel.Position);
                held.Itemstack.Collectible.DamageItem(world, byPlayer.Entity, held, 1);
                world.PlaySoundAt(new AssetLocation("sounds/block/wood"), blockSel.Position, 0, byPlayer, true, 16f);
            }

            (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemAttack);
            return true;
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(
            IWorldAccessor world,
            BlockSelection selection,
            IPlayer forPlayer,
            ref EnumHandling handling)
        {
            return new[]
            {
                new WorldInteraction
                {
                    ActionLangCode = "loggingmod:wi-log-convert",
                    MouseButton = EnumMouseButton.Right,
                    Itemstacks = new[] { new ItemStack(world.GetItem(new AssetLocation("game:axe-flint")), 1) }
                }
            };
        }
    }
}
