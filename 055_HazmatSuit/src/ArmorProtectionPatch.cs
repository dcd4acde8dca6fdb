/*
 * Harmony patches that tie worn, charged hazmat armor to player effects. Each patch scans the
 * player's "character" inventory for items in the "hazmatsuit" domain whose path contains
 * "armor-head-", "armor-body-" or "armor-legs-". A piece counts as powered when its "powerHours"
 * attribute is above zero. Powered pieces shrink temporal stability losses and give the helmet a
 * light. Worn but unpowered pieces bring penalties instead: slower walking for legs, ranged weapon
 * stat modifiers for the chest, and healing and hunger modifiers for the helmet.
 * HazmatArmorChecker does the scan for the walk speed and tick patches, penalty sizes come from
 * World.Config keys that ModConfig publishes, and the stability and light patches repeat the scan
 * inline.
 */
using HarmonyLib;
using HazmatSuit.Utility;
using System;
using System.Runtime.CompilerServices;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;

namespace HazmatSuit
{
    /// <summary>
    /// Runs before every assignment to OwnStability, so it can rewrite the value about to be
    /// stored; only downward changes on player entities are altered.
    /// </summary>
    [HarmonyPatch(typeof(EntityBehaviorTemporalStabilityAffected), "OwnStability", MethodType.Setter)]
    public static class EntityBehaviorTemporalStability_OwnStability_Patch
    {
        [HarmonyPrefix]
        public static void Prefix(EntityBehaviorTemporalStabilityAffected __instance, ref double value)
        {
            Entity entity = __instance.entity;
            if (entity == null || !(entity is EntityPlayer)) return;

            // Reduce instability loss depending on which set pieces are powered.
            IPlayer player = (entity as EntityPlayer)?.Player;
            if (player == null) return;

            // Reads the stored stability before the setter runs, while value holds the proposed
            // new one.
            double currentStability = __instance.OwnStability;
            // Differences within 0.00001 count as no change, so equal writes and tiny float noise
            // pass through untouched.
            bool isDecreasing = value < currentStability - 0.00001;
            bool isIncreasing = value > currentStability + 0.00001;

            // Only modify when stability is about to decrease (taking damage).
            // Recovery is left untouched.
            if (!isDecreasing)
            {
                return;
            }

            // Count powered pieces.
            IInventory characterInventory = player.InventoryManager?.GetOwnInventory("character");
            if (characterInventory == null) return;

            bool poweredHelmet = false;
            bool poweredChest = false;
            bool poweredLegs = false;

            // A piece counts only when its path matches and it has charge. Several matching stacks
            // of one kind still set a single flag, so each kind contributes at most once.
            for (int i = 0; i < characterInventory.Count; i++)
            {
                ItemSlot slot = characterInventory[i];
                if (slot?.Itemstack?.Collectible == null) continue;

                CollectibleObject item = slot.Itemstack.Collectible;
                if (item.Code == null || item.Code.Domain != "hazmatsuit") continue;

                double powerHours = slot.Itemstack.Attributes.GetDouble("powerHours", 0.0);
                
                if (item.Code.Path.Contains("armor-head-") && powerHours > 0) poweredHelmet = true;
                if (item.Code.Path.Contains("armor-body-") && powerHours > 0) poweredChest = true;
                if (item.Code.Path.Contains("armor-legs-") && powerHours > 0) poweredLegs = true;
            }

            // Calculate reduction percentage
            float reductionPercent = 0f;
            // The weights sum to 1 with all three pieces: helmet alone gives 0.2, helmet and legs
            // 0.5, chest and legs 0.8.
            if (poweredHelmet) reductionPercent += 0.2f;
            if (poweredChest) reductionPercent += 0.5f;
            if (poweredLegs) reductionPercent += 0.3f;

            if (reductionPercent > 0)
            {
                // value is the new target stability.
                // currentStability - value = the incoming damage amount.
                double damageAmount = currentStability - value;
                // Example: current 0.8, proposed 0.7, chest only (0.5). The damage of 0.1 becomes
                // 0.05, so 0.75 is stored instead of 0.7.
                double reducedDamage = damageAmount * (1.0 - reductionPercent);
                double newValue = currentStability - reducedDamage;
                
                // With full reduction, just keep the exact current stability
                if (reductionPercent >= 1.0f) {
                    // reductionPercent reaches 1 only with all three pieces powered. Setting the
                    // current stability directly keeps float rounding of 1 - reductionPercent from
                    // letting a tiny loss through.
                    newValue = currentStability;
                }

                value = newValue;
            }
        }
    }

