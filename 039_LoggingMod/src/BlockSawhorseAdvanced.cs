/*
 * Advanced sawhorse that keeps the base saw handling but replaces the axe logic. It gives
 * one-for-one output when the load came from whole logs, and otherwise consumes two pieces per cut
 * for a configured bonus yield. Its bonus axe yields read the Advanced config values directly
 * instead of the LogYield and DebarkYield properties, while planks use the overridden PlankYield.
 * It hides GetLogOutput and ProduceTwoConsumeTwo so calls inside this class bind to its own
 * versions.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace LoggingMod
{
    public class BlockSawhorseAdvanced : BlockSawhorse
    {
        protected override int PlankYield => LoggingConfig.Current.AdvancedSawhorsePlankYield;
        protected override string AxeLangCode => "loggingmod:wi-sawhorseadvanced-axe";
        protected override string SawLangCode => "loggingmod:wi-sawhorseadvanced-saw";
        protected override string DebarkLangCode => "loggingmod:wi-sawhorseadvanced-debark";

        /// <summary>
        /// Hides the base static with identical behaviour, forwarding to BlockSawhorse.GetLogOutput
        /// with the same arguments.
        /// </summary>
        protected new static ItemStack GetLogOutput(IWorldAccessor world, string woodType, int quantity = 1)
        {
            return BlockSawhorse.GetLogOutput(world, woodType, quantity);
        }

        protected override bool ProcessWithTool(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, BEWorkstation be, ItemSlot toolSlot, ItemStack toolStack)
        {
            if (be.Inventory.Empty) return false;

            if (toolStack.Collectible?.Tool == EnumTool.Axe)
            {
                if (byPlayer.Entity.LeftHandItemSlot?.Itemstack?.Collectible?.Tool == EnumTool.Hammer)
                {
                    // A load that came from whole logs never gets the bonus: each hammer-and-axe
                    // action turns one piece into exactly one debarked log.
                    if (be.Inventory.LoadedFromLogs)
                    {
                        // Only one debarked log is produced here, whatever LogCount is.
                        return ProduceOne(world, byPlayer, blockSel, be, toolSlot, GetDebarkedLogOutput(world, be.Inventory.WoodType, 1), "sounds/block/wood");
                    }

                    // Check amount of rough logs loaded and yield with extra gain
                    if (be.Inventory.LogCount >= 2)
                        return ProduceTwoConsumeTwo(world, byPlayer, blockSel, be, toolSlot, GetDebarkedLogOutput(world, be.Inventory.WoodType, LoggingConfig.Current.AdvancedSawhorseDebarkYield), "sounds/block/wood");

                    // In case it has only one item
                    return ProduceOne(world, byPlayer, blockSel, be, toolSlot, GetDebarkedLogOutput(world, be.Inventory.WoodType, 1), "sounds/block/wood");
                }

                // Without the hammer, logs-sourced loads also convert one rough log per action.
                if (be.Inventory.LoadedFromLogs)
                {
                    return ProduceOne(world, byPlayer, blockSel, be, toolSlot, GetLogOutput(world, be.Inventory.WoodType, 1), "sounds/block/wood");
                }

                // Check amount of rough chopped logs and yield with extra gain
                if (be.Inventory.LogCount >= 2)
                    return ProduceTwoConsumeTwo(world, byPlayer, blockSel, be, toolSlot, GetLogOutput(world, be.Inventory.WoodType, LoggingConfig.Current.AdvancedSawhorseLogYield), "sounds/block/wood");

                // A single remaining non-log piece gives one rough log instead of the bonus
                // amount.
                return ProduceOne(world, byPlayer, blockSel, be, toolSlot, GetLogOutput(world, be.Inventory.WoodType, 1), "sounds/block/wood");
            }

            if (toolStack.Collectible?.Tool == EnumTool.Saw)
                return ProduceOne(world, byPlayer, blockSel, be, toolSlot, GetPlankOutput(world, be.Inventory.WoodType, PlankYield), "sounds/tool/saw");

            return false;
        }

        /// <summary>
        /// Unlike the base version, this triggers the swing before the side check, so the client
        /// animates and returns while the server goes on to remove two pieces, spawn one stack,
        /// damage the tool once and play the sound.
        /// </summary>
        private new static bool ProduceTwoConsumeTwo(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, BEWorkstation be, ItemSlot toolSlot, ItemStack output, string sound)
        {
            if (output == null) return false;
            (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemAttack);
            if (world.Side != EnumAppSide.Server) return true;

            be.TakeOne();
            be.TakeOne();
            be.MarkDirty(true);
            SpawnTowardPlayer(world, byPlayer, blockSel.Position, output);
            toolSlot.Itemstack?.Collectible?.DamageItem(world, byPlayer.Entity, toolSlot, 1);
            world.PlaySoundAt(new AssetLocation(sound), blockSel.Position, 0.0, byPlayer, true, 16f, 1f);
            (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemAttack);
            return true;
        }
    }
}
