/*
 * Before a non-player entity takes player-caused damage, this clears its shared invulnerable
 * activity and starts a timer keyed to that attacker, so each player's hits are timed separately.
 */
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace cooperativecombatrework
{
    [HarmonyPatch(typeof(EntityAgent), "ReceiveDamage")]
    public static class CC_EA_ReceiveDamage
    {
        static void Prefix(EntityAgent __instance, DamageSource damageSource)
        {
            if (__instance is EntityPlayer) return;

            if(damageSource?.GetCauseEntity() is not EntityPlayer by) return; 
            // With an attacker whose EntityId is 42, the key is "cc-42".
            string attackingId = CooperativeCombatSystem.ActivityId + by.EntityId;

            // A repeat hit from the same player while their timer runs leaves both activities
            // unchanged.
            if (__instance.IsActivityRunning(attackingId)) return;

            __instance.SetActivityRunning("invulnerable", -1);
            __instance.SetActivityRunning(attackingId, CooperativeCombatSystem.InvulTime);
        }
        
    }
}
