/*
 * Turns a client click on a block into a point relative to the world's default spawn. It then asks
 * the mod system to add a runtime beacon there or, when sneaking, to remove the runtime beacon
 * nearest to it, passing 8 as the search distance, and reports the outcome in chat.
 */
using AdAstra.Celestial;
using AdAstra.Config;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace AdAstra.Items;

/// <summary>Debug wand: click to spawn a runtime beacon at the targeted block; sneak-click to remove one.</summary>
public class ItemBeaconWand : Item
{
    public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel,
        EntitySelection? entitySel, bool firstEvent, ref EnumHandHandling handling)
    {
        handling = EnumHandHandling.PreventDefault;
        if (!firstEvent || api is not ICoreClientAPI capi || blockSel == null) return;

        var sys = api.ModLoader.GetModSystem<AdAstraModSystem>();
        if (sys == null) return;

        double spawnX = capi.World.DefaultSpawnPosition?.X ?? 0;
        double spawnZ = capi.World.DefaultSpawnPosition?.Z ?? 0;
        // Adding 0.5 takes the block's center; e.g. block X 105 with spawn X 100 gives relX 5.5. A
        // world with no default spawn uses 0, so the coordinates stay absolute.
        double relX = blockSel.Position.X + 0.5 - spawnX;
        double relZ = blockSel.Position.Z + 0.5 - spawnZ;

        if (byEntity.Controls.Sneak)
        {
            var removed = sys.RemoveNearestRuntimeBeacon(relX, relZ, 8d);
            capi.World.Player.ShowChatNotification(removed != null
                ? $"[AdAstra] Removed beacon {removed.Code}."
                : "[AdAstra] No runtime beacon near that point.");
        }
        else
        {
            var def = sys.AddRuntimeBeacon(relX, relZ);
            capi.World.Player.ShowChatNotification(
                $"[AdAstra] Created beacon {def.Code} at rel ({relX:0.0}, {relZ:0.0}).");
        }
    }
}
