/*
 * Takes over the hacking spear's begin-hit on the server, choosing behaviour by tool mode. Mode 2
 * toggles passive mode on the player's guarded locusts within 32 blocks. Mode 3 aims them at the
 * entity under the crosshair, or clears their target. Mode 4 queues the looked-at block for
 * excavation, or with sneak recalls them by emptying queues and stopping tasks. Locusts are
 * matched by their "guardedPlayerUid" watched attribute. Returning true lets the original method
 * run, and false skips it.
 */
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Config;
using Vintagestory.GameContent;
using System.Linq;
using Vintagestory.API.Datastructures;

namespace RepairableLocust;

[HarmonyPatch(typeof(ItemHackingSpear), "ItemSpear_OnBeginHitEntity")]
public static class Patch_HackingSpear_BeginHit
{
    static bool Prefix(
        ItemHackingSpear __instance,
        EntityAgent byEntity,
        ref EnumHandling handling
    )
    {
        if (byEntity.World.Side != EnumAppSide.Server) return true;
        if (byEntity is not EntityPlayer eplr) return true;

        // Get current tool mode from player
        var slot = byEntity.ActiveHandItemSlot;
        // The tool mode is read from the held slot, so each hit acts on whichever mode is
        // currently selected.
        int toolMode = __instance.GetToolMode(slot, eplr.Player, eplr.BlockSelection);

        // Rate limit
        var player = (byEntity as EntityPlayer)?.Player;
        if (player == null) return true;
        // While CooldownHelper reports the player on cooldown (checked with 250), the hit falls
        // straight through to the original handler.
        if (CooldownHelper.IsOnCooldown(player, 250)) return true;

        // Mode 2: Passive toggle
        if (toolMode == 2)
        {
            // There is no return here, so after the toggle control reaches the final return true
            // and the normal spear hit still runs.
            TogglePassiveMode(byEntity);
        }

        // Mode 3: Directed attack
        if (toolMode == 3)
        {
            var target = HackingSpearUtility.FindDirectedTarget(byEntity);
            SetDirectedTarget(byEntity, target);

            // Do NOT call base
            handling = EnumHandling.PreventDefault;
            // Both a found target and a null target end here, so directed mode never performs the
            // normal spear hit.
            return false;
        }

        // Mode 4: Excavation
        if (toolMode == 4)
        {
            // A plain hit queues work, while a sneaking hit cancels work for every guarded locust
            // nearby.
            if (!eplr.Controls.Sneak)
            {
                // Normal: single node
                var blockSel = eplr.BlockSelection;
                // Without a looked-at block nothing is queued, but the original hit is still
                // suppressed.
                if (blockSel == null)
                {
                    handling = EnumHandling.PreventDefault;
                    return false;
                }
                MarkExcavation(byEntity, blockSel.Position);
                handling = EnumHandling.PreventDefault;
            }
            else
            {
                // Sneak: recall guarded locusts, nullify their tasks
                var nearby = eplr.World.GetEntitiesAround(
                    eplr.Pos.XYZ,
                    32, 32,
                    (e) => e is EntityRepairableLocust candidate
                        && candidate.Alive
                        && candidate.WatchedAttributes.GetString("guardedPlayerUid", null) == eplr.PlayerUID
                );
                foreach (var entity in nearby)
                {
                    if (entity is not EntityRepairableLocust locust) continue;

                    locust.ExcavationQueue?.Clear();
                    locust.AnimManager?.StopAnimation("run");
                    locust.AnimManager?.StopAnimation("drilllooping");
                    locust.IsExcavating = false;

                    locust.World.PlaySoundAt(
                        new AssetLocation("game:sounds/creature/locust/idle"),
                        locust, null, true
                    );

                    // Stopping the AI tasks as well as clearing the queue keeps a running task
                    // from carrying on with old work.
                    locust.GetBehavior<EntityBehaviorTaskAI>()?.TaskManager.StopTasks();
                }
            }
            // Both branches of mode 4 end here, so the original hit never runs in excavation mode.
            return false;
        }

        return true;
    }