    // Patch giving a powered visor its own light glow
    [HarmonyPatch(typeof(EntityPlayer), "LightHsv", MethodType.Getter)]
    public static class EntityPlayer_LightHsv_Patch
    {
        /// <summary>
        /// Runs after the game computes the player's light and may replace the returned HSV triple.
        /// </summary>
        [HarmonyPostfix]
        public static void Postfix(ref byte[] __result, EntityPlayer __instance)
        {
            // Dead players, players without a linked entity and spectators keep the game's light
            // unchanged.
            if (__instance == null || 
                !__instance.Alive || 
                __instance.Player == null ||
                __instance.Player.Entity == null ||
                __instance.Player.WorldData.CurrentGameMode == EnumGameMode.Spectator)
                return;

            var inventory = __instance?.Player?.InventoryManager?.GetOwnInventory("character");
            if (inventory == null) return;

            bool hasWornPoweredHazmatSuit = false;

            // Only the helmet matters here, since body and legs have no effect on light. The loop
            // stops at the first charged helmet.
            for (int i = 0; i < inventory.Count; i++)
            {
                var slot = inventory[i];
                if (slot?.Itemstack?.Collectible == null) continue;

                var collectible = slot.Itemstack.Collectible;
                bool isHazmatSuit = collectible.Code != null && 
                                   collectible.Code.Domain == "hazmatsuit" &&
                                   collectible.Code.Path.Contains("armor-head-");

                if (isHazmatSuit)
                {
                    double powerHours = slot.Itemstack.Attributes.GetDouble("powerHours", 0.0);
                    if (powerHours > 0)
                    {
                        hasWornPoweredHazmatSuit = true;
                        break;
                    }
                }
            }

            if (hasWornPoweredHazmatSuit)
            {
                var config = Config.HazmatSuitConfig.Current;
                // Hue and saturation come from the current config, cast to bytes, and the
                // brightness is fixed at 18. GenerateConfig in ModConfig clamps hue to 0..54 and
                // saturation to 2..7 before they reach here.
                var hsvAdd = new byte[] { (byte)config.HazmatSuitLightHsvHue, (byte)config.HazmatSuitLightHsvSaturation, 18 };
                
                var mainHand = __instance?.RightHandItemSlot?.Itemstack;
                var offHand = __instance?.LeftHandItemSlot?.Itemstack;

                // Held items report their own light triple, and index 2 of it is the brightness
                // compared below.
                var mainHeldLight = mainHand?.Collectible?.GetLightHsv(__instance?.World?.BlockAccessor, null, mainHand);
                var offHeldLight = offHand?.Collectible?.GetLightHsv(__instance?.World?.BlockAccessor, null, offHand);
                
                // The visor light wins when nothing held emits light, or when every held light is
                // dimmer than 18.
                if ((mainHeldLight == null || mainHeldLight[2] < hsvAdd[2]) &&
                    (offHeldLight == null || offHeldLight[2] < hsvAdd[2]))
                {
                    // Replace the result
                    __result = hsvAdd;
                }
            }
        }
    }

    // Utility method for hazmat suit armor checking
    public static class HazmatArmorChecker
    {
        /// <summary>
        /// Fills six flags in one pass. Worn means a matching hazmatsuit piece is in the character
        /// inventory, and powered also needs powerHours above zero. All flags stay false when the
        /// player, its inventory manager or the character inventory is missing.
        /// </summary>
        public static void CheckArmor(EntityPlayer? player, out bool wearingHelmet, out bool wearingChest, out bool wearingLegs, out bool poweredHelmet, out bool poweredChest, out bool poweredLegs)
        {
            wearingHelmet = false;
            wearingChest = false;
            wearingLegs = false;
            poweredHelmet = false;
            poweredChest = false;
            poweredLegs = false;

            if (player?.Player?.InventoryManager == null) return;

            var characterInventory = player.Player.InventoryManager.GetOwnInventory("character");
            if (characterInventory == null) return;

            for (int i = 0; i < characterInventory.Count; i++)
            {
                var slot = characterInventory[i];
                if (slot?.Itemstack?.Collectible?.Code == null) continue;

                if (slot.Itemstack.Collectible.Code.Domain == "hazmatsuit")
                {
                    double powerHours = slot.Itemstack.Attributes.GetDouble("powerHours", 0.0);
                    bool isPowered = powerHours > 0;
                    
                    if (slot.Itemstack.Collectible.Code.Path.Contains("armor-head-")) {
                        wearingHelmet = true;
                        if (isPowered) poweredHelmet = true;
                    }
                    if (slot.Itemstack.Collectible.Code.Path.Contains("armor-body-")) {
                        wearingChest = true;
                        if (isPowered) poweredChest = true;
                    }
                    if (slot.Itemstack.Collectible.Code.Path.Contains("armor-legs-")) {
                        wearingLegs = true;
                        if (isPowered) poweredLegs = true;
                    }
                }
            }
        }
    }

