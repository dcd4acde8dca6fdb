/*
 * Wraps the hacking spear's callLocust. On the server, Prefix finds the player's nearest living
 * guarded locust within 1000 and hands it to Postfix through Harmony's __state. After the original
 * runs, Postfix wakes that locust and cancels its digging, directed target and sit command. It
 * also teleports the locust beside the player when it is between 20 and 1010 away. For client
 * calls or non-players __state stays null, and Postfix does nothing.
 */
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.GameContent;
using Vintagestory.API.MathTools;
using Vintagestory.API.Datastructures;
using RepairableLocust;

namespace RepairableLocust;

[HarmonyPatch(typeof(ItemHackingSpear), "callLocust")]
public static class ItemHackingSpear_callLocust_Patch
{
    static void Prefix(EntityAgent byEntity, ref EntityRepairableLocust __state)
    {
        // __state is cleared first so that every early return leaves Postfix with nothing to act
        // on.
        __state = null;
        if (byEntity is not { World: not null }) return;

        if (byEntity.World.Side != EnumAppSide.Server) return;
        if (byEntity is not EntityPlayer eplr) return;
        string uid = eplr.PlayerUID;

        var sys = byEntity.World.Api.ModLoader
            .GetModSystem<EntityPartitioning>(true);

        __state = sys.GetNearestEntity(
            byEntity.Pos.XYZ,
            1000,
            (e) => e is EntityRepairableLocust i
                && i.Alive
                && i.WatchedAttributes.GetString("guardedPlayerUid", null) == uid
        ) as EntityRepairableLocust;
    }
    
    static void Postfix(EntityAgent byEntity, EntityRepairableLocust __state)
    {
        if (__state == null) return;

        var guardedLocust = __state;
        guardedLocust.AlwaysActive = true;
        guardedLocust.State = EnumEntityState.Active;

        // The distance is measured before any reset or teleport, from the locust's current spot.
        double distance = guardedLocust.Pos.DistanceTo(byEntity.Pos);

        guardedLocust.ExcavationQueue?.Clear();
        guardedLocust.AnimManager?.StopAnimation("drilllooping");
        guardedLocust.IsExcavating = false;

        guardedLocust.WatchedAttributes.RemoveAttribute("directTargetEntityId");
        guardedLocust.WatchedAttributes.RemoveAttribute("directTargetStartMs");
        // Marking the removed paths dirty makes the removal sync to clients, not only change on
        // the server.
        guardedLocust.WatchedAttributes.MarkPathDirty("directTargetEntityId");
        guardedLocust.WatchedAttributes.MarkPathDirty("directTargetStartMs");

        guardedLocust.WatchedAttributes.SetBool("commandSit", false);

        // A locust nearer than 20 is left to come on its own, and one beyond 1010 is not moved.
        if (distance < 20 || distance > 1010)
        {
            return;
        }

        // The offset is random in [-1, 1) on X and Z at the player's height. For example, a roll
        // of 0.75 gives +0.5.
        var newPos = byEntity.Pos.XYZ.AddCopy(
            byEntity.World.Rand.NextDouble() * 2 - 1, 0,
            byEntity.World.Rand.NextDouble() * 2 - 1
        );

        guardedLocust.TeleportTo(newPos);
    }
}
