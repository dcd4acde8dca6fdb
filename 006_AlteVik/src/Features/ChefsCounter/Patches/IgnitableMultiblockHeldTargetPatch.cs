/*
 * Runs a Harmony prefix on the start, step and stop held-interact methods of ItemFirestarter and
 * BlockBehaviorCanIgnite, six targets in all. Before each original runs, it passes the player's
 * world and block selection to IgnitableMultiblockTargetResolver.TryResolve.
 */
using System.Collections.Generic;
using System.Reflection;
using AlteVik.Shared.Util;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace AlteVik.Features.ChefsCounter.Patches;

[HarmonyPatch]
public static class IgnitableMultiblockHeldTargetPatch
{
    private static IEnumerable<MethodBase> TargetMethods()
    {
        yield return AccessTools.Method(typeof(ItemFirestarter), nameof(ItemFirestarter.OnHeldInteractStart));
        yield return AccessTools.Method(typeof(ItemFirestarter), nameof(ItemFirestarter.OnHeldInteractStep));
        yield return AccessTools.Method(typeof(ItemFirestarter), nameof(ItemFirestarter.OnHeldInteractStop));
        yield return AccessTools.Method(typeof(BlockBehaviorCanIgnite), nameof(BlockBehaviorCanIgnite.OnHeldInteractStart));
        yield return AccessTools.Method(typeof(BlockBehaviorCanIgnite), nameof(BlockBehaviorCanIgnite.OnHeldInteractStep));
        yield return AccessTools.Method(typeof(BlockBehaviorCanIgnite), nameof(BlockBehaviorCanIgnite.OnHeldInteractStop));
    }

    public static void Prefix(EntityAgent byEntity, BlockSelection blockSel)
    {
        // A null entity passes a null world. The result is discarded and the prefix returns void,
        // so the original method always runs afterward.
        IgnitableMultiblockTargetResolver.TryResolve(byEntity?.World, blockSel);
    }
}
