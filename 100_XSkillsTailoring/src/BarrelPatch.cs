using HarmonyLib;
using System.Reflection;
using System.Runtime.CompilerServices;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.API.Common.Entities;
using XLib.XLeveling;

namespace XSkillsTailoring;

/// <summary>
/// Postfixes BlockEntityBarrel.OnEvery3Second to fire Tailoring XP when a sealed barrel completes a recipe.
/// Primary trigger is inventory-observation; OnReceivedClientPacket is an opt-in hint for Dyer dye cost.
/// </summary>
public static class BarrelPatch
{
    /// <summary>
    /// Holds the UID rather than the player object, so the name is resolved again at completion
    /// time and yields null if that player has left.
    /// </summary>
    private class SealData { public string? PlayerUid; }

    /// <summary>
    /// Keyed weakly by barrel, so an entry goes away with the block entity and needs no manual
    /// cleanup when a barrel is removed.
    /// </summary>
    private static readonly ConditionalWeakTable<BlockEntityBarrel, SealData> SealInfo = new();

    public static void Apply(Harmony harmony, ICoreServerAPI api)
    {
        var onEvery3Second = typeof(BlockEntityBarrel).GetMethod(
            "OnEvery3Second", BindingFlags.Instance | BindingFlags.NonPublic);

        if (onEvery3Second == null)
        {
            api.Logger.Warning("[XSkillsTailoring] Could not find BlockEntityBarrel.OnEvery3Second — barrel completion hooks will not fire.");
            return;
        }

        var prefix = typeof(BarrelPatch).GetMethod(
            nameof(OnEvery3SecondPrefix), BindingFlags.Static | BindingFlags.NonPublic);
        var postfix = typeof(BarrelPatch).GetMethod(
            nameof(OnEvery3SecondPostfix), BindingFlags.Static | BindingFlags.NonPublic);

        harmony.Patch(onEvery3Second, prefix: new HarmonyMethod(prefix), postfix: new HarmonyMethod(postfix));
    }

    // __state = Sealed at time of call, used to detect the transition sealed->unsealed
    private static void OnEvery3SecondPrefix(BlockEntityBarrel __instance, out bool __state)
    {
        // Captured before the original runs, because OnEvery3Second itself may clear Sealed when
        // the recipe finishes.
        __state = __instance.Sealed;
    }

    private static void OnEvery3SecondPostfix(BlockEntityBarrel __instance, bool __state)
    {
        // Only the tick in which the barrel goes from sealed to unsealed counts; every other tick
        // exits here.
        if (!__state || __instance.Sealed) return;
        if (__instance.CurrentRecipe == null && __instance.Inventory?[0]?.Itemstack == null) return;

        // Barrel completed. Determine what the output was.
        var outputStack = __instance.Inventory?[0]?.Itemstack;
        // The first slot is read as the result, so an empty output slot means nothing to reward.
        if (outputStack == null) return;

        var domain  = outputStack.Collectible.Code.Domain;
        var code    = outputStack.Collectible.Code.Path;

        // No entry exists unless packet 1337 was seen for this barrel, so the player stays null
        // and neither case awards XP.
        SealInfo.TryGetValue(__instance, out var sealData);
        var player  = sealData?.PlayerUid != null
            ? (((__instance.Api) as ICoreServerAPI)?.World.PlayerByUid(sealData.PlayerUid))
            : null;

        // Case 1: Dye output -> Tailoring XP + SenseOfDying notification
        if (TailoringXp.IsBarrelDyeOutput(domain, code) && player != null)
        {
            var skill = TailoringXp.GetSkill(player);
            if (skill != null)
            {
                // A flat 0.2 per completed dye batch, whatever the batch size.
                skill.AddExperience(0.2f);
                __instance.Api.Logger.Debug(
                    "[XSkillsTailoring] Barrel dye XP: +{0} for {1}:{2} to {3}",
                    0.2f, domain, code, player.PlayerName);
            }

            var tailoring = XSkillsTailoringModSystem.Tailoring;
            if (tailoring != null)
            {
                // Guarded separately from the XP grant: the notice depends on the ability tier,
                // not on XP having been added.
                var ability = skill?[tailoring.SenseOfDyingId];
                if (ability != null && ability.Tier > 0)
                {
                    // The cast yields null on a non-server player, and the message is then skipped
                    // silently.
                    var serverPlayer = player as Vintagestory.API.Server.IServerPlayer;
                    serverPlayer?.SendMessage(
                        GlobalConstants.InfoLogChatGroup,
                        Lang.Get("xskillstailoring:senseofdying-notify"),
                        EnumChatType.CommandSuccess);

                    __instance.Api.Logger.Debug(
                        "[XSkillsTailoring] SenseOfDying notification sent to {0}", player.PlayerName);
                }
            }
        }

        // Case 2: Finished leather output -> Husbandry XP (skinning tub)
        if (TailoringXp.IsFinishedLeather(domain, code) && player != null)
        {
            // Husbandry comes from another mod; a false second argument lets a missing skill
            // return null instead of failing.
            var husbandrySkill = XLib.XLeveling.XLeveling.Instance(__instance.Api)?.GetSkill("husbandry", false);
            if (husbandrySkill != null)
            {
                var husbandry = player.Entity?.GetBehavior<PlayerSkillSet>()?[husbandrySkill.Id];
                if (husbandry != null)
                {
                    husbandry.AddExperience(0.3f);
                    __instance.Api.Logger.Debug(
                        "[XSkillsTailoring] Leather barrel Husbandry XP: +{0} for {1}:{2} to {3}",
                        0.3f, domain, code, player.PlayerName);
                }
            }
        }
    }

