using HarmonyLib;
using System;
using System.Reflection;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace SomeGoldenHomies.patches;

/// <summary>
/// Must match the category string built in Start from the mod ID, or PatchCategory applies nothing.
/// </summary>
[HarmonyPatchCategory("somegoldenhomies:BeeParticles")]
public static class FixBeeParticles
{
    private const string BEBroodPotPath = "FromGoldenCombs.BlockEntities.BECeramicBroodPot";
    private const string _BELangstrothStackPath = "FromGoldenCombs.BlockEntities.BELangstrothStack";
    private const string _FGCServerConfigPath = "FromGoldenCombs.Util.Config.FGCServerConfig";

    /// <summary>
    /// Types and members are resolved by name at class load, so this add-on is never a compile-time
    /// dependency.
    /// </summary>
    private static Type BEBroodPotType = AccessTools.TypeByName("FromGoldenCombs.BlockEntities.BECeramicBroodPot");
    private static FieldInfo beBeesStaticFieldInfo = AccessTools.Field(BEBroodPotType, "Bees"); //I'm sure there's a cheaper way to do this but this works

    private static Type _BELangstrothStackType = AccessTools.TypeByName("FromGoldenCombs.BlockEntities.BELangstrothStack");
    private static FieldInfo _BELangstrothPosField = AccessTools.Field(_BELangstrothStackType, "Pos");
    private static MethodInfo _BELangstrothGetBottomStack = AccessTools.Method(_BELangstrothStackType, "GetBottomStack");

    private static Type _FGCServerConfigType = AccessTools.TypeByName("FromGoldenCombs.Util.Config.FGCServerConfig");
    private static MethodInfo _FGCServerConfigCurrent = AccessTools.PropertyGetter(_FGCServerConfigType, "Current");
    private static FieldInfo _FGCServerConfigLangstrothDaysToHarvest = AccessTools.Field(_FGCServerConfigType, "LangstrothDaysToHarvestIn30DayMonths");




    [HarmonyPrefix]
    [HarmonyPatch(BEBroodPotPath, "SpawnBeeParticles", MethodType.Normal)]
    private static bool SpawnBeeParticlesPatchClayPot(bool ___isActiveHive, float ____activityLevel, BlockPos ___Pos, ICoreAPI ___Api, ref Vec3d ___startPos, ref Vec3d ___endPos, ref Vec3f ___minVelo, float dt)
    {
        // Bees is static and shared, so every hive overwrites the same particle settings before
        // each spawn.
        var beesField = AccessTools.StaticFieldRefAccess<SimpleParticleProperties>(beBeesStaticFieldInfo); //I'm sure there's a cheaper way to do this but this works

        if (___isActiveHive)
        {
            var daylightStrength = ___Api.World.Calendar.GetDayLightStrength(___Pos.X, ___Pos.Z);
            // Spawn chance scales with daylight: at strength 0.25 or below it never spawns, at
            // 0.75 or above it always does.
            if (___Api.World.Rand.NextDouble() > 2f * daylightStrength - 0.5)
            {
                // Returning false skips the original method on every path, so this prefix fully
                // replaces it.
                return false;
            }

            var particlePosRand = ___Api.World.Rand; //Lowercased b/c default's used to set field value

            beesField().MinQuantity = ____activityLevel;

            
            //Do not use the vanilla/mod's original constants, or bees will be unable to land at ground level or up to 2 blocks below it.
            if (___Api.World.Rand.NextDouble() > 0.5)
            {
                ___startPos.Set(___Pos.X + 0.5f, ___Pos.Y + 0.5f, ___Pos.Z + 0.5f);
                // Random outward velocity: X and Z in -1.5 to 1.5, Y in -0.5 to 0.5, so bees can
                // also drift downward.
                ___minVelo.Set((float)particlePosRand.NextDouble() * 3f - 1.5f, (float)particlePosRand.NextDouble() * 1f - 0.5f, (float)particlePosRand.NextDouble() * 3f - 1.5f);

                beesField().MinPos = ___startPos;
                beesField().MinVelocity = ___minVelo;
                beesField().LifeLength = 1f;
                beesField().WithTerrainCollision = false;
            }
            else
            {
                // Start point within 2.5 blocks horizontally and 1 block vertically of the hive,
                // which lets bees appear below it.
                ___startPos.Set(___Pos.X + particlePosRand.NextDouble() * 5 - 2.5, ___Pos.Y + particlePosRand.NextDouble() * 2 - 1, ___Pos.Z + particlePosRand.NextDouble() * 5 - 2.5);
                ___endPos.Set(___Pos.X + 0.5f, ___Pos.Y + 0.5f, ___Pos.Z + 0.5f);

                ___minVelo.Set((float)(___endPos.X - ___startPos.X), (float)(___endPos.Y - ___startPos.Y), (float)(___endPos.Z - ___startPos.Z));
                // Halving the offset means a bee reaches the hive centre after 2 seconds at
                // constant speed; a 2-block offset gives 1 block per second.
                ___minVelo = ___minVelo / 2f;

                beesField().MinPos = ___startPos;
                beesField().MinVelocity = ___minVelo;
                // Incoming bees collide with terrain while outgoing ones pass through it.
                beesField().WithTerrainCollision = true;
            }
            ___Api.World.SpawnParticles(beesField(), null);
        }
        

        return false;
    }





