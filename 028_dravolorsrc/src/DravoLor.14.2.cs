/*
 * Handles a tier-3 wand spell choice, loaded creatures that carry spell states, and players who
 * disconnect. ChangeToSelectSpellTier3 turns a slot number from 0 to 2 into one spell's full stat
 * set from FullSpellDictionary. It sends that set to the server as a
 * PCPlayerCurrentlySelectedWandTier3SpellSlotNumber packet, then recomposes every loaded
 * HudPlayerCastBarRM. Event_EntityOnLoaded gives non-player agents that still have spell-duplicate
 * or crowd-control watched attributes an EntityBehaviorSpecialStatusEffectRM.
 * Event_PlayerDisconnect finds the player's active pet by its stored entity id and makes it die.
 */
using System.Collections.Concurrent;
using System.Data.Common;
using System.Linq;
using System.Xml.Serialization;
using HarmonyLib;
using Newtonsoft.Json;
using dravolor.src.client;
using dravolor.src.common.block;
using dravolor.src.common.blockentity;
using dravolor.src.common.entity;
using dravolor.src.common.entitybehavior;
using dravolor.src.common.item;
using dravolor.src.system;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.Common;

namespace dravolor.src {
    public partial class DravoLor : ModSystem {
        public partial class HudHotbar_Patches_ForWand {
            // Hotbar interface element that lets you select a spell cast setting directly from the wand/tool.
            private static void ChangeToSelectSpellTier3(ICoreClientAPI capi, EntityPlayer playerIn, int num) {
                // FORMAT:
                // LIST: ESpellNames | string, int, int, float, float, float, float, float, float inName, sanctumIndex, manaCost, castTime, duration, damage, stats, effect, range

                string transmutation3SpellString = FullSpellDictionary[ESpellNames.transmutation3.ToString()].Id;
                // The locals start as the transmutation3 entry with sanctum slot 0. A num outside
                // 0 to 2 matches none of the branches below, so the call still sends the slot-1
                // spell.
                int transmutation3SpellInt = 0;
                int transmutation3SpellManaCost = FullSpellDictionary[ESpellNames.transmutation3.ToString()].ManaCost;
                float transmutation3SpellCastTime = FullSpellDictionary[ESpellNames.transmutation3.ToString()].CastTime;
                float transmutation3SpellDuration = FullSpellDictionary[ESpellNames.transmutation3.ToString()].Duration;
                float transmutation3SpellDamage = FullSpellDictionary[ESpellNames.transmutation3.ToString()].Damage;
                float transmutation3SpellStats = FullSpellDictionary[ESpellNames.transmutation3.ToString()].Stats;
                float transmutation3SpellEffect = FullSpellDictionary[ESpellNames.transmutation3.ToString()].Effect;
                float transmutation3SpellRange = FullSpellDictionary[ESpellNames.transmutation3.ToString()].Range;

                // num is the zero-based hotbar slot. Each branch rewrites all nine values from a
                // single dictionary entry, so fields from different spells are never mixed.
                if (num == 0) { // Slot 1
                    transmutation3SpellString = FullSpellDictionary[ESpellNames.transmutation3.ToString()].Id;
                    transmutation3SpellInt = 0;
                    transmutation3SpellManaCost = FullSpellDictionary[ESpellNames.transmutation3.ToString()].ManaCost;
                    transmutation3SpellCastTime = FullSpellDictionary[ESpellNames.transmutation3.ToString()].CastTime;
                    transmutation3SpellDuration = FullSpellDictionary[ESpellNames.transmutation3.ToString()].Duration;
                    transmutation3SpellDamage = FullSpellDictionary[ESpellNames.transmutation3.ToString()].Damage;
                    transmutation3SpellStats = FullSpellDictionary[ESpellNames.transmutation3.ToString()].Stats;
                    transmutation3SpellEffect = FullSpellDictionary[ESpellNames.transmutation3.ToString()].Effect;
                    transmutation3SpellRange = FullSpellDictionary[ESpellNames.transmutation3.ToString()].Range;
                }
                // For example, num 1 reads every stat from the serenity2 entry and sends sanctum
                // slot 1, even though the locals keep their transmutation3 names.
                if (num == 1) { // Slot 2
                    transmutation3SpellString = FullSpellDictionary[ESpellNames.serenity2.ToString()].Id;
                    transmutation3SpellInt = 1;
                    transmutation3SpellManaCost = FullSpellDictionary[ESpellNames.serenity2.ToString()].ManaCost;
                    transmutation3SpellCastTime = FullSpellDictionary[ESpellNames.serenity2.ToString()].CastTime;
                    transmutation3SpellDuration = FullSpellDictionary[ESpellNames.serenity2.ToString()].Duration;
                    transmutation3SpellDamage = FullSpellDictionary[ESpellNames.serenity2.ToString()].Damage;
                    transmutation3SpellStats = FullSpellDictionary[ESpellNames.serenity2.ToString()].Stats;
                    transmutation3SpellEffect = FullSpellDictionary[ESpellNames.serenity2.ToString()].Effect;
                    transmutation3SpellRange = FullSpellDictionary[ESpellNames.serenity2.ToString()].Range;
                }
                // Slot 3 reads the entropy1 entry and sends sanctum slot 2. The three branches
                // give a fixed order of transmutation3, serenity2, entropy1 for slots 0, 1 and 2.
                if (num == 2) { // Slot 3
                    transmutation3SpellString = FullSpellDictionary[ESpellNames.entropy1.ToString()].Id;
                    transmutation3SpellInt = 2;
                    transmutation3SpellManaCost = FullSpellDictionary[ESpellNames.entropy1.ToString()].ManaCost;
                    transmutation3SpellCastTime = FullSpellDictionary[ESpellNames.entropy1.ToString()].CastTime;
                    transmutation3SpellDuration = FullSpellDictionary[ESpellNames.entropy1.ToString()].Duration;
                    transmutation3SpellDamage = FullSpellDictionary[ESpellNames.entropy1.ToString()].Damage;
                    transmutation3SpellStats = FullSpellDictionary[ESpellNames.entropy1.ToString()].Stats;
                    transmutation3SpellEffect = FullSpellDictionary[ESpellNames.entropy1.ToString()].Effect;
                    transmutation3SpellRange = FullSpellDictionary[ESpellNames.entropy1.ToString()].Range;
                }

                // The packet is sent on every call, before the side check below, including when
                // num matched no branch and the defaults are sent.
                NetworkHandlerRM.clientChannel.SendPacket<PCPlayerCurrentlySelectedWandTier3SpellSlotNumber>(new PCPlayerCurrentlySelectedWandTier3SpellSlotNumber {
                    inputStringName = transmutation3SpellString,
                    inputIntSanctumSlot = transmutation3SpellInt,
                    inputIntManaCost = transmutation3SpellManaCost,
                    inputFloatCastTime = transmutation3SpellCastTime,
                    inputFloatDuration = transmutation3SpellDuration,
                    inputFloatDamage = transmutation3SpellDamage,
                    inputFloatStats = transmutation3SpellStats,
                    inputFloatEffect = transmutation3SpellEffect,
                    inputFloatRange = transmutation3SpellRange
                });

                // Only the HUD refresh is limited to the client side. The packet send above has no
                // such guard.
                if (playerIn.World.Side.IsClient()) {
                    // ToList iterates a separate snapshot list, so changes to LoadedGuis while the
                    // HUD recomposes don't disturb this loop.
                    foreach (var val in capi.Gui.LoadedGuis.ToList()) {
                        // Only cast-bar HUDs are touched. Each one is recomposed in two steps in a
                        // fixed order: first the whole bar, then its selected-spell icon.
                        if (val is HudPlayerCastBarRM) {
                            ((HudPlayerCastBarRM)val).ComposeGuisAll();
                            ((HudPlayerCastBarRM)val).ComposeGuisSelectedSpellIcon();
                        }
                    }
}
            }

