/*
 * Adapts the base fruiting bush block entity behavior for tea bushes. Each override first resolves
 * the bush block behavior reference from the block, then defers to the base logic. When the bush
 * is ripe, the block info written by the base class is rewritten so the fruit wording reads as tea
 * leaves.
 */
using System;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.GameContent;

namespace CoffeeMod
{
    public class BEBehaviorTeaFruitingBush : BEBehaviorFruitingBush
    {
        public BEBehaviorTeaFruitingBush(BlockEntity blockentity) : base(blockentity)
        {
        }

        public override double GetHoursForNextStage()
        {
            EnsureBushBehavior();
            // Until the block behavior can be resolved, growth falls back to a fixed 24 hours per
            // stage instead of using the base calculation.
            return bhBush == null ? 24.0 : base.GetHoursForNextStage();
        }

        public override void OnBlockPlaced(ItemStack byItemStack = null)
        {
            EnsureBushBehavior();
            base.OnBlockPlaced(byItemStack);
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            EnsureBushBehavior();

            // Records where the base text begins, so only the text appended by the base call is
            // rewritten and earlier lines from other behaviors stay untouched.
            int length = dsc.Length;
            base.GetBlockInfo(forPlayer, dsc);

            if (BState.Growthstate != EnumFruitingBushGrowthState.Ripe)
            {
                return;
            }

            string info = dsc.ToString(length, dsc.Length - length);
            string originalFreshFruit = Lang.Get("Fresh fruit for about {0:0.#} days.", new object[]
            {
                BState.TransitionHoursLeft / Api.World.Calendar.HoursPerDay
            });
            string freshTeaLeaves = Lang.Get("coffeeandtea:Fresh tea leaves for about {0:0.#} days.", new object[]
            {
                BState.TransitionHoursLeft / Api.World.Calendar.HoursPerDay
            });
            string ripeGrowthState = Lang.Get("growthstate-label", new object[]
            {
                Lang.Get("growthstate-ripe")
            });
            string ripeTeaGrowthState = Lang.Get("growthstate-label", new object[]
            {
                Lang.Get("coffeeandtea:growthstate-ripe-tea")
            });

            // A replacement only matches when the base output contains exactly these localized
            // strings with the same one-decimal day formatting, which is why both are built from
            // the same value.
            info = info.Replace(originalFreshFruit, freshTeaLeaves).Replace(ripeGrowthState, ripeTeaGrowthState);
            dsc.Remove(length, dsc.Length - length);
            dsc.Append(info);
        }

        /// <summary>
        /// Lazily fills bhBush from the block's fruiting bush behavior; it stays null when the
        /// block is unset or lacks that behavior.
        /// </summary>
        private void EnsureBushBehavior()
        {
            if (bhBush == null)
            {
                bhBush = Block?.GetBehavior<BlockBehaviorFruitingBush>();
            }
        }
    }
}
