/*
 * Binds a player to a sanctum station on the server and loads the station's spells into the
 * player's memorized slots. The handler first checks that the packet's position holds a sanctum
 * block entity, that the station is unbound or already bound to this player, and that it is within
 * picking range. It then unbinds whatever sanctum the player's stored position points at. Next it
 * walks the station inventory, copying each filled slot's spell into memorized slots 1 to 6, or
 * clearing the slot when it is empty. Finally it records the new position, syncs the player's
 * watched attributes and binds the station to the player's UID.
 */
using System;
using System.Text;
using dravolor.src.common.block.station;
using dravolor.src.common.blockentity.station;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;

namespace dravolor.src.system;

public partial class NetworkMessageRM
{
    /// <summary>
    /// Server handler for the soulbind request. The packet supplies only the station's x, y and z.
    /// Every check up to the range test returns early without touching player or station state, so
    /// a rejected request leaves nothing changed and sends nothing back.
    /// </summary>
    public static void ServerPacketBlockSanctumSoulbindPlayerID(IPlayer fromPlayer, PCBlockSanctumSoulbindPlayerID networkMessage)
    {
        // The block is checked before the block entity, so a position holding any other block type
        // ends the handler at once. The fourth BlockPos argument is 0 here and in every position
        // built in this method.
        Block interactedblock = fromPlayer.Entity.World.BlockAccessor.GetBlock(new Vintagestory.API.MathTools.BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0));
        if (interactedblock is BlockStationSanctumRM)
        {
            // The as-cast yields null when no station block entity sits at the position, and the
            // null test below then skips the whole body.
            BlockEntityStationSanctumRM interactedblockEntity = fromPlayer.Entity.World.BlockAccessor?.GetBlockEntity(new Vintagestory.API.MathTools.BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0)) as BlockEntityStationSanctumRM;
            if (interactedblockEntity != null)
            {
                // A station bound to another UID refuses the request. An unbound station, or one
                // already bound to this player, passes, so a player may soulbind again to their
                // own station to reload its spells.
                if (interactedblockEntity.IsSoulbound && interactedblockEntity.SoulboundPlayerID != fromPlayer.PlayerUID) return;
                // The range check comes after the ownership check and before any state change. If
                // IsWithinPickingRange returns false, neither the player nor any station is
                // modified.
                if (!IsWithinPickingRange(fromPlayer, networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ)) return;
                // Reads the position of the station the player was bound to before, with each
                // coordinate defaulting to 0 when its attribute is absent. For a player who was
                // never bound, or who was released, this lookup targets 0,0,0.
                Block targeinteractedblock = fromPlayer.Entity.World.BlockAccessor.GetBlock(new Vintagestory.API.MathTools.BlockPos(fromPlayer.Entity.WatchedAttributes.GetInt("entityplayer-watchedattributes-sanctumbound-posx_rm", 0), fromPlayer.Entity.WatchedAttributes.GetInt("entityplayer-watchedattributes-sanctumbound-posy_rm", 0), fromPlayer.Entity.WatchedAttributes.GetInt("entityplayer-watchedattributes-sanctumbound-posz_rm", 0), 0));
                // A binding is cleared only when a sanctum still stands at the old position. A
                // removed or replaced block there is simply skipped, and the handler goes on to
                // the inventory copy either way.
                if (targeinteractedblock is BlockStationSanctumRM)
                {
                    // The block entity is fetched at the same old coordinates, which are read
                    // again from the watched attributes. Nothing has changed them since the block
                    // lookup above.
                    BlockEntityStationSanctumRM targeinteractedblockEntity = fromPlayer.Entity.World.BlockAccessor?.GetBlockEntity(new Vintagestory.API.MathTools.BlockPos(fromPlayer.Entity.WatchedAttributes.GetInt("entityplayer-watchedattributes-sanctumbound-posx_rm", 0), fromPlayer.Entity.WatchedAttributes.GetInt("entityplayer-watchedattributes-sanctumbound-posy_rm", 0), fromPlayer.Entity.WatchedAttributes.GetInt("entityplayer-watchedattributes-sanctumbound-posz_rm", 0), 0)) as BlockEntityStationSanctumRM;
                    if (targeinteractedblockEntity != null)
                    {
                        // If the old position equals the requested one, this same station is
                        // cleared here and bound again at the end of the method. The result is
                        // still a binding to this player, and the spells are reloaded.
                        targeinteractedblockEntity.IsSoulbound = false;
                        targeinteractedblockEntity.SoulboundPlayerID = "none";
                        targeinteractedblockEntity.MarkDirty(true);
                    }
                }
                // Walks every inventory slot of the requested station in index order. Indices 0 to
                // 5 map to memorized slots 1 to 6. At any higher index no memorized slot is
                // written, only the selected-spell name, which is overwritten after the loop.
                for (int i = 0; i < interactedblockEntity.inv.Count; i++)
                {
                    // A filled slot copies its spell. An empty slot falls to the else branch,
                    // which writes "nospell" and zeros, so a spell memorized from an earlier
                    // binding does not linger in that slot.
                    if (interactedblockEntity.inv[i].Empty == false)
                    {
                        // The stack is only read here; nothing is taken out of the station
                        // inventory, so the spells stay in the station after binding.
                        ItemStack castingtoolitemstack = interactedblockEntity.inv[i].Itemstack;
                        // Chooses where the stats come from. A stack with more than one attribute
                        // supplies its own values from the itemstack-attribute-grimoire keys, with
                        // 0 for any key it lacks. A stack with zero or one attribute falls to the
                        // else branch, which looks the stats up in DravoLor.FullSpellDictionary by
                        // the spell name.
                        if (castingtoolitemstack.Attributes.Count > 1)
                        {
                            // The spell name is the last dash-separated part of the item's code,
                            // so a code path a-b-c gives c. This write happens for each filled
                            // slot and is then overwritten after the loop, so it never survives
                            // the handler.
                            fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", castingtoolitemstack.Collectible.LastCodePart(0));
                            // Index 0 fills memorized slot 1 from the stack's attributes. The
                            // selected slot number is set to i + 1, here 1, but it is reset to 0
                            // after the loop.
                            if (i == 0)
                            {
                                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", i + 1);
                                fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot1-name_rm", castingtoolitemstack.Collectible.LastCodePart(0));
                                // Mana cost is read and stored as an int, and the remaining six
                                // stats as floats. These are the same types the release handler
                                // uses when it zeroes these keys.
                                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot1-manacost_rm", castingtoolitemstack.Attributes.GetInt("itemstack-attribute-grimoire-manacost_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-casttime_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-casttime_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-duration_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-duration_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-damage_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-damage_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-stats_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-stats_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-effect_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-effect_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-range_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-range_rm", 0));

                            }
                            // Index 1 fills memorized slot 2 and sets the selected slot number to
                            // 2. Only one of these index branches can match per pass, because i
                            // has a single value.
                            if (i == 1)
                            {
                                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", i + 1);
                                fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot2-name_rm", castingtoolitemstack.Collectible.LastCodePart(0));
                                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot2-manacost_rm", castingtoolitemstack.Attributes.GetInt("itemstack-attribute-grimoire-manacost_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-casttime_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-casttime_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-duration_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-duration_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-damage_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-damage_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-stats_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-stats_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-effect_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-effect_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-range_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-range_rm", 0));
                            }
                            // Index 2 maps to slot 3: the same eight keys with slot3 in the name,
                            // each taken from the stack's own grimoire attributes.
                            if (i == 2)
                            {
                                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", i + 1);
                                fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot3-name_rm", castingtoolitemstack.Collectible.LastCodePart(0));
                                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot3-manacost_rm", castingtoolitemstack.Attributes.GetInt("itemstack-attribute-grimoire-manacost_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-casttime_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-casttime_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-duration_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-duration_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-damage_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-damage_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-stats_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-stats_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-effect_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-effect_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-range_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-range_rm", 0));
                            }
                            // Index 3 maps to slot 4. A stack holding only some grimoire keys
                            // stores 0 for the rest, because every read here defaults to 0.
                            if (i == 3)
                            {
                                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", i + 1);
                                fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot4-name_rm", castingtoolitemstack.Collectible.LastCodePart(0));
                                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot4-manacost_rm", castingtoolitemstack.Attributes.GetInt("itemstack-attribute-grimoire-manacost_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-casttime_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-casttime_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-duration_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-duration_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-damage_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-damage_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-stats_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-stats_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-effect_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-effect_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-range_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-range_rm", 0));
                            }
                            // Index 4 maps to slot 5, with the selected slot number set to 5 until
                            // the reset after the loop.
                            if (i == 4)
                            {
                                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", i + 1);
                                fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot5-name_rm", castingtoolitemstack.Collectible.LastCodePart(0));
                                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot5-manacost_rm", castingtoolitemstack.Attributes.GetInt("itemstack-attribute-grimoire-manacost_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-casttime_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-casttime_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-duration_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-duration_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-damage_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-damage_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-stats_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-stats_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-effect_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-effect_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-range_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-range_rm", 0));
                            }
                            // Index 5 maps to slot 6, the last memorized slot this handler writes.
                            // A station inventory with more slots leaves their spells uncopied.
                            if (i == 5)
                            {
                                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", i + 1);
                                fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot6-name_rm", castingtoolitemstack.Collectible.LastCodePart(0));
                                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot6-manacost_rm", castingtoolitemstack.Attributes.GetInt("itemstack-attribute-grimoire-manacost_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-casttime_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-casttime_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-duration_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-duration_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-damage_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-damage_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-stats_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-stats_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-effect_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-effect_rm", 0));
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-range_rm", castingtoolitemstack.Attributes.GetFloat("itemstack-attribute-grimoire-range_rm", 0));
                            }
                        }
                        else
                        {
                            // Dictionary branch for index 0. The spell name taken from the item
                            // code is the key, and the fields of the entry found are copied into
                            // the slot 1 keys.
                            if (i == 0)
                            {
                                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", i + 1);
                                fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot1-name_rm", castingtoolitemstack.Collectible.LastCodePart(0));
                                // The same key is looked up again for each of the seven stats, so
                                // every value for the slot comes from one dictionary entry.
                                // ManaCost is written with SetInt, and the other fields with
                                // SetFloat.
                                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot1-manacost_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].ManaCost);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-casttime_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].CastTime);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-duration_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Duration);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-damage_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Damage);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-stats_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Stats);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-effect_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Effect);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-range_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Range);
                            }
                            // Index 1 gets its slot 2 values from the same dictionary lookups as
                            // index 0, keyed by this stack's own spell name.
                            if (i == 1)
                            {
                                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", i + 1);
                                fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot2-name_rm", castingtoolitemstack.Collectible.LastCodePart(0));
                                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot2-manacost_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].ManaCost);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-casttime_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].CastTime);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-duration_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Duration);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-damage_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Damage);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-stats_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Stats);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-effect_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Effect);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-range_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Range);
                            }
                            // Index 2 gets its slot 3 values from the dictionary entry for its
                            // spell name.
                            if (i == 2)
                            {
                                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", i + 1);
                                fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot3-name_rm", castingtoolitemstack.Collectible.LastCodePart(0));
                                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot3-manacost_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].ManaCost);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-casttime_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].CastTime);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-duration_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Duration);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-damage_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Damage);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-stats_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Stats);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-effect_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Effect);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-range_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Range);
                            }
                            // Index 3 gets its slot 4 values from the dictionary.
                            if (i == 3)
                            {
                                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", i + 1);
                                fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot4-name_rm", castingtoolitemstack.Collectible.LastCodePart(0));
                                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot4-manacost_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].ManaCost);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-casttime_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].CastTime);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-duration_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Duration);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-damage_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Damage);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-stats_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Stats);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-effect_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Effect);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-range_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Range);
                            }
                            // Index 4 gets its slot 5 values from the dictionary.
                            if (i == 4)
                            {
                                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", i + 1);
                                fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot5-name_rm", castingtoolitemstack.Collectible.LastCodePart(0));
                                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot5-manacost_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].ManaCost);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-casttime_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].CastTime);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-duration_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Duration);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-damage_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Damage);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-stats_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Stats);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-effect_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Effect);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-range_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Range);
                            }
                            // Index 5 gets its slot 6 values from the dictionary; this is the
                            // highest slot filled by this branch.
                            if (i == 5)
                            {
                                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", i + 1);
                                fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot6-name_rm", castingtoolitemstack.Collectible.LastCodePart(0));
                                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot6-manacost_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].ManaCost);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-casttime_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].CastTime);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-duration_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Duration);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-damage_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Damage);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-stats_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Stats);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-effect_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Effect);
                                fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-range_rm", DravoLor.FullSpellDictionary[castingtoolitemstack.Collectible.LastCodePart(0)].Range);
                            }
                        }
                    }
                    else
                    {
                        // An empty slot sets the selected-spell name to "nospell". As in the
                        // filled case, this value is replaced after the loop.
                        fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", "nospell");
                        // An empty index 0 clears memorized slot 1 to the values the release
                        // handler also writes: "nospell", and zero for every number.
                        if (i == 0)
                        {
                            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", i + 1);
                            fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot1-name_rm", "nospell");
                            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot1-manacost_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-casttime_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-duration_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-damage_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-stats_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-effect_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-range_rm", 0);

                        }
                        // An empty index 1 clears memorized slot 2 the same way.
                        if (i == 1)
                        {
                            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", i + 1);
                            fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot2-name_rm", "nospell");
                            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot2-manacost_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-casttime_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-duration_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-damage_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-stats_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-effect_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-range_rm", 0);
                        }
                        // An empty index 2 clears memorized slot 3.
                        if (i == 2)
                        {
                            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", i + 1);
                            fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot3-name_rm", "nospell");
                            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot3-manacost_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-casttime_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-duration_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-damage_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-stats_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-effect_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-range_rm", 0);
                        }
                        // An empty index 3 clears memorized slot 4.
                        if (i == 3)
                        {
                            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", i + 1);
                            fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot4-name_rm", "nospell");
                            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot4-manacost_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-casttime_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-duration_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-damage_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-stats_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-effect_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-range_rm", 0);
                        }
                        // An empty index 4 clears memorized slot 5.
                        if (i == 4)
                        {
                            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", i + 1);
                            fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot5-name_rm", "nospell");
                            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot5-manacost_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-casttime_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-duration_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-damage_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-stats_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-effect_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-range_rm", 0);
                        }
                        // An empty index 5 clears memorized slot 6, the last slot the loop can
                        // reset.
                        if (i == 5)
                        {
                            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", i + 1);
                            fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot6-name_rm", "nospell");
                            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot6-manacost_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-casttime_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-duration_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-damage_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-stats_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-effect_rm", 0);
                            fromPlayer.Entity.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-range_rm", 0);
                        }
                    }
                }
                // After the loop, the selected spell becomes whatever ended up in memorized slot
                // 1, with "nospell" as the fallback. For example, index 0 holding an item whose
                // code ends in x gives x, and an empty index 0 gives "nospell". With no inventory
                // slots at all, slot 1 keeps its earlier value.
                fromPlayer.Entity.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", fromPlayer.Entity.WatchedAttributes.GetString("entitybehavior-memorizedspellfromsanctum-slot1-name_rm", "nospell"));
                // The selected slot number returns to 0, whatever i + 1 values were written during
                // the loop.
                fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 0);

                // Stores the new station position. A later soulbind reads it to find and unbind
                // this station, and release resets it to 0,0,0.
                fromPlayer.Entity.WatchedAttributes.SetInt("entityplayer-watchedattributes-sanctumbound-posx_rm", networkMessage.inputIntPosX);
                fromPlayer.Entity.WatchedAttributes.SetInt("entityplayer-watchedattributes-sanctumbound-posy_rm", networkMessage.inputIntPosY);
                fromPlayer.Entity.WatchedAttributes.SetInt("entityplayer-watchedattributes-sanctumbound-posz_rm", networkMessage.inputIntPosZ);
                // All watched attributes are flagged for sync and then broadcast. The
                // null-conditional skips the broadcast when fromPlayer is not an IServerPlayer,
                // although the attributes are still changed.
                fromPlayer.Entity.WatchedAttributes.MarkAllDirty();
                (fromPlayer as IServerPlayer)?.BroadcastPlayerData();
                // The station is bound last, after the player data is written. Its stored UID now
                // makes the owner check refuse other players until a release or a rebind.
                // MarkDirty(true) saves IsSoulbound and the UID and asks clients to redraw the
                // block.
                interactedblockEntity.IsSoulbound = true;
                interactedblockEntity.SoulboundPlayerID = fromPlayer.PlayerUID;
                interactedblockEntity.MarkDirty(true);
            }
        }
    }
}