    [HarmonyPrefix]
    [HarmonyPatch(_BELangstrothStackPath, "SpawnBeeParticles", MethodType.Normal)]
    private static bool SpawnBeeParticlesPatchLangstroth(object __instance, bool ____isActiveHive, float ____activityLevel, BlockPos ___Pos, ICoreAPI ___Api, ref Vec3d ___startPos, ref Vec3d ___endPos, ref Vec3f ___minVelo, ref float ___harvestBase, float dt)
    {
        var beesField = AccessTools.StaticFieldRefAccess<SimpleParticleProperties>(beBeesStaticFieldInfo); //I'm sure there's a cheaper way to do this but this works

        // Resolves the bottom box of the stack so only that box spawns bees.
        var bottomStack = _BELangstrothGetBottomStack.Invoke(__instance, Array.Empty<object>());
        var bottomStackPos = (BlockPos)_BELangstrothPosField.GetValue(bottomStack);
        // Compares by value through BlockPos equality, so a separate object with the same
        // coordinates still matches.
        // A failed daylight roll skips only the particles; the harvest time below still updates.
        if (____isActiveHive && ___Pos == bottomStackPos //Also added a ___Pos == Bottom Stack check; otherwise you can see bees lazily flying around EVERY stack, making this useless for anyone who stacks more than 3
            && ___Api.World.Rand.NextDouble() <= 2f * ___Api.World.Calendar.GetDayLightStrength(___Pos.X, ___Pos.Z) - 0.5)
        {
            var particlePosRand = ___Api.World.Rand; //Lowercased b/c default's used to set field value

            beesField().MinQuantity = ____activityLevel;

            //Do not use the vanilla/mod's original constants, or bees will be unable to land at ground level or up to 2 blocks below it.
            if (___Api.World.Rand.NextDouble() > 0.5)
            {
                ___startPos.Set(___Pos.X + 0.5f, ___Pos.Y + 0.5f, ___Pos.Z + 0.5f);
                ___minVelo.Set((float)particlePosRand.NextDouble() * 3f - 1.5f, (float)particlePosRand.NextDouble() * 1f - 0.5f, (float)particlePosRand.NextDouble() * 3f - 1.5f);

                beesField().MinPos = ___startPos;
                beesField().MinVelocity = ___minVelo;
                beesField().LifeLength = 1f;
                beesField().WithTerrainCollision = false;
            }
            else
            {
                ___startPos.Set(___Pos.X + particlePosRand.NextDouble() * 5 - 2.5, ___Pos.Y + particlePosRand.NextDouble() * 2 - 1, ___Pos.Z + particlePosRand.NextDouble() * 5 - 2.5);
                ___endPos.Set(___Pos.X + 0.5f, ___Pos.Y + 0.5f, ___Pos.Z + 0.5f);

                ___minVelo.Set((float)(___endPos.X - ___startPos.X), (float)(___endPos.Y - ___startPos.Y), (float)(___endPos.Z - ___startPos.Z));
                ___minVelo = ___minVelo / 2f;

                beesField().MinPos = ___startPos;
                beesField().MinVelocity = ___minVelo;
                beesField().WithTerrainCollision = true;
            }
            ___Api.World.SpawnParticles(beesField(), null);
        }

        // Runs on every call even when no bees spawn, so the harvest time keeps tracking the
        // current server settings.
        var currentConfig = _FGCServerConfigCurrent.Invoke(null, null);
        var langstrothDaysToHarvest = (float)_FGCServerConfigLangstrothDaysToHarvest.GetValue(currentConfig);
        // Config days are in 30-day months; with 9-day months and 24-hour days, 10 days becomes 10
        // * 0.3 * 24 = 72 hours.
        ___harvestBase = langstrothDaysToHarvest * (___Api.World.Calendar.DaysPerMonth / 30f) * ___Api.World.Calendar.HoursPerDay;

        return false;
    }
}
