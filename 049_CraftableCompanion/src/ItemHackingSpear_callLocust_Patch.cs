/*
 * Hooks a Harmony postfix onto the hacking spear's callLocust so that, on the server, the calling
 * player's own companion is summoned as well. It searches up to 1000 blocks for the nearest living
 * companion whose guardedPlayerUid matches the player's UID. It wakes that companion, and when the
 * companion is between 20 and 1010 blocks away, clears its sit command and teleports it next to
 * the player with a sound.
 */
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace CraftableCompanion;

[HarmonyPatch(typeof(ItemHackingSpear), "callLocust")]
public static class ItemHackingSpear_callLocust_Patch
{
    /// <summary>
    /// As a postfix, this runs after the original method and sees the same byEntity argument.
    /// </summary>
    public static void Postfix(EntityAgent byEntity)
    {
        string uid;
        if (
            (byEntity != null ? byEntity.World : null) == null
            || byEntity.World.Side != EnumAppSide.Server
        ) { }
        else
        {
            if (byEntity is not EntityPlayer playerAttacker)
            {
                return;
            }
            uid = playerAttacker.PlayerUID;

            EntityPartitioning es =
                byEntity.World.Api.ModLoader.GetModSystem<EntityPartitioning>(true);
            // Only the nearest matching companion is summoned; others guarding the same player are
            // left alone.
            EntityCraftableCompanion? unit =
                es.GetNearestEntity(
                    byEntity.Pos.XYZ,
                    1000.0,
                    (Entity e) =>
                        e is EntityCraftableCompanion entity
                        && entity.Alive
                        && entity.WatchedAttributes.GetString("guardedPlayerUid", null)
                            == uid
                )
                as EntityCraftableCompanion;
            if (unit == null)
            {
                return;
            }

            // Activation happens before the distance check, so a companion that is too close is
            // still woken.
            unit.AlwaysActive = true;
            unit.State = EnumEntityState.Active;
            double distance = unit.Pos.DistanceTo(byEntity.Pos);

            // A companion 15 blocks away is left to walk; one 300 blocks away is teleported.
            if (distance > 1010.0 || distance < 20.0)
            {
                return;
            }

            // The offset is uniform in -1..1 on X and Z with no change in height, so the companion
            // lands within a block of the player's feet.
            Vec3d position = byEntity.Pos.XYZ.AddCopy(
                byEntity.World.Rand.NextDouble() * 2.0 - 1.0,
                0.0,
                byEntity.World.Rand.NextDouble() * 2.0 - 1.0
            );
            unit.WatchedAttributes.SetBool("commandSit", false);
            unit.TeleportTo(position);
            unit.World.PlaySoundAt(
                new AssetLocation("craftablecompanion:sounds/companion_mech_idle"),
                unit,
                null
            );
        }
    }
}
