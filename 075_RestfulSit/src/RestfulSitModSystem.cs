/*
 * Lowers a player's hunger rate, and thirst rate when the hydrateordiedrate mod is enabled, while
 * they sit on the floor or ride a mount whose code matches a configured wildcard. Start loads the
 * config into a shared static and only then patches EntityBehaviorHunger.OnGameTick with a Harmony
 * prefix, so UpdateSitHungerRate runs before each hunger tick and reads that Config. Every tick
 * either sets or removes a modifier keyed "restfulsit", so the reduction holds only while the
 * sitting condition does.
 */
using HarmonyLib;
using RestfulSit.Code;
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace RestfulSit
{
    public class RestfulSitModSystem : ModSystem
    {
        /// <summary>
        /// Static because the static prefix has no instance to read from.
        /// </summary>
        public static RestfulSitConfig Config;
        private Harmony harmonyInstance;

        public override void Start(ICoreAPI api)
        {
            tryToLoadConfig(api);

            harmonyInstance = new Harmony(Mod.Info.ModID);
            harmonyInstance.Patch(
                typeof(EntityBehaviorHunger).GetMethod("OnGameTick"),
                prefix: new HarmonyMethod(
                    ((Action<EntityBehaviorHunger, float>)UpdateSitHungerRate).Method
                )
            );
        }

        private void tryToLoadConfig(ICoreAPI api)
        {
            try
            {
                Config = api.LoadModConfig<RestfulSitConfig>("RestfulSitConfig.json");

                if (Config == null)
                {
                    Config = new RestfulSitConfig();
                }

                // Runs before storing, so the default mount code and the cleared one-time flag are
                // written back and later loads keep the user's list.
                Config.Initialize();
                api.StoreModConfig(Config, "RestfulSitConfig.json");
            }
            catch (Exception ex)
            {
                Mod.Logger.Error("Could not load RestfulSit config! Loading default settings instead.");
                Mod.Logger.Error(ex);
                // Initialize is skipped here, so RestfulMountCodes stays empty and only floor
                // sitting counts.
                Config = new RestfulSitConfig();
            }
        }

        /// <summary>
        /// Returns void, so the original OnGameTick still runs after it.
        /// </summary>
        public static void UpdateSitHungerRate(EntityBehaviorHunger __instance, float deltaTime)
        {
            //Are we a player entity at all
            if(__instance.entity is not EntityPlayer)
            {
                return;
            }

            if (__instance.entity is EntityAgent playerAgent)
            {
                if (playerAgent.Controls.FloorSitting || CheckForMatchingMount(playerAgent.MountedOn?.Entity))
                {
                    // The same "restfulsit" key is reused each tick, so one modifier is
                    // overwritten rather than stacked.
                    __instance.entity.Stats.Set("hungerrate", "restfulsit", Config.HungerRateModifier, true);
                    if (__instance.entity.Api.ModLoader.IsModEnabled("hydrateordiedrate"))
                    {
                        __instance.entity.Stats.Set("HoD:ThirstRateMul", "restfulsit", Config.HoDCompatThirstRateModifier, true);
                    }
                }
                else
                {
                    __instance.entity.Stats.Remove("hungerrate", "restfulsit");
                    if (__instance.entity.Api.ModLoader.IsModEnabled("hydrateordiedrate"))
                    {
                        __instance.entity.Stats.Remove("HoD:ThirstRateMul", "restfulsit");
                    }
                }
            }
        }

        public static bool CheckForMatchingMount(Entity entity)
        {
            if (entity == null)
            {
                return false;
            }

            // Codes are wildcard asset locations; the default "boat-sailed-*" matches any code
            // beginning "boat-sailed-", and the first match returns.
            foreach (var code in Config.RestfulMountCodes)
            {
                if (entity.WildCardMatch(new AssetLocation(code)))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