    // Opt-in path for Dyer dye cost reduction.
    [HarmonyPatch(typeof(BlockEntityBarrel), "OnReceivedClientPacket")]
    public static class BarrelClientPacketPatch
    {
        [HarmonyPostfix]
        public static void Postfix(BlockEntityBarrel __instance, IPlayer? player, int packetid)
        {
            // Only packet id 1337 records the sealer; every other barrel packet passes through
            // untouched.
            if (packetid != 1337) return;

            var data = SealInfo.GetOrCreateValue(__instance);
            // The UID is stored before any Dyer checks, so XP tracking also works for players
            // without Dyer.
            data.PlayerUid = player?.PlayerUID;

            var tailoring = XSkillsTailoringModSystem.Tailoring;
            if (tailoring == null) return;

            var dyerAbility = TailoringXp.GetSkill(player)?[tailoring.DyerId];
            if (dyerAbility == null || dyerAbility.Tier <= 0) return;

            // Only apply Dyer to barrel dye recipes (darkening, mordant, etc.)
            // Skip completely if we can't confirm this is a dye recipe
            if (!IsDyeRecipe(__instance.CurrentRecipe?.Code ?? "")) return;

            var dyerReduction = dyerAbility.SkillDependentFValue(0);
            // Example: a Dyer value of 0.25 gives a usage of 0.75. A value above 1 would make
            // usage negative.
            var usage         = 1.0f - dyerReduction;

            // Set usage on the liquid input slot (inventory[1]).
            __instance.Inventory?[1]?.Itemstack?.Attributes
                .SetFloat("usage", usage);
            __instance.Api.Logger.Debug(
                "[XSkillsTailoring] Dyer: set barrel liquid usage to {0:F2} ({1:P0} reduction) for {2}",
                usage, dyerReduction, player?.PlayerName ?? "unknown");
        }
    }

    /// <summary>
    /// Plain substring checks, so any recipe code containing, for example, "linen" or "color"
    /// counts as dye work.
    /// </summary>
    private static bool IsDyeRecipe(string recipeCode)
    {
        // Heuristic: check if recipe is related to dyeing/mordanting
        return recipeCode.Contains("mordant")    // Mordant recipes
            || recipeCode.Contains("dye")        // Dye baths
            || recipeCode.Contains("color")      // Color application recipes
            || recipeCode.Contains("twine")      // Twine dyeing
            || recipeCode.Contains("dark_")      // Dark dye recipes
            || recipeCode.Contains("dyedbag")    // Dyed bag recipes
            || recipeCode.Contains("linen");     // Linen recipes
    }
}