            /// <summary>
            /// Static flag shared by every use of this nested class. It starts false.
            /// </summary>
            private static bool shouldTriggerPacketUpdate = false;
            /// <summary>
            /// Static and public, so it is shared across all callers. It defaults to -1, which lies
            /// outside the slot numbers 0 to 2 handled by ChangeToSelectSpellTier3.
            /// </summary>
            public static int pendingSpellSlotIndex = -1;

            /// <summary>
            /// Fixed key strings for the tier-1 wand's current spell, one for each of the nine
            /// values that the selection packet carries.
            /// </summary>
            protected static string CastingToolWandTier1CurrentlySelectedSpellNameTextOnly { get; } = "entitybehavior-castingtoolwandtier1-currentlyselectedspell-name_rm";
            protected static string CastingToolWandTier1CurrentlySelectedSpellManaCostTextOnly { get; } = "entitybehavior-castingtoolwandtier1-currentlyselectedspell-manacost_rm";
            protected static string CastingToolWandTier1CurrentlySelectedSpellSanctumSlotTextOnly { get; } = "entitybehavior-castingtoolwandtier1-currentlyselectedspell-sanctumslot_rm";
            protected static string CastingToolWandTier1CurrentlySelectedSpellCastTimeTextOnly { get; } = "entitybehavior-castingtoolwandtier1-currentlyselectedspell-casttime_rm";
            protected static string CastingToolWandTier1CurrentlySelectedSpellDurationTextOnly { get; } = "entitybehavior-castingtoolwandtier1-currentlyselectedspell-duration_rm";
            protected static string CastingToolWandTier1CurrentlySelectedSpellDamageTextOnly { get; } = "entitybehavior-castingtoolwandtier1-currentlyselectedspell-damage_rm";
            protected static string CastingToolWandTier1CurrentlySelectedSpellStatsTextOnly { get; } = "entitybehavior-castingtoolwandtier1-currentlyselectedspell-stats_rm";
            protected static string CastingToolWandTier1CurrentlySelectedSpellEffectTextOnly { get; } = "entitybehavior-castingtoolwandtier1-currentlyselectedspell-effect_rm";
            protected static string CastingToolWandTier1CurrentlySelectedSpellRangeTextOnly { get; } = "entitybehavior-castingtoolwandtier1-currentlyselectedspell-range_rm";

