/*
 * Adds an "Age bonuses" line to a held item's tooltip from attributes stored on its stack: a
 * warmth bonus, and a hunger-rate change with its duration. It only reads these attributes, with
 * zero defaults, and appends nothing when no bonus qualifies.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Common;

namespace EternalStew
{
    public class BehaviorEternalStewBowlInfo : CollectibleBehavior
    {
        private const string WarmBonusAttrKey = "esWarmBonusC";
        private const string HungerRateBonusAttrKey = "esHungerRateBonus";
        private const string HungerRateDurationAttrKey = "esHungerRateDurationSec";

        public BehaviorEternalStewBowlInfo(CollectibleObject collObj) : base(collObj)
        {
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            ItemStack itemStack = inSlot?.Itemstack;
            // Missing slot, stack, attributes or builder leaves the tooltip unchanged.
            if (itemStack?.Attributes == null || dsc == null) return;

            float warmBonus = itemStack.Attributes.GetFloat(WarmBonusAttrKey, 0f);
            float hungerRate = itemStack.Attributes.GetFloat(HungerRateBonusAttrKey, 0f);
            int hungerDurationSec = itemStack.Attributes.GetInt(HungerRateDurationAttrKey, 0);

            List<string> parts = new List<string>();
            // Only positive warmth is shown.
            if (warmBonus > 0f)
            {
                parts.Add($"Warmth +{warmBonus:0.#} C");
            }

            // The tolerance drops near-zero rates, and negative rates still show, e.g. -0.25
            // becomes "-25%".
            if (Math.Abs(hungerRate) > 0.0001f && hungerDurationSec > 0)
            {
                string duration = FormatDurationShort(hungerDurationSec);
                parts.Add($"Hunger rate {hungerRate * 100f:0.#}% ({duration})");
            }

            if (parts.Count > 0)
            {
                dsc.AppendLine("Age bonuses: " + string.Join("; ", parts));
            }
        }

        private static string FormatDurationShort(int durationSec)
        {
            if (durationSec <= 0) return "0s";
            // Whole minutes print as minutes: 120 gives "2 min", but 90 gives "90s".
            if (durationSec % 60 == 0)
            {
                int mins = durationSec / 60;
                return $"{mins} min";
            }
            return $"{durationSec}s";
        }
    }
}
