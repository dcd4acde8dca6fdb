using System.Reflection;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace ExpandedBeekeeping;

/// <summary>Expanded Beekeeping — BlockSkep.OnBlockBroken Prefix/Postfix: force 100% beemob spawnChance unless a lit smoker is near; restore field after vanilla rolls.</summary>
[HarmonyPatch(typeof(BlockSkep), "OnBlockBroken", new[] { typeof(IWorldAccessor), typeof(BlockPos), typeof(IPlayer), typeof(float) })]
public static class Patch_BlockSkep_OnBlockBroken_Chance_100UnlessSmoked
{
    // Looked up once by name; if the field is renamed, GetValue and SetValue in the patches fail
    // with a null field.
    private static readonly FieldInfo ChanceField = AccessTools.Field(typeof(BlockSkep), "beemobSpawnChance");

    [HarmonyPrefix]
    public static void Prefix(BlockSkep __instance, IWorldAccessor world, BlockPos pos, IPlayer byPlayer, ref float __state)
    {
        // A negative state tells the postfix that nothing was changed, so client calls and early
        // returns leave the field alone.
        __state = -1f;

        if (world.Side != EnumAppSide.Server) return;

        // Remember original chance
        __state = (float)ChanceField.GetValue(__instance);

        // If smoke is active (either wielded by breaker or fixed in a nearby lit block) -> cancel spawn
        bool smoked = SmokerUtil.IsSmokeActiveFor(world, pos, byPlayer);

        // Forcing 1 makes the vanilla roll always spawn, and 0 never, while the breaker or a
        // nearby lit smoker keeps the hive calm.
        ChanceField.SetValue(__instance, smoked ? 0f : 1f);
    }

    // Runs after the vanilla roll, so the instance field holds the forced chance only during that
    // call.
    [HarmonyPostfix]
    public static void Postfix(BlockSkep __instance, float __state)
    {
        // Restore original chance if we changed it
        if (__state >= 0f)
            ChanceField.SetValue(__instance, __state);
    }
}
