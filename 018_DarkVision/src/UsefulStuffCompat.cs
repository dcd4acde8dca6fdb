using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace DarkVision
{
    /// <summary>
    /// Compatibility layer for Useful Stuff mod
    /// Handles backpack-lantern detection and configuration
    /// </summary>
    public class UsefulStuffCompat
    {
        private readonly ICoreClientAPI capi;
        private bool? isModLoaded = null;

        public UsefulStuffCompat(ICoreClientAPI api)
        {
            this.capi = api;
        }

        /// <summary>
        /// Checks if Useful Stuff mod is loaded (cached result)
        /// </summary>
        private bool IsUsefulStuffLoaded()
        {
            // The mod-presence result is cached after the first call, including a false result
            // from an exception, so a later load is never seen.
            if (isModLoaded.HasValue)
                return isModLoaded.Value;

            try
            {
                // Check mod ID "usefulstuff17"
                var mod = capi.ModLoader.GetMod("usefulstuff17");
                isModLoaded = mod != null;

                return isModLoaded.Value;
            }
            catch
            {
                isModLoaded = false;
                return false;
            }
        }

        /// <summary>
        /// Checks if player has a lantern in their backpack's 5th slot
        /// The backpack is in slot 0, and the 5th slot is slot 4
        /// </summary>
        public bool HasBackpackLanternLight(EntityPlayer player)
        {
            // Only check if Useful Stuff is loaded
            if (!IsUsefulStuffLoaded())
                return false;

            try
            {
                // The backpack inventory is looked up by the player UID suffix; a missing Player
                // or InventoryManager yields null and reports no lantern.
                string invID = "backpack-" + player.PlayerUID;
                IInventory inv = player.Player?.InventoryManager?.GetInventory(invID);
                
                // Needs at least 5 slots because index 4 is read below.
                if (inv == null || inv.Count < 5) return false;

                // Check if first slot exists and has a backpack
                ItemSlot backpackSlot = inv[0];
                // Path checks are substring matches, so any item whose code path contains
                // "backpack" or "lantern" qualifies.
                if (backpackSlot?.Itemstack?.Collectible?.Code?.Path?.Contains("backpack") != true)
                    return false;

                // Check if 5th slot (index 4) exists and has a lantern
                ItemSlot lanternSlot = inv[4];
                if (lanternSlot?.Itemstack?.Collectible?.Code?.Path?.Contains("lantern") != true)
                    return false;

                // Check if the lantern is actually providing light
                byte[] lanternLight = lanternSlot.Itemstack?.Block?.LightHsv;
                // Only the third HSV entry is read; an array shorter than 3 is treated as no
                // light.
                if (lanternLight == null || lanternLight.Length < 3) return false;

                // LightHsv[2] stores the light intensity/brightness value
                return lanternLight[2] > 0;
            }
            catch
            {
                // Any failure during the lookup counts as no lantern rather than propagating into
                // the caller.
                return false;
            }
        }

        /// <summary>
        /// Calculates backpack lantern penalty (0 if no lantern, 1 if lantern present)
        /// </summary>
        public float GetBackpackLanternPenalty(EntityPlayer player)
        {
            // A binary value: 1 when a lit lantern sits in the checked slot, otherwise 0.
            return HasBackpackLanternLight(player) ? 1.0f : 0.0f;
        }
    }
}
