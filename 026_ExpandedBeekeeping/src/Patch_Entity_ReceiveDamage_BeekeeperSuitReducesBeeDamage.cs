/*
 * Scales down damage a player takes from a beemob before Entity.ReceiveDamage applies it, using
 * the slot count from BeekeeperSuitUtil.WornCount.
 */
using System;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace ExpandedBeekeeping
{
    // Wearing the beekeeper's suit on the body reduces damage taken from beemobs,
    // scaling with how many slots are worn (see ModConfig.BeekeeperSuitMaxDamageReduction).
    [HarmonyPatch(typeof(Entity), "ReceiveDamage")]
    public static class Patch_Entity_ReceiveDamage_BeekeeperSuitReducesBeeDamage
    {
        [HarmonyPrefix]
        public static void Prefix(Entity __instance, DamageSource damageSource, ref float damage)
        {
            if (damage <= 0) return;

            if (__instance is not EntityPlayer plr) return;

            if (damageSource?.SourceEntity?.Code?.Path != "beemob") return;

            var byPlayer = plr.Player;
            if (byPlayer == null) return;

            int worn = BeekeeperSuitUtil.WornCount(byPlayer);
            if (worn == 0) return;

            float maxReduction = ExpandedBeekeepingSystem.Config.BeekeeperSuitMaxDamageReduction;
            // Example: 4 of 7 slots with the default 1.0 gives 4/7 ≈ 0.571, so 3 damage becomes
            // about 1.29. A setting above 1 is clamped, leaving 0 damage rather than negative
            // damage.
            float reductionFrac = (worn / 7f) * maxReduction;
            damage *= MathF.Max(0f, 1f - reductionFrac);
        }
    }
}
