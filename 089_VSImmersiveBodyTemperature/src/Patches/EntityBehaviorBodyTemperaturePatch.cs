/*
 * Replaces parts of the game's body temperature behavior through Harmony prefixes, where returning
 * false skips the game's own method and true lets it run. On each tick, a BodyTemperatureManager
 * for the entity and side is created on first use and kept in a shared concurrent dictionary; it
 * then updates animations and computes body temperature. The exception is the server with the
 * VanillaCold setting on and the climate below the comfy threshold, where the game's tick runs
 * instead. Despawn drops the entity's manager, while revive and initialize reset the temperature
 * and timestamp fields without running the game's code.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using HarmonyLib;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Common;
using Vintagestory.GameContent;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.API.Client;

namespace VS_ImmersiveBodyTemperature.Patches
{
    [HarmonyPatch(typeof(EntityBehaviorBodyTemperature))]
    public static class EntityBehaviorBodyTemperaturePatch
    {
        /// <summary>
        /// Keying by side as well as entity id keeps a client-side and a server-side manager for
        /// the same entity apart when both run in one process.
        /// </summary>
        record Key(long EntityId, EnumAppSide Side);

        private static readonly ConcurrentDictionary<Key, BodyTemperatureManager> _bodyTemperatureManagers = new();

        [HarmonyPrefix]
        [HarmonyPatch("OnGameTick")]
        public static bool OnGameTickPrefix(EntityBehaviorBodyTemperature __instance, ICachingBlockAccessor ___blockAccess, float ___bodyTemperatureResistance, float deltaTime)
        {
            Entity _entity = __instance.entity;

            // Fall back to vanilla logic on the server when vanilla cold is enabled and it is below the comfy temperature
            if (_entity.Api.Side == EnumAppSide.Server && ModConfigServer.Instance.VanillaCold)
            {
                // The threshold is 20 plus the configured offset, so an offset of 2 gives 22, and
                // a climate of 15 then hands the tick to the game.
                float comfyTempYt = 20 + ModConfigServer.Instance.ComfyTemperatureOffset;
                if (_entity.GetClimateCondition(___blockAccess)?.Temperature < comfyTempYt)
                {
                    var climate = _entity.GetClimateCondition(___blockAccess);
                    if (climate != null)
                    {
                        var tempTree = _entity.GetTempTree();
                        tempTree?.SetFloat("apparentTempC", climate.Temperature);
                        // The label compares the climate temperature with the resistance read in
                        // Initialize, so 5 against a resistance of 0 gives "Comfy".
                        tempTree?.SetString("apparentTemp", climate.Temperature > ___bodyTemperatureResistance ? "Comfy" : "Cold");
                    }
                    // The manager is not updated on these ticks.
                    return true;
                }
            }

            Key key = new Key(_entity.EntityId, _entity.Api.Side);

            // TryAdd never overwrites, so if another thread added the key first, the indexer reads
            // below use the manager already stored.
            if (!_bodyTemperatureManagers.ContainsKey(key))
            {
                _bodyTemperatureManagers.TryAdd(key, new BodyTemperatureManager(
                    _entity,
                    ___blockAccess,
                    __instance.NormalBodyTemperature
                ));
            }

           _bodyTemperatureManagers[key].UpdateAnimations();
           _bodyTemperatureManagers[key].CalculateBodyTemperature(deltaTime);

            // Returning false skips the game's OnGameTick, so its own temperature calculation does
            // not also run.
            return false;
        }

        // this is only here to allow the player to repair clothing in the wardrobe
        // (it's a gross hack, but hey, it works)
        [HarmonyPrefix]
        [HarmonyPatch("updateWearableConditions")]
        public static bool updateWearableConditionsPrefix(EntityBehaviorBodyTemperature __instance)
        {
            var entityPlayer = __instance.entity.GetEntityPlayer();
            IServerPlayer? serverPlayer = entityPlayer?.Player as IServerPlayer;
            if (serverPlayer == null)
            {
                return true;
            }
            // The flag comes from the player's mod data and defaults to false, so the game's
            // method runs normally unless the flag is set.
            var repairCloth = serverPlayer.GetModData<bool>("repairCloth", false);
            if (repairCloth == false)
            {
                return true; // no need to run original method if no repair needed
            }

            // This amount is passed as the change to each wearable's condition.
            float conditionSpent = 0.4f;

            IInventory? characterInv = entityPlayer?.Player?.InventoryManager?.GetOwnInventory("character");
            if (characterInv == null)
            {
                return true;
            }

            // Iterate through all clothing slots
            foreach (var slot in characterInv)
            {
                if (slot != null && !slot.Empty)
                {
                    var wearable = slot.Itemstack.Collectible?.GetCollectibleBehavior<CollectibleBehaviorWearable>(false);
                    if (wearable != null)
                    {
                        wearable.ChangeCondition(slot, conditionSpent);
                        // The flag is cleared at the first wearable found, but the loop still
                        // changes every wearable slot. If no slot holds a wearable, the flag stays
                        // set.
                        if (repairCloth && serverPlayer != null)
                        {
                            serverPlayer.SetModData<bool>("repairCloth", false);
                        }
                    }
                }
            }
            // The game's wearable update is skipped for this call even when no wearable was found.
            return false;
        }

        [HarmonyPrefix]
        [HarmonyPatch("OnEntityRevive")]
        public static bool OnEntityRevivePrefix(EntityBehaviorBodyTemperature __instance)
        {
            // Without a world, nothing is reset and the game's revive code is skipped as well.
            if (__instance.entity.Api?.World == null)
            {
                return false;
            }

            __instance.BodyTempUpdateTotalHours = __instance.entity.Api.World.Calendar.TotalHours;
            __instance.LastWetnessUpdateTotalHours = __instance.entity.Api.World.Calendar.TotalHours;
            __instance.Wetness = 0;
            // Only the behavior's fields are reset; any manager already stored for this entity is
            // left as it is.
            __instance.CurBodyTemperature = __instance.NormalBodyTemperature;
            return false;
        }

        [HarmonyPrefix]
        [HarmonyPatch("OnEntityDespawn")]
        public static bool OnEntityDespawnPrefix(EntityBehaviorBodyTemperature __instance)
        {
            // The next tick for the same key builds a fresh manager. Returning true lets the
            // game's despawn code run too.
            _bodyTemperatureManagers.TryRemove(new Key(__instance.entity.EntityId, __instance.entity.Api.Side), out _);
            return true;
        }

        [HarmonyPrefix]
        [HarmonyPatch("Initialize")]
        public static bool InitializePrefix(
            EntityBehaviorBodyTemperature __instance,
            ref ITreeAttribute ___tempTree,
            ref ICachingBlockAccessor ___blockAccess,
            ref ICoreAPI ___api,
            ref float ___bodyTemperatureResistance,
            JsonObject typeAttributes)
        {
            ___api = __instance.entity.World.Api;
            ___blockAccess = __instance.entity.World.GetCachingBlockAccessor(false, false);
            ___tempTree = __instance.entity.WatchedAttributes.GetTreeAttribute("bodyTemp");
            // The normal temperature falls back to 37 when the entity type has no such attribute.
            __instance.NormalBodyTemperature = typeAttributes["defaultBodyTemperature"].AsFloat(37f);

            // Both branches set the two timestamps to the current calendar hours. Only a new tree
            // also sets the body temperature to normal, so a saved tree keeps its stored values.
            if (___tempTree == null)
            {
                __instance.entity.WatchedAttributes.SetAttribute("bodyTemp", ___tempTree = new TreeAttribute());
                __instance.CurBodyTemperature = __instance.NormalBodyTemperature;
                __instance.BodyTempUpdateTotalHours = __instance.entity.World.Calendar.TotalHours;
                __instance.LastWetnessUpdateTotalHours = __instance.entity.World.Calendar.TotalHours;
            } else
            {
                __instance.BodyTempUpdateTotalHours = __instance.entity.World.Calendar.TotalHours;
                __instance.LastWetnessUpdateTotalHours = __instance.entity.World.Calendar.TotalHours;
            }
            // The world config string is parsed to a float, with 0 as the fallback.
            ___bodyTemperatureResistance = (__instance.entity.World.Config.GetString("bodyTemperatureResistance", null)).ToFloat(0f);
            // The game's Initialize is skipped entirely, so the steps above are the only setup
            // these fields receive.
            return false;
        }
    }
}
