/*
 * Handles the server side of releasing a sanctum station binding, and provides empty client-side
 * receivers for the soulbind and release packets. The release handler reads a station position
 * from the packet. It confirms that a sanctum block and its block entity are there, and that the
 * station is unbound or bound to the requesting player. It then wipes the player's selected-spell
 * values, all six memorized sanctum slots and the stored bound position. The player's watched
 * attributes are synced before the station's own binding fields are cleared and saved. The
 * soulbind handler in the other partial file writes these same attribute keys.
 */
using Cairo;
using ProtoBuf;
using dravolor.src.common.block;
using dravolor.src.common.block.station;
using dravolor.src.common.blockentity;
using dravolor.src.common.blockentity.station;
using dravolor.src.common.item;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system
{
    public partial class NetworkMessageRM
    {
        //Packet 
        public static void ClientPacketBlockSanctumSoulbindPlayerID(PCBlockSanctumSoulbindPlayerID networkMessage)
        {

        }
        /// <summary>
        /// Runs on the server when a client asks to release a sanctum. The packet carries only the
        /// station's integer coordinates, and the acting player comes in as fromPlayer. If the
        /// position holds no sanctum block, no station block entity, or a station bound to another
        /// player's UID, the method returns without changing anything, so a rejected request is
        /// silent.
        /// </summary>
        public static void ServerPacketBlockSanctumReleasePlayerID(IPlayer fromPlayer, PCBlockSanctumReleasePlayerID networkMessage)
        {
            // The block is looked up first, so a position holding any other block is rejected
            // before the block entity is fetched. The same three coordinates are rebuilt into a
            // new BlockPos for both calls.
            Block networkCastedBlock = fromPlayer.Entity.World.BlockAccessor.GetBlock(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
            if (networkCastedBlock is BlockStationSanctumRM)
            {
                // The as-cast yields null when the block entity is missing or of another type, and
                // the null test below turns that into a no-op.
                BlockEntityStationSanctumRM blockEntitySanctum = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ)) as BlockEntityStationSanctumRM;
                // Release is allowed on an unbound station, or by the player whose UID is stored
                // on it. The player's spell state is cleared whenever this check passes, whether
                // or not the player's stored bound position points at this station.
                if (blockEntitySanctum != null && (!blockEntitySanctum.IsSoulbound || blockEntitySanctum.SoulboundPlayerID == fromPlayer.PlayerUID))
                {
                    //Functionally reset the caster stats
                    fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", "nospell");
                    // Slot 0 and zeroed mana, time and stat values leave the casting tool with
                    // nothing selected. The name "nospell" matches the fallback the soulbind
                    // handler uses when it reads memorized slot 1 back.
                    fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-duration_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-damage_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-stats_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-effect_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-range_rm", 0);


                    // Slots 1 to 6 mirror inventory indices 0 to 5, which the soulbind handler
                    // copies. Each slot gets the same eight keys reset: the name to "nospell",
                    // mana cost with SetInt, and the six other stats with SetFloat.
                    fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot1-name_rm", "nospell");
                    fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot1-manacost_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-casttime_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-duration_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-damage_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-stats_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-effect_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-range_rm", 0);


                    fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot2-name_rm", "nospell");
                    fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot2-manacost_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-casttime_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-duration_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-damage_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-stats_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-effect_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-range_rm", 0);

                    fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot3-name_rm", "nospell");
                    fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot3-manacost_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-casttime_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-duration_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-damage_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-stats_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-effect_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-range_rm", 0);

                    fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot4-name_rm", "nospell");
                    fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot4-manacost_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-casttime_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-duration_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-damage_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-stats_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-effect_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-range_rm", 0);

                    fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot5-name_rm", "nospell");
                    fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot5-manacost_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-casttime_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-duration_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-damage_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-stats_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-effect_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-range_rm", 0);

                    fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot6-name_rm", "nospell");
                    fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot6-manacost_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-casttime_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-duration_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-damage_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-stats_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-effect_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-range_rm", 0);

                    // Zeroing the stored position means a later soulbind looks for a previous
                    // station at 0,0,0 rather than at this one.
                    fromPlayer.Entity.WatchedAttributes.SetInt("entityplayer-watchedattributes-sanctumbound-posx_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetInt("entityplayer-watchedattributes-sanctumbound-posy_rm", 0);
                    fromPlayer.Entity.WatchedAttributes.SetInt("entityplayer-watchedattributes-sanctumbound-posz_rm", 0);
                    // MarkAllDirty flags every watched attribute for sync, and BroadcastPlayerData
                    // sends the player's data out. Together they make clients receive the cleared
                    // values as well as the server.
                    fromPlayer.Entity.WatchedAttributes.MarkAllDirty();
                    (fromPlayer as IServerPlayer).BroadcastPlayerData();

                    // The station is unbound last. "none" replaces the stored UID, so the next
                    // soulbind from any player passes the owner check. MarkDirty(true) saves the
                    // change and asks clients to redraw the block.
                    blockEntitySanctum.IsSoulbound = false;
                    blockEntitySanctum.SoulboundPlayerID = "none";
                    blockEntitySanctum.MarkDirty(true);
                }
            }
        }
        /// <summary>
        /// Client-side receiver for the release packet. Its body is empty, so receiving it on a
        /// client does nothing.
        /// </summary>
        public static void ClientPacketBlockSanctumReleasePlayerID(PCBlockSanctumReleasePlayerID networkMessage)
        {

        }

    }
}
