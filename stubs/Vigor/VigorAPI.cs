// Replaces the outside stamina plug-in Vigor: each player's stamina, kept in the player's watched attributes (so the client sees it) and spent by other plug-ins.
using System;
using Vintagestory.API.Common;

namespace Vigor
{
    public class VigorAPI
    {
        public const string StaminaKey = "vigor:stamina";
        public const float MaxStamina = 100f;

        /// <summary>The player's stamina; a player who never spent any has the full amount.</summary>
        public float GetCurrentStamina(EntityPlayer player) => player.WatchedAttributes.GetFloat(StaminaKey, MaxStamina);

        /// <summary>Spends the amount, down to no stamina left.</summary>
        public void ConsumeStamina(EntityPlayer player, float amount, bool ignoreFatigue)
        {
            player.WatchedAttributes.SetFloat(StaminaKey, Math.Max(0f, GetCurrentStamina(player) - amount));
            player.WatchedAttributes.MarkPathDirty(StaminaKey);
        }
    }
}