            /// <summary>
            /// The same nine keys for the tier-2 wand. They differ from the tier-1 set only in the
            /// tier number inside the string.
            /// </summary>
            protected static string CastingToolWandTier2CurrentlySelectedSpellNameTextOnly { get; } = "entitybehavior-castingtoolwandtier2-currentlyselectedspell-name_rm";
            protected static string CastingToolWandTier2CurrentlySelectedSpellManaCostTextOnly { get; } = "entitybehavior-castingtoolwandtier2-currentlyselectedspell-manacost_rm";
            protected static string CastingToolWandTier2CurrentlySelectedSpellSanctumSlotTextOnly { get; } = "entitybehavior-castingtoolwandtier2-currentlyselectedspell-sanctumslot_rm";
            protected static string CastingToolWandTier2CurrentlySelectedSpellCastTimeTextOnly { get; } = "entitybehavior-castingtoolwandtier2-currentlyselectedspell-casttime_rm";
            protected static string CastingToolWandTier2CurrentlySelectedSpellDurationTextOnly { get; } = "entitybehavior-castingtoolwandtier2-currentlyselectedspell-duration_rm";
            protected static string CastingToolWandTier2CurrentlySelectedSpellDamageTextOnly { get; } = "entitybehavior-castingtoolwandtier2-currentlyselectedspell-damage_rm";
            protected static string CastingToolWandTier2CurrentlySelectedSpellStatsTextOnly { get; } = "entitybehavior-castingtoolwandtier2-currentlyselectedspell-stats_rm";
            protected static string CastingToolWandTier2CurrentlySelectedSpellEffectTextOnly { get; } = "entitybehavior-castingtoolwandtier2-currentlyselectedspell-effect_rm";
            protected static string CastingToolWandTier2CurrentlySelectedSpellRangeTextOnly { get; } = "entitybehavior-castingtoolwandtier2-currentlyselectedspell-range_rm";

