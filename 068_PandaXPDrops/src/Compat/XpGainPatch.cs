/*
 * Harmony postfix patch that runs after the XLeveling client handles an experience package and
 * forwards the gain to PandaXPDropsSystem.OnXpGained. TargetMethod resolves the patch target and
 * caches the LocalPlayerSkillSet property. Postfix then uses that property to look up the affected
 * skill on the client instance. Any error in Postfix is caught and only written to debug output.
 */
using System;
using System.Reflection;
using HarmonyLib;
using PandaXPDrops.Systems;
using XLib.XLeveling;

namespace PandaXPDrops.Compat
{
    /// <summary>
    /// Hooks into XLevelingClient.MessageHandler(ExperiencePackage) to detect
    /// XP gains. The target is looked up by its exact parameter type
    /// ExperiencePackage.
    /// </summary>
    [HarmonyPatch]
    public static class XpGainPatch
    {
        // Cached property for LocalPlayerSkillSet
        private static PropertyInfo _skillSetProp;

        /// <summary>
        /// Harmony calls this to choose the method to patch; throwing when the type or overload is
        /// missing stops patching with a descriptive message.
        /// </summary>
        static MethodBase TargetMethod()
        {
            var clientType = AccessTools.TypeByName("XLib.XLeveling.XLevelingClient");
            if (clientType == null)
                throw new InvalidOperationException("[PandaXPDrops] Could not find XLevelingClient type. Is XLib loaded?");

            // Exact overload that takes ExperiencePackage
            var method = AccessTools.Method(clientType, "MessageHandler", new[] { typeof(ExperiencePackage) });
            if (method == null)
                throw new InvalidOperationException("[PandaXPDrops] Could not find MessageHandler(ExperiencePackage) on XLevelingClient.");

            // If this property is not found it stays null, and Postfix returns early without
            // reporting anything.
            _skillSetProp = AccessTools.Property(clientType, "LocalPlayerSkillSet");
            return method;
        }

        /// <summary>
        /// Harmony injects the patched client as __instance and binds package to the original
        /// method's parameter of the same name.
        /// </summary>
        static void Postfix(object __instance, ExperiencePackage package)
        {
            try
            {
                if (_skillSetProp == null || __instance == null) return;

                var skillSet = _skillSetProp.GetValue(__instance) as PlayerSkillSet;
                if (skillSet == null) return;

                // The skill id is used directly as a list index, so ids outside the skill list are
                // ignored.
                if (package.skillId < 0 || package.skillId >= skillSet.PlayerSkills.Count) return;

                var skill = skillSet.PlayerSkills[package.skillId];
                if (skill?.Skill == null) return;

                // Progress is experience over the amount required; a non-positive requirement
                // yields 0 instead of dividing by zero.
                float progress = skill.RequiredExperience > 0
                    ? skill.Experience / skill.RequiredExperience
                    : 0f;

                var skillName = skill.Skill.Name ?? "unknown";

                PandaXPDropsSystem.OnXpGained(
                    package.skillId,
                    skillName,
                    package.experience,
                    progress,
                    skill.Level
                );
            }
            catch (Exception ex)
            {
                // Never crash the host game over this patch
                System.Diagnostics.Debug.WriteLine($"[PandaXPDrops] XpGainPatch error: {ex.Message}");
            }
        }
    }
}