    // Patch for walk speed adjustment
    [HarmonyPatch(typeof(EntityPlayer), "GetWalkSpeedMultiplier")]
    public static class EntityPlayer_WalkSpeed_Patch
    {
        [HarmonyPostfix]
        public static void Postfix(EntityPlayer __instance, ref double __result)
        {
            // Only the leg flags are used here; the other four are ignored.
            HazmatArmorChecker.CheckArmor(__instance, out bool wh, out bool wc, out bool wl, out bool ph, out bool pc, out bool pl);

            // Walk speed penalty ONLY applies if legs are worn and NOT powered
            if (wl && !pl)
            {
                // Multiplies whatever speed other effects produced by 1 plus the published walk speed
                // penalty, e.g. -0.3 turns 1.0 into 0.7 and 0.5 into 0.35.
                __result *= 1 + __instance.World.Config.GetFloat("HazmatSuitWalkSpeed", -0.3f);
            }
        }
    }

    // Patch to update ranged weapon accuracy in real-time
    [HarmonyPatch(typeof(EntityPlayer), "OnGameTick")]
    public static class EntityPlayer_OnGameTick_Patch
    {
        /// <summary>
        /// Holds each player's time of the last stat refresh, in world milliseconds. The weak table
        /// drops an entry once its player object is collected, so entries need no explicit removal.
        /// </summary>
        private static readonly ConditionalWeakTable<EntityPlayer, StrongBox<long>> lastUpdateFrame = new ConditionalWeakTable<EntityPlayer, StrongBox<long>>();

        [HarmonyPostfix]
        public static void Postfix(EntityPlayer __instance, float dt)
        {
            // Update at most once per second per player to be light on performance
            StrongBox<long> lastUpdate = lastUpdateFrame.GetOrCreateValue(__instance);
            // A new box starts at 0, so the first refresh happens once elapsed world time reaches
            // 1000 ms. After that stats refresh at most once a second, so equipping or draining a
            // piece can take up to about a second to show.
            if (__instance.World.ElapsedMilliseconds - lastUpdate.Value < 1000) return;
            lastUpdate.Value = __instance.World.ElapsedMilliseconds;

            if (__instance?.Stats == null) return;

            HazmatArmorChecker.CheckArmor(__instance, out bool wh, out bool wc, out bool wl, out bool ph, out bool pc, out bool pl);

            // Ranged Weapon Accuracy ONLY applies if chest is worn and NOT powered
            if (wc && !pc)
            {
                // Stats are set under the source code "hazmatchest". A repeated Set replaces that
                // same entry instead of stacking, and the Remove below takes out only this mod's
                // contribution.
                __instance.Stats.Set("rangedWeaponsAcc", "hazmatchest", __instance.World.Config.GetFloat("HazmatRangedWeaponAccuracy", -0.3f), false);
                __instance.Stats.Set("rangedWeaponsSpeed", "hazmatchest", __instance.World.Config.GetFloat("HazmatSuitRangedWeaponSpeed", -0.2f), false);
            }
            else
            {
                __instance.Stats.Remove("rangedWeaponsAcc", "hazmatchest");
                __instance.Stats.Remove("rangedWeaponsSpeed", "hazmatchest");
            }

            // Healing and Hunger ONLY apply if the helmet is worn and has no power left
            if (wh && !ph)
            {
                // Uses the same pattern under the source "hazmatdead". If the keys are absent from
                // World.Config, the fallbacks are -0.5 for healing and +0.5 for hunger rate.
                __instance.Stats.Set("healingeffectivness", "hazmatdead", __instance.World.Config.GetFloat("HazmatSuitHealingEffectivness", -0.5f), false);
                __instance.Stats.Set("hungerrate", "hazmatdead", __instance.World.Config.GetFloat("HazmatSuitHungerRate", 0.5f), false);
            }
            else
            {
                __instance.Stats.Remove("healingeffectivness", "hazmatdead");
                __instance.Stats.Remove("hungerrate", "hazmatdead");
            }
        }
    }
}
