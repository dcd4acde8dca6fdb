/*
 * Takes over the prospecting pick's density probe when guarded locusts can assist. On the server,
 * the player must own a "repairlocust" entry, the block must be propickable, and guarded locusts
 * must be within 16. When all this holds, the locusts are started on AiTaskProspectingAssist, the
 * player is told, and the block is broken directly. The pick's own PrintProbeResults is then
 * scheduled 3500 ms later. Any failed check returns true so the normal probe runs, and a true
 * assist returns false to skip it.
 */
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Config;
using Vintagestory.GameContent;
using RepairableLocust;
using Vintagestory.API.Datastructures;

namespace RepairableLocust;

[HarmonyPatch(typeof(ItemProspectingPick), "ProbeBlockDensityMode")]
public static class Patch_ProspectingPick_LocustAssist
{
    static bool Prefix(
        ItemProspectingPick __instance,
        IWorldAccessor world,
        Entity byEntity,
        ItemSlot itemslot,
        BlockSelection blockSel
    )
    {
        if (world.Side != EnumAppSide.Server) return true;
        // A null Config counts as assist enabled.
        bool disabled = RepairableLocust.Config?.DisableProspectAssist ?? false;
        if (disabled) return true;

        if (byEntity is not EntityPlayer eplr) return true;

        var splr = world.PlayerByUid(eplr.PlayerUID) as IServerPlayer;
        if (splr == null) return true;

        Block block = world.BlockAccessor.GetBlock(blockSel.Position);
        if (block == null)
        {
            return true;
        }

        // A block without attributes is treated as not propickable.
        bool propickable = block.Attributes?["propickable"].AsBool(false) ?? false;
        if (!propickable) return true;

        var sys = world.Api.ModLoader.GetModSystem<ModSystemEntityOwnership>(true);
        if (sys?.OwnerShipsByPlayerUid == null) return true;
        // The player must have ownership entries and one keyed "repairlocust", or the normal probe
        // is used.
        if (!sys.OwnerShipsByPlayerUid.TryGetValue(splr.PlayerUID, out var dict)) return true;
        if (!dict.ContainsKey("repairlocust")) return true;

        string uid = eplr.PlayerUID;
        var nearby = eplr.World.GetEntitiesAround(
            eplr.Pos.XYZ,
            16, 16,
            (e) => e is EntityRepairableLocust i
                && i.Alive
                && i.WatchedAttributes.GetString("guardedPlayerUid", null) == uid
        );

        if (nearby.Length == 0)
        {
            return true;
        }

        // If any nearby locust has durability of 0 or below, or none recorded (default 0), the
        // probe is cancelled outright. Nothing is assisted, printed or broken.
        if (nearby.Any(e => e.WatchedAttributes.GetInt("locustdrilldurability", 0) <= 0))
            return false;

        foreach (var e in nearby)
        {
            if (e is not EntityRepairableLocust locust) continue;

            var tm = locust.GetBehavior<EntityBehaviorTaskAI>()?.TaskManager;
            if (tm == null) continue;

            var task = tm.AllTasks.FirstOrDefault(t => t is AiTaskProspectingAssist) as AiTaskProspectingAssist;
            if (task == null) continue;

            // The permission flag is set and synced before the task starts, so the task sees it
            // from its first tick.
            locust.WatchedAttributes.SetBool("AllowedToProspectAssist", true);
            locust.WatchedAttributes.MarkPathDirty("AllowedToProspectAssist");

            tm.StopTasks();
            // Other tasks are stopped first so the assist task can begin at once in slot 0.
            tm.ExecuteTask(task, 0);
        }

        splr.SendMessage(
            GlobalConstants.InfoLogChatGroup,
            Lang.GetL(splr.LanguageCode, "repairablelocust:locustassistprospecting"),
            EnumChatType.Notification
        );

        // PrintProbeResults is non-public, so it is reached by reflection after 3500 ms. Any
        // exception is swallowed, which leaves the player with no readout and no crash.
        eplr.World.RegisterCallback((dt) =>
        {
            try
            {
                var mi = typeof(ItemProspectingPick).GetMethod("PrintProbeResults",
                    BindingFlags.NonPublic | BindingFlags.Instance);
                mi?.Invoke(__instance, new object[] { world, splr, itemslot, blockSel.Position });
            }
            catch { }
        }, 3500);

        float q = 1f;
        // The third BreakBlock argument is the drop multiplier. Ore and stone break with no drops,
        // and every other material with full drops.
        if (block.BlockMaterial == EnumBlockMaterial.Ore || block.BlockMaterial == EnumBlockMaterial.Stone) q = 0;
        world.BlockAccessor.BreakBlock(blockSel.Position, splr, q);

        return false;
    }
}
