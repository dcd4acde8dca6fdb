/*
 * Runs as a Harmony postfix after DlgTalkComponent.genText has built its text components, and
 * rewrites the display text of each plain or link component in place. The DialogueController is
 * read from a field by reflection, and ResolveVariables then asks its VarSys for each
 * placeholder's value, picking the player or the NPC entity by scope.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;

namespace ProgressionFramework.Trading;

/// <summary>
/// Replaces {scope.key} placeholders in rendered dialogue text with the live value
/// of the corresponding activity variable from the owning DialogueController's
/// VarSys store (entity.*, player.*, global.*).
/// </summary>
[HarmonyPatch(typeof(DlgTalkComponent), nameof(DlgTalkComponent.genText))]
public static class DialogueTextPatch
{
    /// <summary>
    /// Group 1 is the scope and group 2 the key, which runs up to the next closing brace; a
    /// placeholder with any other scope word does not match and is left as written.
    /// </summary>
    private static readonly Regex VarPattern =
        new Regex(@"\{(entity|player|global)\.([^}]+)\}", RegexOptions.Compiled);

    /// <summary>
    /// Looked up once, with public and non-public instance flags; if the field is absent this stays
    /// null and the postfix returns without changes.
    /// </summary>
    private static readonly FieldInfo ControllerField =
        typeof(DialogueComponent).GetField("controller",
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

    [HarmonyPostfix]
    public static void Postfix(DlgTalkComponent __instance, ref RichTextComponentBase[] __result)
    {
        if (__result == null || __result.Length == 0) return;
        if (ControllerField?.GetValue(__instance) is not DialogueController controller) return;
        if (controller.VarSys == null) return;

        for (int i = 0; i < __result.Length; i++)
        {
            var component = __result[i];
            if (component == null) continue;

            if (component is RichTextComponent rich)
            {
                if (rich.DisplayText != null && rich.DisplayText.Contains('{'))
                {
                    rich.DisplayText = ResolveVariables(rich.DisplayText, controller);
                }
            }
            else if (component is LinkTextComponent link)
            {
                if (link.DisplayText != null && link.DisplayText.Contains('{'))
                {
                    link.DisplayText = ResolveVariables(link.DisplayText, controller);
                }
            }
        }
    }

    public static string ResolveVariables(string text, DialogueController controller)
    {
        return VarPattern.Replace(text, match =>
        {
            string scopeName = match.Groups[1].Value;
            string key = match.Groups[2].Value;

            var scope = scopeName switch
            {
                "entity" => EnumActivityVariableScope.ActivityEntity,
                "player" => EnumActivityVariableScope.Player,
                "global" => EnumActivityVariableScope.Global,
                _ => EnumActivityVariableScope.ActivityEntity
            };

            Entity? scopeEntity = scope == EnumActivityVariableScope.Player
                ? controller.PlayerEntity
                : controller.NPCEntity;

            // When GetVariable returns null the placeholder renders as "0", so "{player.coins}"
            // with no such variable shows 0 rather than the raw placeholder.
            return controller.VarSys.GetVariable(scope, key, scopeEntity) ?? "0";
        });
    }
}
