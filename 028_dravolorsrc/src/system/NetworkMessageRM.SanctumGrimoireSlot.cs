/*
 * Handles a client request to empty one grimoire slot of a sanctum station on the server. The
 * handler rebuilds the block position from the packet and acts only when both the block and its
 * block entity at that spot are sanctum station types. It then overwrites the player's watched
 * attributes for the chosen memorized-spell slot with the name "nospell" and zeros. If the casting
 * tool's currently selected spell carries the same name as the packet's spell, it resets that
 * selection the same way. Afterwards it resends the player's attributes and marks the station
 * block entity dirty; the client-side handler does nothing.
 */
using System;
using System.Text;
using HarmonyLib;
using ProtoBuf;
using dravolor.src.common.block.station;
using dravolor.src.common.blockentity.station;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system {
    public partial class NetworkMessageRM {
        /// <summary>
        /// Server side of the packet, with the sender passed in as fromPlayer. Only inputIntSlot
        /// values 0 to 5 match a branch below. Any other value clears nothing, but once the station
        /// checks pass, the dirty-marking and broadcast at the end still run. The slot branches are
        /// independent if-statements rather than else-ifs, but at most one can match because each
        /// compares the same integer against a different constant.
        /// </summary>
        public static void ServerPacketBlockSanctumGrimoireSlotEmptyDeleteSpellInfo(IPlayer fromPlayer, PCBlockSanctumGrimoireSlotEmptyDeleteSpellInfo networkMessage) {
            // Coordinates are taken from the packet exactly as sent. The fourth argument puts the
            // position in dimension 0, so only blocks in the main world dimension can match.
            BlockPos blockPos1 = new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0);
            // The lookup goes through the sender's own world accessor. The type test below decides
            // whether the request is acted on at all; a block of any other type ends the handler
            // with no attribute changes.
            Block blockFromAccessor1 = fromPlayer.Entity.World.BlockAccessor.GetBlock(blockPos1);

            // Only if it is a sanctum station
            if (blockFromAccessor1 is BlockStationSanctumRM) {
                // The `as` cast yields null when the position holds no block entity or one of
                // another class. The null check right after then skips the whole handler,
                // including the broadcast.
                BlockEntityStationSanctumRM blockEntity = (fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(blockPos1) as BlockEntityStationSanctumRM);
                if (blockEntity != null) {

                    // Slot 1
                    if (networkMessage.inputIntSlot == 0) {
                        // Packet slot 0 maps to the "slot1" attribute keys, so the index is
                        // zero-based while the key names are one-based. The selected-spell reset
                        // happens only when the stored selection name equals the packet's spell
                        // name, using case-sensitive ordinal string comparison. If the names
                        // differ, the selection is left as it is while the memorized slot is still
                        // cleared. The check compares names only; it does not consult the stored
                        // sanctumslot value.
                        if (fromPlayer.Entity.WatchedAttributes.GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm").Equals(networkMessage.inputStringGrimoireSpellName)) {
                            // Free up grimoire
                            fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", "nospell");
                            // Clearing the selection resets every field the casting tool reads,
                            // not just the name. A later cast therefore sees "nospell" with a zero
                            // mana cost, cast time and range, rather than stale numbers from the
                            // removed spell.
                            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-duration_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-damage_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-stats_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-effect_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-range_rm", 0);
                        }

                        // Clear memorized spell
                        fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot1-name_rm", "nospell");
                        // The memorized slot is cleared whether or not the selection matched. The
                        // string key gets the "nospell" sentinel and each numeric key gets zero.
                        // These writes only change the server copy; clients see them after the
                        // MarkAllDirty and broadcast at the end of the method.
                        fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot1-manacost_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-casttime_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-duration_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-damage_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-stats_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-effect_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-range_rm", 0);
                    }

                    // Slot 2
                    if (networkMessage.inputIntSlot == 1) {
                        // Packet slot 1 maps to the "slot2" keys. Here the selection check and
                        // both resets follow the same pattern as the first slot.
                        if (fromPlayer.Entity.WatchedAttributes.GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm").Equals(networkMessage.inputStringGrimoireSpellName)) {
                            // Free up grimoire
                            fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", "nospell");
                            // The sanctumslot attribute is reset to 0 here as in every branch. It
                            // does not record which slot was emptied.
                            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-duration_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-damage_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-stats_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-effect_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-range_rm", 0);
                        }

                        // Clear memorized spell
                        fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot2-name_rm", "nospell");
                        // Only "slot2" keys are written in this branch; the other five memorized
                        // slots keep their values.
                        fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot2-manacost_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-casttime_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-duration_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-damage_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-stats_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-effect_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-range_rm", 0);
                    }

                    // Slot 3
                    if (networkMessage.inputIntSlot == 2) {
                        // Packet slot 2 maps to the "slot3" keys. For example, a packet with
                        // inputIntSlot 2 and a spell name matching the current selection resets
                        // the casting-tool selection and then blanks all eight "slot3" attributes.
                        if (fromPlayer.Entity.WatchedAttributes.GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm").Equals(networkMessage.inputStringGrimoireSpellName)) {
                            // Free up grimoire
                            fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", "nospell");
                            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-duration_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-damage_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-stats_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-effect_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-range_rm", 0);
                        }

                        // Clear memorized spell
                        fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot3-name_rm", "nospell");
                        // These fields are zeroed in the same order as the casting-tool fields
                        // above. The order has no effect on the result, because nothing is sent
                        // until the end of the method.
                        fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot3-manacost_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-casttime_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-duration_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-damage_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-stats_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-effect_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-range_rm", 0);
                    }

                    // Slot 4
                    if (networkMessage.inputIntSlot == 3) {
                        // Packet slot 3 maps to the "slot4" keys, using the same name-equality
                        // test on the current selection.
                        if (fromPlayer.Entity.WatchedAttributes.GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm").Equals(networkMessage.inputStringGrimoireSpellName)) {
                            // Free up grimoire
                            fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", "nospell");
                            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-duration_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-damage_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-stats_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-effect_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-range_rm", 0);
                        }

                        // Clear memorized spell
                        fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot4-name_rm", "nospell");
                        // After this branch the "slot4" entry reads as empty, with the "nospell"
                        // name and zeroed numbers.
                        fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot4-manacost_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-casttime_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-duration_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-damage_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-stats_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-effect_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-range_rm", 0);
                    }

                    // Slot 5
                    if (networkMessage.inputIntSlot == 4) {
                        // Packet slot 4 maps to the "slot5" keys.
                        if (fromPlayer.Entity.WatchedAttributes.GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm").Equals(networkMessage.inputStringGrimoireSpellName)) {
                            // Free up grimoire
                            fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", "nospell");
                            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-duration_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-damage_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-stats_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-effect_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-range_rm", 0);
                        }

                        // Clear memorized spell
                        fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot5-name_rm", "nospell");
                        // Only this slot's memorized data is cleared; the station block entity
                        // itself is not modified by this handler.
                        fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot5-manacost_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-casttime_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-duration_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-damage_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-stats_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-effect_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-range_rm", 0);
                    }

                    // Slot 6
                    if (networkMessage.inputIntSlot == 5) {
                        // Packet slot 5 maps to the "slot6" keys and is the highest index handled.
                        // A value of 6 or above, or a negative value, falls past every branch.
                        if (fromPlayer.Entity.WatchedAttributes.GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm").Equals(networkMessage.inputStringGrimoireSpellName)) {
                            // Free up grimoire
                            fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", "nospell");
                            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-duration_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-damage_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-stats_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-effect_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-range_rm", 0);
                        }

                        // Clear memorized spell
                        fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot6-name_rm", "nospell");
                        // This is the last set of memorized-slot keys written by the handler.
                        fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot6-manacost_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-casttime_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-duration_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-damage_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-stats_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-effect_rm", 0);
                        fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-range_rm", 0);
                    }

                    // Flags every watched attribute for resending, not only those changed above.
                    // The following broadcast then pushes the player's data to clients, with false
                    // leaving the inventory out of that send. Both steps run even when no slot
                    // branch matched.
                    fromPlayer.Entity.WatchedAttributes.MarkAllDirty();
                    (fromPlayer as IServerPlayer).BroadcastPlayerData(false);

                    // Marks the station block entity dirty so it is saved and resent; the true
                    // argument asks clients to redraw it. This runs after the player attributes
                    // are broadcast, and it is reached only when both station type checks passed.
                    blockEntity.MarkDirty(true);
                }
            }
        }

        /// <summary>
        /// The client-side counterpart has an empty body, so receiving this packet on a client
        /// changes nothing. The client's view of the cleared slot comes only from the server's
        /// attribute broadcast.
        /// </summary>
        public static void ClientPacketBlockSanctumGrimoireSlotEmptyDeleteSpellInfo(PCBlockSanctumGrimoireSlotEmptyDeleteSpellInfo networkMessage) {
        }
    }
}
