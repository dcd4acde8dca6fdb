/*
 * Handles one set of network packets, with a server method that takes the sending player and the
 * message and a client method that takes only the message. Server handlers act in the sender's
 * world: they spawn item stacks at a position, recolor a summoned-light block entity, rebuild or
 * clear a player's buffs at first login, save buffs at logout and store buff strings at stasis.
 * Client handlers for the config packets copy server values into DravoLor.config so client logic
 * uses the server's settings. Buff state passes between handlers through the player entity's
 * WatchedAttributes, under separate logout and stasis keys.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using dravolor.src.common.blockentity.spell;
using dravolor.src.system.effects;
using static dravolor.src.DravoLor;

namespace dravolor.src.system
{
    public partial class NetworkMessageRM
    {
        /// <summary>
        /// Looks up the requested collectible by its code string, checks the requested stack size,
        /// then drops a new item entity at the exact double position given in the message.
        /// </summary>
        public static void ServerPacketSpawnNewItemStack(IPlayer fromPlayer, PCSpawnNewItemStack networkMessage)
        {
            // The flag in the message picks the registry: GetBlock for blocks, GetItem for items.
            // The cast to CollectibleObject gives both branches of the conditional one type. An
            // unknown code yields null, which the next line rejects.
            CollectibleObject collectible = networkMessage.inputBoolIsABlock ? fromPlayer.Entity.World.GetBlock(new AssetLocation(networkMessage.inputStringObjectName)) : (CollectibleObject)fromPlayer.Entity.World.GetItem(new AssetLocation(networkMessage.inputStringObjectName));
            // The stack size must lie in 1..MaxStackSize. For example, with MaxStackSize 64, a
            // request of 64 spawns a stack, while 65, 0 or -3 return without spawning anything.
            if (collectible == null || networkMessage.inputIntStackSize <= 0 || networkMessage.inputIntStackSize > collectible.MaxStackSize) return;
            // The same flag that chose the registry chooses the ItemStack constructor, so the cast
            // to Block or Item matches the object that was actually looked up.
            if (networkMessage.inputBoolIsABlock)
            {
                var blockObj = new ItemStack((Block)collectible, networkMessage.inputIntStackSize);
                // SpawnItemEntity puts the stack into the world as a dropped item at the message
                // coordinates, not at the player's position.
                var result = fromPlayer.Entity.World.SpawnItemEntity(blockObj, new Vec3d(networkMessage.inputDoublePosX, networkMessage.inputDoublePosY, networkMessage.inputDoublePosZ));
            }
            else
            {
                var itemObj = new ItemStack((Item)collectible, networkMessage.inputIntStackSize);
                var result = fromPlayer.Entity.World.SpawnItemEntity(itemObj, new Vec3d(networkMessage.inputDoublePosX, networkMessage.inputDoublePosY, networkMessage.inputDoublePosZ));
            }
        }

        /// <summary>
        /// The client side of this packet does nothing. Only the server spawns the stack.
        /// </summary>
        public static void ClientPacketSpawnNewItemStack(PCSpawnNewItemStack networkMessage)
        {

        }
        
        /// <summary>
        /// Changes the color of a summoned light at an integer block position. If the block entity
        /// there is missing or is not a BlockEntitySpellSummonLightRM, the `as` cast gives null and
        /// nothing happens.
        /// </summary>
        public static void ServerPacketSpellSummonLightChangeColor(IPlayer fromPlayer, PCSpellSummonLightChangeColor networkMessage)
        {
            var blockEntity = fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ)) as BlockEntitySpellSummonLightRM;
            if (blockEntity != null)
            {
                // The color is stored as the string sent by the client, with no check on its
                // content here.
                blockEntity.ColorOfLight = networkMessage.inputStringColor;
                // ExchangeBlock replaces the block at a position while keeping its block entity.
                // Passing the block's own id leaves the block type the same but makes the world
                // process that position again after the color change. The position is rebuilt from
                // the same three message coordinates each time.
                fromPlayer.Entity.World.BlockAccessor.ExchangeBlock(fromPlayer.Entity.World.BlockAccessor.GetBlock(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ)).Id, new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ));
                // MarkDirty(true) sends the changed block entity to clients and asks them to
                // redraw it, so the new color appears there too.
                blockEntity.MarkDirty(true);
            }
        }

        public static void ClientPacketSpellSummonLightChangeColor(PCSpellSummonLightChangeColor networkMessage)
        {

        }

        /// <summary>
        /// Chooses between two paths at first login. If the message's buff-name string is
        /// non-empty, the buffs saved at the last logout are reapplied. If it is empty, all
        /// temporary stats, buffs and listeners are cleared. The message string only decides which
        /// path runs; the names and durations themselves come from the player's watched attributes.
        /// </summary>
        public static void ServerPacketSyncBuffListOnFirstLogin(IPlayer fromPlayer, PCSyncBuffListOnFirstLogin networkMessage)
        {
            if (networkMessage.inputStringConvertedBuffListName.Length > 0)
            {
                // split the names and durations the server saved at the last logout
                string[] bufflistNamearray = fromPlayer.Entity.WatchedAttributes.GetString("player-watchedattributes-bufflistname-fromlastlogout_rm", "").Split(';');
                // Durations are split the same way as names and paired with them by index. For
                // example, names "a;b" and durations "30;12.5" give a→30 and b→12.5. A missing
                // attribute defaults to "", which splits into one empty name.
                string[] bufflistDurationarray = fromPlayer.Entity.WatchedAttributes.GetString("player-watchedattributes-bufflistduration-fromlastlogout_rm", "").Split(';');

                if (bufflistNamearray.Length == 0)
                {
                    return;
                }

                // The durations array is indexed with the same i as the names, so it needs at
                // least as many entries as the name list.
                for (int i=0; i < bufflistNamearray.Length; i++)
                {
                    string spellname = bufflistNamearray[i];
                    string spellduration = bufflistDurationarray[i];

                    // Names that are not keys in FullSpellDictionary, including the empty name
                    // from an unset attribute, are logged and skipped. The rest of the list is
                    // still processed.
                    if (!DravoLor.FullSpellDictionary.ContainsKey(spellname))
                    {
                        RMReferences.Logger("Unknown spell in buff list: " + spellname);
                        continue;
                    }
                    // The duration is parsed with the invariant culture, so "12.5" parses on every
                    // client locale. A value such as "12,5" fails and goes to the log line in the
                    // else branch.
                    if (float.TryParse(spellduration, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float valueToastup))
                    {
                        // The log line includes the world side, so server and client runs of this
                        // code can be told apart.
                        RMReferences.Logger($"================================================ {fromPlayer.Entity.World.Side} Applying {spellname} with duration {valueToastup}");
                        // Reapplies the spell through its OnCastStop. The call passes a cast time
                        // of 0, the player's right-hand slot and entity, and the parsed duration
                        // as the ninth argument.
                        DravoLor.FullSpellDictionary[spellname].OnCastStop(0f, fromPlayer.Entity.RightHandItemSlot, fromPlayer.Entity, null, null, true, false, false, valueToastup, false);
                    }
                    else
                    {
                        // A bad duration skips only this spell. Later entries in the list are
                        // still applied.
                        RMReferences.Logger("Invalid duration value for "+spellname+": " + spellduration);
                    }
                }
            }
            else
            {
                // A new StatusEffectsRM helper is created for the reset. Temporary stats and buffs
                // under the "dravolor" key are cleared first.
                var statusEffects = new StatusEffectsRM();
                statusEffects.ResetAllTempStats(fromPlayer.Entity, "dravolor");
                statusEffects.ResetAllTempBuffs(fromPlayer.Entity, "dravolor");

                // finish it by resetting all attrlisteners
                statusEffects.ResetAllAttrListeners(fromPlayer.Entity, "entity-spelleffects-id_rm", "entity-tickingspell-id_rm");
                // Listeners are reset after the stats and buffs, and then the whole buff list is
                // cleared. The per-spell pass below finishes the reset.
                statusEffects.ResetAllAttrListenersBuffs(fromPlayer.Entity, "entity-watchedattributes-spelleffect-");
                statusEffects.AttemptBuffListClearWholeList(fromPlayer.Entity);


                // attrlisteners for bufflist
                foreach (string spellname in DravoLor.FullSpellDictionary.Keys)
                {
                    // Resets buff listeners once for every spell name in FullSpellDictionary, so
                    // every known spell is covered whether or not the player had it active.
                    statusEffects.ResetAllAttrListenersBuffs(fromPlayer.Entity, spellname);
                }
            }
        }

        public static void ClientPacketSyncBuffListOnFirstLogin(PCSyncBuffListOnFirstLogin networkMessage)
        {

        }

        /// <summary>
        /// The logout packet's fields are not read. The mod system's SaveActiveBuffs decides what
        /// to store for the player's entity.
        /// </summary>
        public static void ServerPacketSyncBuffListOnLogout(IPlayer fromPlayer, PCSyncBuffListOnLogout networkMessage)
        {
            fromPlayer.Entity.Api.ModLoader.GetModSystem<DravoLor>().SaveActiveBuffs(fromPlayer.Entity);
        }

        public static void ClientPacketSyncBuffListOnLogout(PCSyncBuffListOnLogout networkMessage)
        {

        }

        public static void ServerPacketSyncBuffListOnStasis(IPlayer fromPlayer, PCSyncBuffListOnStasis networkMessage)
        {
            // Stores the name and duration strings exactly as sent, under stasis keys that are
            // separate from the logout keys read at first login. Each SetString is followed by
            // MarkPathDirty so the changed watched attribute is synced to clients.
            fromPlayer.Entity.WatchedAttributes.SetString("player-watchedattributes-bufflistname-fromlaststasis_rm", networkMessage.inputStringConvertedBuffListName);
            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("player-watchedattributes-bufflistname-fromlaststasis_rm");
            fromPlayer.Entity.WatchedAttributes.SetString("player-watchedattributes-bufflistduration-fromlaststasis_rm", networkMessage.inputStringConvertedBuffListDuration);
            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("player-watchedattributes-bufflistduration-fromlaststasis_rm");
        }

        /// <summary>
        /// Nothing happens client side. The server keeps the stasis strings.
        /// </summary>
        public static void ClientPacketSyncBuffListOnStasis(PCSyncBuffListOnStasis networkMessage)
        {

        }

        /// <summary>
        /// Config values move only from server to client, so the server handler for this packet is
        /// empty.
        /// </summary>
        public static void ServerPacketSyncConfigsAtLoginSettingsGeneral(IPlayer fromPlayer, PCSyncConfigsAtLoginSettingsGeneral networkMessage)
        {
        }

        public static void ClientPacketSyncConfigsAtLoginSettingsGeneral(PCSyncConfigsAtLoginSettingsGeneral networkMessage)
        {
            // Each listed field in the message overwrites the field of the same name in
            // DravoLor.config, including the PvP switch, the mana and experience settings, the
            // failure-explosion flags, the meditation timings and the rift pattern options. Config
            // fields not named here keep their client-side values.
            var localConfig = DravoLor.config;
            localConfig.MAGICSYSTEM_PVP_ENABLED = networkMessage.MAGICSYSTEM_PVP_ENABLED;
            localConfig.ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER = networkMessage.ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER;
            localConfig.ENTITYBEHAVIOR_MAXMANA_STARTINGPLAYERMANA = networkMessage.ENTITYBEHAVIOR_MAXMANA_STARTINGPLAYERMANA;
            localConfig.ENTITYBEHAVIOR_MAXMANA_TOTALACHIEVABLEPLAYERMANA = networkMessage.ENTITYBEHAVIOR_MAXMANA_TOTALACHIEVABLEPLAYERMANA;
            localConfig.CAN_SPELL_FAILURE_EXPLOSION_AFFECT_BLOCKS = networkMessage.CAN_SPELL_FAILURE_EXPLOSION_AFFECT_BLOCKS;
            localConfig.CAN_SPELL_FAILURE_EXPLOSION_AFFECT_ENTITIES = networkMessage.CAN_SPELL_FAILURE_EXPLOSION_AFFECT_ENTITIES;
            localConfig.ENTITYBEHAVIOR_MEDITATION_TIMETOACTIVATE = networkMessage.ENTITYBEHAVIOR_MEDITATION_TIMETOACTIVATE;
            localConfig.MEDITATIONINSIGHT_RESEARCHTIME = networkMessage.MEDITATIONINSIGHT_RESEARCHTIME;
            localConfig.UNLOCKMAGIC_MINIMUMSTABILITYTOACTIVATE = networkMessage.UNLOCKMAGIC_MINIMUMSTABILITYTOACTIVATE;
            localConfig.RIFTACTIVITY_FORCENEWPATTERNONMAGICEVENT = networkMessage.RIFTACTIVITY_FORCENEWPATTERNONMAGICEVENT;
            localConfig.RIFTACTIVITY_FORCESPECIFICPATTERN = networkMessage.RIFTACTIVITY_FORCESPECIFICPATTERN;
        }

        /// <summary>
        /// The server ignores this packet. It exists so the item and block settings can be sent to
        /// clients.
        /// </summary>
        public static void ServerPacketSyncConfigsAtLoginSettingsItemBlock(IPlayer fromPlayer, PCSyncConfigsAtLoginSettingsItemBlock networkMessage)
        {
        }

        public static void ClientPacketSyncConfigsAtLoginSettingsItemBlock(PCSyncConfigsAtLoginSettingsItemBlock networkMessage)
        {
            // Copies item and block tuning values into the client config one field at a time.
            // These cover lacrima capacities, riftbloom and rust crystal drop rates, devouring
            // void rates per runestone tier, burn times, grimoire and scroll costs and
            // durabilities, talisman durations and repair kit amounts.
            var localConfig = DravoLor.config;
            localConfig.ITEM_LEYLINERESONATOR_CONNECTIONRANGE = networkMessage.ITEM_LEYLINERESONATOR_CONNECTIONRANGE;
            localConfig.ITEM_ESSENCELACRIMA_MAXESSENCE = networkMessage.ITEM_ESSENCELACRIMA_MAXESSENCE;
            localConfig.ITEM_MANALACRIMA_TIER1_MAXMANA = networkMessage.ITEM_MANALACRIMA_TIER1_MAXMANA;
            localConfig.ITEM_MANALACRIMA_TIER2_MAXMANA = networkMessage.ITEM_MANALACRIMA_TIER2_MAXMANA;
            localConfig.ITEM_MANALACRIMA_TIER3_MAXMANA = networkMessage.ITEM_MANALACRIMA_TIER3_MAXMANA;
            localConfig.ITEM_RIFTBLOOMSEED_DROPRATE = networkMessage.ITEM_RIFTBLOOMSEED_DROPRATE;
            localConfig.ITEM_RIFTBLOOMSEED_RIFTANCHOR_DROPRATE = networkMessage.ITEM_RIFTBLOOMSEED_RIFTANCHOR_DROPRATE;
            localConfig.ITEM_RIFTBLOOMSEED_DROPRATE_KNIFE = networkMessage.ITEM_RIFTBLOOMSEED_DROPRATE_KNIFE;
            localConfig.ITEM_RIFTBLOOMSEED_TRANSMUTATION = networkMessage.ITEM_RIFTBLOOMSEED_TRANSMUTATION;
            localConfig.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION1_DROPRATE = networkMessage.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION1_DROPRATE;
            localConfig.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION1_DROPRATE = networkMessage.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION1_DROPRATE;
            localConfig.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION2_DROPRATE = networkMessage.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION2_DROPRATE;
            localConfig.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION2_DROPRATE = networkMessage.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION2_DROPRATE;
            localConfig.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION3_DROPRATE = networkMessage.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION3_DROPRATE;
            localConfig.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION3_DROPRATE = networkMessage.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION3_DROPRATE;
            localConfig.BLOCK_DEVOURINGVOID_IGNOREENTITYMAXHEALTH = networkMessage.BLOCK_DEVOURINGVOID_IGNOREENTITYMAXHEALTH;
            localConfig.BLOCK_DEVOURINGVOID_IGNOREENTITYLIST = networkMessage.BLOCK_DEVOURINGVOID_IGNOREENTITYLIST;
            localConfig.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_NORUNESTONES = networkMessage.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_NORUNESTONES;
            localConfig.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER1RUNESTONES = networkMessage.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER1RUNESTONES;
            localConfig.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER2RUNESTONES = networkMessage.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER2RUNESTONES;
            localConfig.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER3RUNESTONES = networkMessage.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER3RUNESTONES;
            localConfig.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER4RUNESTONES = networkMessage.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER4RUNESTONES;
            localConfig.BLOCK_UTILITY_BURNTIMEAMOUNT_RUSTYDUST = networkMessage.BLOCK_UTILITY_BURNTIMEAMOUNT_RUSTYDUST;
            localConfig.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION = networkMessage.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION;
            localConfig.BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER1 = networkMessage.BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER1;
            localConfig.BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER2 = networkMessage.BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER2;
            localConfig.BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER3 = networkMessage.BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER3;
            localConfig.ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_ENABLED = networkMessage.ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_ENABLED;
            localConfig.ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_MIN = networkMessage.ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_MIN;
            localConfig.ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_MAX = networkMessage.ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_MAX;
            localConfig.BLOCK_ANCIENTARTIFACT_SPAWNRATE = networkMessage.BLOCK_ANCIENTARTIFACT_SPAWNRATE;
            localConfig.ITEMSPELLSCROLL_BASE_CASTTIME = networkMessage.ITEMSPELLSCROLL_BASE_CASTTIME;
            localConfig.ITEMSPELLSCROLL_BASE_CASTTIMETIER1_MODIFIER = networkMessage.ITEMSPELLSCROLL_BASE_CASTTIMETIER1_MODIFIER;
            localConfig.ITEMSPELLSCROLL_BASE_CASTTIMETIER2_MODIFIER = networkMessage.ITEMSPELLSCROLL_BASE_CASTTIMETIER2_MODIFIER;
            localConfig.ITEMSPELLSCROLL_BASE_CASTTIMETIER3_MODIFIER = networkMessage.ITEMSPELLSCROLL_BASE_CASTTIMETIER3_MODIFIER;
            localConfig.ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER1 = networkMessage.ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER1;
            localConfig.ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER2 = networkMessage.ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER2;
            localConfig.ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER3 = networkMessage.ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER3;
            localConfig.ITEMSPELLSCROLL_COST_CREATIONCASTTIME = networkMessage.ITEMSPELLSCROLL_COST_CREATIONCASTTIME;
            localConfig.ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER1 = networkMessage.ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER1;
            localConfig.ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER2 = networkMessage.ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER2;
            localConfig.ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER3 = networkMessage.ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER3;
            localConfig.ITEMCRYSTALLIZEDMEMORY_BASE_EXPGAIN = networkMessage.ITEMCRYSTALLIZEDMEMORY_BASE_EXPGAIN;
            localConfig.BLOCK_TALISMANOFWARDING_DURATION = networkMessage.BLOCK_TALISMANOFWARDING_DURATION;
            localConfig.BLOCK_TALISMANOFWARDING_CREATUREMAXHEALTH = networkMessage.BLOCK_TALISMANOFWARDING_CREATUREMAXHEALTH;
            localConfig.BLOCK_TALISMANOFGRACE_DURATION = networkMessage.BLOCK_TALISMANOFGRACE_DURATION;
            localConfig.BLOCK_TALISMANOFRESONANCE_DURATION = networkMessage.BLOCK_TALISMANOFRESONANCE_DURATION;
            localConfig.BLOCK_RIFTBLOOM_GROWTHSPELLINTERACTION = networkMessage.BLOCK_RIFTBLOOM_GROWTHSPELLINTERACTION;
            localConfig.ITEM_MAGICALREPAIRKIT_TOOLFOCUS_DURABILITYAMOUNT = networkMessage.ITEM_MAGICALREPAIRKIT_TOOLFOCUS_DURABILITYAMOUNT;
            localConfig.ITEM_MAGICALREPAIRKIT_APPRENTICEARMOR_DURABILITYAMOUNT = networkMessage.ITEM_MAGICALREPAIRKIT_APPRENTICEARMOR_DURABILITYAMOUNT;
            localConfig.ITEM_MAGICALREPAIRKIT_MAGICIANSARMOR_DURABILITYAMOUNT = networkMessage.ITEM_MAGICALREPAIRKIT_MAGICIANSARMOR_DURABILITYAMOUNT;
            localConfig.ITEM_MAGICALREPAIRKIT_ARCHMAGEARMOR_DURABILITYAMOUNT = networkMessage.ITEM_MAGICALREPAIRKIT_ARCHMAGEARMOR_DURABILITYAMOUNT;
            localConfig.ITEM_MAGICALREPAIRKIT_ARMORARMTIER1_DURABILITYAMOUNT = networkMessage.ITEM_MAGICALREPAIRKIT_ARMORARMTIER1_DURABILITYAMOUNT;
            localConfig.ITEM_MAGICALREPAIRKIT_ARMORARMTIER2_DURABILITYAMOUNT = networkMessage.ITEM_MAGICALREPAIRKIT_ARMORARMTIER2_DURABILITYAMOUNT;
            localConfig.ITEM_MAGICALREPAIRKIT_ARMORARMTIER3_DURABILITYAMOUNT = networkMessage.ITEM_MAGICALREPAIRKIT_ARMORARMTIER3_DURABILITYAMOUNT;
            localConfig.ITEM_MAGICALREPAIRKIT_ARMORNECKTIER1_DURABILITYAMOUNT = networkMessage.ITEM_MAGICALREPAIRKIT_ARMORNECKTIER1_DURABILITYAMOUNT;
            localConfig.ITEM_MAGICALREPAIRKIT_ARMORNECKTIER2_DURABILITYAMOUNT = networkMessage.ITEM_MAGICALREPAIRKIT_ARMORNECKTIER2_DURABILITYAMOUNT;
            localConfig.ITEM_MAGICALREPAIRKIT_ARMORNECKTIER3_DURABILITYAMOUNT = networkMessage.ITEM_MAGICALREPAIRKIT_ARMORNECKTIER3_DURABILITYAMOUNT;
            localConfig.ITEM_MAGICALREPAIRKIT_ARMORWAISTTIER1_DURABILITYAMOUNT = networkMessage.ITEM_MAGICALREPAIRKIT_ARMORWAISTTIER1_DURABILITYAMOUNT;
            localConfig.ITEM_MAGICALREPAIRKIT_ARMORWAISTTIER2_DURABILITYAMOUNT = networkMessage.ITEM_MAGICALREPAIRKIT_ARMORWAISTTIER2_DURABILITYAMOUNT;
            localConfig.ITEM_MAGICALREPAIRKIT_ARMORWAISTTIER3_DURABILITYAMOUNT = networkMessage.ITEM_MAGICALREPAIRKIT_ARMORWAISTTIER3_DURABILITYAMOUNT;
            localConfig.ITEM_MAGICALREPAIRKIT_UNDEFINED_DURABILITYAMOUNT = networkMessage.ITEM_MAGICALREPAIRKIT_UNDEFINED_DURABILITYAMOUNT;
        }

        /// <summary>
        /// The server handler is empty. Rust mage settings are only received by clients.
        /// </summary>
        public static void ServerPacketSyncConfigsAtLoginSettingsRustMage(IPlayer fromPlayer, PCSyncConfigsAtLoginSettingsRustMage networkMessage)
        {
        }

        public static void ClientPacketSyncConfigsAtLoginSettingsRustMage(PCSyncConfigsAtLoginSettingsRustMage networkMessage)
        {
            // Copies the three rust mage settings: the rust-mage-only lock, its experience
            // multiplier and the scroll restriction. Clients then see the same restriction the
            // server enforces.
            var localConfig = DravoLor.config;
            localConfig.LOCK_ALL_MAGIC_TO_RUSTMAGE_ONLY = networkMessage.LOCK_ALL_MAGIC_TO_RUSTMAGE_ONLY;
            localConfig.ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER_RUSTMAGE = networkMessage.ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER_RUSTMAGE;
            localConfig.ITEMSPELLSCROLL_RESTRICTEDTOMAGES = networkMessage.ITEMSPELLSCROLL_RESTRICTEDTOMAGES;
        }

        /// <summary>
        /// The server does nothing when it receives this ritual world magic config packet.
        /// </summary>
        public static void ServerPacketSyncConfigsAtLoginSettingsRitualWorldMagic(IPlayer fromPlayer, PCSyncConfigsAtLoginSettingsRitualWorldMagic networkMessage)
        {
        }
    }
}
