using System.Collections.Generic;
using Vintagestory.API.Common;

namespace LoggingMod
{
    // Item codes (path after domain, e.g. "storestick") whose containers should NOT be
    // blocked as attachable storage.
    public static class AttachableStorageBypass
    {
        private static readonly HashSet<string> bypassedCodes = new HashSet<string>();

        /// <summary>
        /// Duplicate registrations are harmless because the set keeps each code once.
        /// </summary>
        public static void Register(string code) => bypassedCodes.Add(code);

        /// <summary>
        /// Only the path is compared, so the same path under any domain matches; a null stack,
        /// collectible or code never matches.
        /// </summary>
        public static bool Applies(ItemStack itemstack)
            => itemstack?.Collectible?.Code != null && bypassedCodes.Contains(itemstack.Collectible.Code.Path);
    }
}