    static void TogglePassiveMode(EntityAgent player)
    {
        if (player is not EntityPlayer eplr) return;
        string uid = eplr.PlayerUID;

        var nearby = player.World.GetEntitiesAround(
            player.Pos.XYZ, 32, 32,
            (e) => e is EntityRepairableLocust candidate
                && candidate.Alive
                && candidate.WatchedAttributes.GetString("guardedPlayerUid", null) == uid
        );

        foreach (var entity in nearby)
        {
            if (entity is not EntityRepairableLocust locust) continue;

            bool wasPassive = locust.WatchedAttributes.GetBool("passiveMode", false);
            // Each locust flips its own flag, so a group in mixed states stays mixed. For example,
            // one passive and one active locust simply swap.
            bool passive = !wasPassive;

            locust.WatchedAttributes.SetBool("passiveMode", passive);

            locust.World.PlaySoundAt(
                new AssetLocation("game:sounds/creature/locust/idle"),
                locust, null, true
            );

            locust.GetBehavior<EntityBehaviorTaskAI>()?.TaskManager.StopTasks();
        }
    }

    static void SetDirectedTarget(EntityAgent player, Entity target)
    {
        if (player is not EntityPlayer eplr) return;
        string uid = eplr.PlayerUID;

        var nearby = player.World.GetEntitiesAround(
            player.Pos.XYZ, 32, 32,
            (e) => e is EntityRepairableLocust candidate
                && candidate.WatchedAttributes.GetString("guardedPlayerUid", null) == uid
        );

        foreach (var entity in nearby)
        {
            if (entity is not EntityRepairableLocust locust) continue;

            if (target == null) // Off: only while the callback anim plays and the spear hit anim does not
            {
                // With a null AnimManager, neither comparison holds, so the target is kept.
                if (player.AnimManager?.IsAnimationActive("spearhit") == false
                    && player.AnimManager?.IsAnimationActive("hackingspear-callback") == true)
                {
                    locust.WatchedAttributes.RemoveAttribute("directTargetEntityId");
                    locust.WatchedAttributes.RemoveAttribute("directTargetStartMs");
                    locust.WatchedAttributes.MarkPathDirty("directTargetEntityId");
                    locust.WatchedAttributes.MarkPathDirty("directTargetStartMs");

                    locust.World.PlaySoundAt(
                        new AssetLocation("game:sounds/creature/locust/idle"),
                        locust, null, true
                    );
                }
                // Moves on to the next companion, so stopping tasks below does not run when
                // clearing.
                continue;
            }
            else if (target.EntityId != locust.EntityId) // On
            {
                // This runs only when the target is not this locust. A locust aimed at itself
                // keeps its old target but still has its tasks stopped below.
                locust.WatchedAttributes.SetLong("directTargetEntityId", target.EntityId);
                // The start time uses world elapsed milliseconds, so it lives in the same clock as
                // World.ElapsedMilliseconds elsewhere.
                locust.WatchedAttributes.SetLong("directTargetStartMs", player.World.ElapsedMilliseconds);
                locust.WatchedAttributes.MarkPathDirty("directTargetEntityId");
                locust.WatchedAttributes.MarkPathDirty("directTargetStartMs");

                // The sound plays at the player once for each locust assigned, not once per hit.
                eplr.World.PlaySoundAt(
                    new AssetLocation("game:sounds/player/hackingspearhit.ogg"),
                    eplr, null, true
                );
            }

            // Stopping tasks makes the locust drop what it was doing so the new target can take
            // effect.
            locust.GetBehavior<EntityBehaviorTaskAI>()?.TaskManager.StopTasks();
        }
    }

    static void MarkExcavation(EntityAgent player, BlockPos pos)
    {
        if (player is not EntityPlayer eplr) return;
        string uid = eplr.PlayerUID;

        var nearby = player.World.GetEntitiesAround(
            player.Pos.XYZ, 32, 32,
            (e) => e is EntityRepairableLocust candidate
                && candidate.Alive
                && candidate.WatchedAttributes.GetString("guardedPlayerUid", null) == uid
        );

        foreach (var entity in nearby)
        {
            if (entity is not EntityRepairableLocust locust) continue;

            // Each locust gets its own node with a copied position, so no two queues share one
            // BlockPos instance.
            locust.ExcavationQueue.Enqueue(new ExcavationNode(pos.Copy(), 15));

            eplr.World.PlaySoundAt(
                new AssetLocation("game:sounds/player/hackingspearhit.ogg"),
                eplr, null, true
            );
        }
    }
}
