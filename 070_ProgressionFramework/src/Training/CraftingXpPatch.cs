/*
 * Awards training XP when a grid recipe's ingredients are consumed: once ConsumeInput reports
 * success on the server, every craft XP source matching the output code grants its XP to the
 * crafting player.
 */
using HarmonyLib;
using ProgressionFramework.Training;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace ProgressionFramework.Training;

[HarmonyPatch(typeof(Vintagestory.API.Common.GridRecipe), nameof(Vintagestory.API.Common.GridRecipe.ConsumeInput))]
public static class CraftingXpPatch
{
    [HarmonyPostfix]
    public static void Postfix(Vintagestory.API.Common.GridRecipe __instance, IPlayer byPlayer, bool __result)
    {
        if (!__result) return;
        // XP is only written on the server, so client-side calls stop here.
        if (byPlayer?.Entity?.Api?.Side != EnumAppSide.Server) return;

        string? outputCode = __instance.Output?.Code?.ToString();
        if (string.IsNullOrEmpty(outputCode)) return;

        var trainingSystem = byPlayer.Entity.Api.ModLoader.GetModSystem<TrainingSystem>(true);
        if (trainingSystem == null) return;

        if (byPlayer is not IServerPlayer serverPlayer) return;

        var xpSources = trainingSystem.GetCraftXpSources(outputCode);
        // Craft sources are not exclusive: each matching entry, wildcard ones included, pays out.
        foreach (var source in xpSources)
        {
            trainingSystem.AwardXP(serverPlayer, source.Training, source.Xp);
        }
    }
}
