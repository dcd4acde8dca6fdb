/*
 * Harmony postfixes for the hotbar inventory's slot stat update, one for the form that takes a
 * slot and hand category and one for the form that takes only a slot. After an offhand update for
 * a listed walking stick with no statModifier item attribute, the player's offhand hunger-rate
 * stat is set to 0.
 */
using HarmonyLib;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace WalkingStick
{
    internal static class WalkingStickInventoryHotbarPatch
    {
        public static void UpdateSlotStatMods_3Arg_Postfix(object __instance, List<string> list, ItemSlot slot, string handcategory)
        {
            TryNeutralizeOffhandHunger(__instance, slot, handcategory);
        }

        public static void UpdateSlotStatMods_1Arg_Postfix(object __instance, ItemSlot slot)
        {
            // The one-argument form carries no category, so it is treated as an offhand update.
            TryNeutralizeOffhandHunger(__instance, slot, "offhanditem");
        }

        /// <summary>
        /// Unlike the client's prefix check, only these exact paths and paths starting with
        /// "walkingstick-lantern" count here; "walkingstick-other" would not.
        /// </summary>
        private static bool IsOurStickPath(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;

            if (string.Equals(path, "walkingstick", System.StringComparison.Ordinal)) return true;
            if (string.Equals(path, "walkingstick-crude", System.StringComparison.Ordinal)) return true;
            if (string.Equals(path, "walkingstick-witch", System.StringComparison.Ordinal)) return true;
            if (string.Equals(path, "walkingstick-blackthorn", System.StringComparison.Ordinal)) return true;
            if (string.Equals(path, "walkingstick-shepherds", System.StringComparison.Ordinal)) return true;
            if (string.Equals(path, "walkingstick-cowskull", System.StringComparison.Ordinal)) return true;
            if (string.Equals(path, "walkingstick-architect", System.StringComparison.Ordinal)) return true;
            if (string.Equals(path, "walkingstick-sling", System.StringComparison.Ordinal)) return true;
            if (string.Equals(path, "walkingstick-reinforced", System.StringComparison.Ordinal)) return true;
            if (path.StartsWith("walkingstick-lantern", System.StringComparison.Ordinal)) return true;

            return false;
        }

        private static void TryNeutralizeOffhandHunger(object invHotbar, ItemSlot slot, string handcategory)
        {
            if (!string.Equals(handcategory, "offhanditem", System.StringComparison.Ordinal)) return;

            var code = slot?.Itemstack?.Collectible?.Code;
            if (code == null || !IsOurStickPath(code.Path)) return;

            JsonObject attrs = slot?.Itemstack?.ItemAttributes;
            // A stick whose attributes define statModifier keeps those values.
            if (attrs != null && attrs["statModifier"].Exists) return;

            // Player is read by reflection from the patched inventory instance; if it or its stats
            // are null, nothing changes.
            var player = Traverse.Create(invHotbar).Property("Player").GetValue<IPlayer>();
            var stats = player?.Entity?.Stats;
            if (stats == null) return;

            // The hungerrate entry under "offhanditem" is removed first and then set to 0.
            stats.Remove("hungerrate", "offhanditem");
            stats.Set("hungerrate", "offhanditem", 0f, true);
        }
    }
}