            /// <summary>
            /// The tier-3 set matches the nine fields of the packet built in
            /// ChangeToSelectSpellTier3: name, mana cost, sanctum slot, cast time, duration,
            /// damage, stats, effect and range.
            /// </summary>
            protected static string CastingToolWandTier3CurrentlySelectedSpellNameTextOnly { get; } = "entitybehavior-castingtoolwandtier3-currentlyselectedspell-name_rm";
            protected static string CastingToolWandTier3CurrentlySelectedSpellManaCostTextOnly { get; } = "entitybehavior-castingtoolwandtier3-currentlyselectedspell-manacost_rm";
            protected static string CastingToolWandTier3CurrentlySelectedSpellSanctumSlotTextOnly { get; } = "entitybehavior-castingtoolwandtier3-currentlyselectedspell-sanctumslot_rm";
            protected static string CastingToolWandTier3CurrentlySelectedSpellCastTimeTextOnly { get; } = "entitybehavior-castingtoolwandtier3-currentlyselectedspell-casttime_rm";
            protected static string CastingToolWandTier3CurrentlySelectedSpellDurationTextOnly { get; } = "entitybehavior-castingtoolwandtier3-currentlyselectedspell-duration_rm";
            protected static string CastingToolWandTier3CurrentlySelectedSpellDamageTextOnly { get; } = "entitybehavior-castingtoolwandtier3-currentlyselectedspell-damage_rm";
            protected static string CastingToolWandTier3CurrentlySelectedSpellStatsTextOnly { get; } = "entitybehavior-castingtoolwandtier3-currentlyselectedspell-stats_rm";
            protected static string CastingToolWandTier3CurrentlySelectedSpellEffectTextOnly { get; } = "entitybehavior-castingtoolwandtier3-currentlyselectedspell-effect_rm";
            protected static string CastingToolWandTier3CurrentlySelectedSpellRangeTextOnly { get; } = "entitybehavior-castingtoolwandtier3-currentlyselectedspell-range_rm";

        }

        // RUNS WHENEVER AN ENTITY IS LOADED
        private void Event_EntityOnLoaded(Entity entityIn) {
            // Players are excluded even though EntityPlayer is also an agent, so only non-player
            // creatures are checked.
            if (!(entityIn is EntityPlayer) && entityIn is EntityAgent) {
                // Any one of four conditions is enough: the duplicate flag is set, or the
                // duplicate timer, crowd-control counter or crowd-control timer is above zero.
                // Missing attributes read as false or 0, so an entity that never had these states
                // is skipped.
                if (entityIn.WatchedAttributes.GetBool("entity-watchedattribute-spellduplicate-isaduplicate_rm", false) || entityIn.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-spellduplicate-timer_rm", 0) > 0 || entityIn.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm", 0) > 0 || entityIn.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-timer_rm", 0) > 0) {
                    // Without this check, an entity that meets the conditions on more than one
                    // load would get a second copy of the behavior.
                    if (!entityIn.HasBehavior<EntityBehaviorSpecialStatusEffectRM>()) {
                        // Give the special status detection to the entity if it doesn't have it.
                        entityIn.SidedProperties.Behaviors.Add(new EntityBehaviorSpecialStatusEffectRM(entityIn));
                    }
                }
            }
        }

        // Delete player's wand pet if they log out.
        private void Event_PlayerDisconnect(IServerPlayer iServerPlayer) {
            // A disconnecting player may have no entity, in which case there is no pet state to
            // read.
            if (iServerPlayer.Entity != null) {
                EntityPlayer entityPlayer = iServerPlayer.Entity;
                // The pet is removed only when the active flag exists and is true. A missing flag
                // reads as false.
                if (entityPlayer.WatchedAttributes.HasAttribute("player-watchedattributes-pet-isactive_rm") && entityPlayer.WatchedAttributes.GetBool("player-watchedattributes-pet-isactive_rm", false)) {
                    // The pet is found through the entity id stored in the owner's watched
                    // attributes. If that id attribute is absent, the lookup uses 0.
                    Entity entity = entityPlayer.World.GetEntityById(entityPlayer.WatchedAttributes.GetLong("player-watchedattributes-pet-entityid_rm", 0L));
                    // The lookup can return null, for example when no entity with that id is
                    // loaded. In that case nothing is killed.
                    if (entity != null) {
                        // The pet dies with the Expire despawn reason and no damage source. The
                        // owner's pet attributes are left as they are here.
                        entity.Die(EnumDespawnReason.Expire, null);
                    }
                }
            }
        }
    }
}
