/*
 * Overrides the creature-contents dialog's range check for shipwright boats, measuring from the
 * player's eye position to the boat itself.
 */
using HarmonyLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProtoBuf;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Client;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using static shipwright.ModConfig;

namespace shipwright;

[HarmonyPatch(typeof(GuiDialogCreatureContents), "IsInRangeOfBlock")]
public static class HarmonyGuiDialogCreatureContentsPatch
{
    public static bool Prefix(ref bool __result, Entity ___owningEntity, ICoreClientAPI ___capi)
    {
        if (___owningEntity is not EntityShipwrightBoat boat)
        {
            // Non-boat owners fall through to the original check.
            return true;
        }

        var player = ___capi?.World?.Player?.Entity;
        if (player is null)
        {
            // Without a player entity, the dialog counts as in range and stays open.
            __result = true;
            return false;
        }

        // With no picking range known, 5 is used, so InRangeOf receives 25 and 5.
        var range = ___capi.World.Player.WorldData?.PickingRange ?? 5f;
        Vec3d pos = player.Pos.XYZ.Add(player.LocalEyePos);
        __result = boat.InRangeOf(pos, range * range, range);
        return false;
    }
}
