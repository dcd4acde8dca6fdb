/*
 * Handles this mod's network packets, with a server handler that takes the sending player and the
 * message and a client handler that takes only the message. On the server, the handlers spawn a
 * requested item stack, recolor a summoned light block entity, restore or reset spell buffs at
 * first login, save buffs at logout, and store stasis buff lists in the player's watched
 * attributes. On the client, the config packets copy server values into the static DravoLor.config
 * so both sides run with the same settings. The remaining handlers are empty, so those packets
 * have an effect on one side only.
 */
using dravolor.src.common.blockentity.spell;
using dravolor.src.system.effects;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.system {
    public partial class NetworkMessageRM {
		
		//----------------------------------------------------------------
		//Apply to Player

        public static void ServerPacketSpawnNewItemStack( IPlayer fromPlayer, PCSpawnNewItemStack networkMessage ) {
			// The flag picks the block or the item registry for the same asset name. The item is
			// cast to CollectibleObject so that both branches of the conditional share a type,
			// because Block already converts to that base class implicitly.
			CollectibleObject collectible = networkMessage.inputBoolIsABlock ? fromPlayer.Entity.World.GetBlock(new AssetLocation(networkMessage.inputStringObjectName)) : (CollectibleObject)fromPlayer.Entity.World.GetItem(new AssetLocation(networkMessage.inputStringObjectName));
			// Nothing spawns for an unknown name or for a size outside 1..MaxStackSize. For
			// example, with a MaxStackSize of 64 a request of 0 or 65 returns here and a request
			// of 64 goes on.
			if ( collectible == null || networkMessage.inputIntStackSize <= 0 || networkMessage.inputIntStackSize > collectible.MaxStackSize ) return;
			if ( networkMessage.inputBoolIsABlock == true ) {
				// The block is looked up again by the same name, and that name already resolved
				// above, so the stack is built from a known block with the checked size.
				ItemStack itemStackStorage = new ItemStack(
                    fromPlayer.Entity.World.GetBlock(new AssetLocation(networkMessage.inputStringObjectName)),
					networkMessage.inputIntStackSize
                );
				// The stack drops as an item entity at the exact double coordinates from the
				// message.
				fromPlayer.Entity.World.SpawnItemEntity(itemStackStorage, new Vec3d(networkMessage.inputDoublePosX,networkMessage.inputDoublePosY,networkMessage.inputDoublePosZ), null);
				return;
			}
			else {
				// This branch mirrors the block branch but builds the stack from the item
				// registry.
				ItemStack itemStackStorage = new ItemStack(
					fromPlayer.Entity.World.GetItem(new AssetLocation(networkMessage.inputStringObjectName)),
					networkMessage.inputIntStackSize
				);
				fromPlayer.Entity.World.SpawnItemEntity(itemStackStorage, new Vec3d(networkMessage.inputDoublePosX,networkMessage.inputDoublePosY,networkMessage.inputDoublePosZ), null);
				return;
			}
        }

        /// <summary>
        /// The spawn happens only on the server, so the client has nothing to apply.
        /// </summary>
        public static void ClientPacketSpawnNewItemStack( PCSpawnNewItemStack networkMessage ) {}

        public static void ServerPacketSpellSummonLightChangeColor( IPlayer fromPlayer, PCSpellSummonLightChangeColor networkMessage ) {
            // The position is built from the message's integers with dimension 0. The handler acts
            // only when the block entity there is a summon light, and any other block entity or an
            // empty position is ignored.
            if (fromPlayer.Entity.World.BlockAccessor.GetBlockEntity(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0)) 
                is BlockEntitySpellSummonLightRM lightBE)
            {
                // The color is stored as the raw string from the message.
                lightBE.ColorOfLight = networkMessage.inputStringColor;

                // The id is read from the same position, so the block is re-set to its own type
                // rather than replaced with a different one.
                fromPlayer.Entity.World.BlockAccessor.ExchangeBlock(//this exchang is pretty garbage but the block wont update for some other reason.
                    fromPlayer.Entity.World.BlockAccessor.GetBlock(new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0)).Id,
                    new BlockPos(networkMessage.inputIntPosX, networkMessage.inputIntPosY, networkMessage.inputIntPosZ, 0)
                );

                // With redrawOnClient set, the new state is pushed to clients and the block is
                // redrawn; a null skipPlayer means no player is left out of the update.
                lightBE.MarkDirty(
                    redrawOnClient: true, 
                    skipPlayer: null 
                );
            }
        }

        public static void ClientPacketSpellSummonLightChangeColor( PCSpellSummonLightChangeColor networkMessage ) {
			//Nothing Needed To Be Done Here
        }

		//----------------------------------------------------------------
		//Apply to Self

        public static void ServerPacketSyncBuffListOnFirstLogin( IPlayer fromPlayer, PCSyncBuffListOnFirstLogin networkMessage ) {
			//Restore spell buff list from lastLogout
			if ( networkMessage.inputStringConvertedBuffListName.Length > 0 ) {
				//Transforming Buff List
				string[] buffListTransformed = fromPlayer.Entity.WatchedAttributes.GetString("player-watchedattributes-bufflistname-fromlastlogout_rm", "").Split(';');
				// Names and durations are stored as two separate semicolon lists that pair by
				// index, so the i-th duration belongs to the i-th spell name.
				string[] buffListDurationTransformed = fromPlayer.Entity.WatchedAttributes.GetString("player-watchedattributes-bufflistduration-fromlastlogout_rm", "").Split(';');
				
				//Verification
				if ( buffListTransformed.Length == 0 ) return;
				// Each entry is restored on its own, so an unknown name or a bad duration skips
				// only that entry and the rest of the list still loads.
				for (int i = 0; i < buffListTransformed.Length; i++) {
					string eachSpellfromBuffList = buffListTransformed[i];
					string eachSpellDurationFromBuffList = buffListDurationTransformed[i];
					
					// Spell names must match keys in FullSpellDictionary exactly.
					if (!DravoLor.FullSpellDictionary.ContainsKey(eachSpellfromBuffList)) {
						RMReferences.Logger($"Unknown spell in buff list: {eachSpellfromBuffList}");
						continue;
					}
					// The invariant culture parses a value such as "12.5" the same way on every
					// server locale, and NumberStyles.Float also accepts a sign, surrounding
					// spaces and exponents such as "1e2".
					if (float.TryParse(eachSpellDurationFromBuffList, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float duration)) {
						// The spell is reapplied through its normal cast-stop path, with zero
						// seconds used and no block or entity target. isFirstLoginRestore is true
						// and the saved duration is passed in, so the buff resumes with its
						// remaining time; a parsed 30.5 becomes a 30.5f override.
						DravoLor.FullSpellDictionary[eachSpellfromBuffList].OnCastStop(
							secondsUsed: 0f,
							itemslot: fromPlayer.Entity.RightHandItemSlot,
							caster: fromPlayer.Entity,
							blockSel: null,
							entitySel: null,
							isFirstLoginRestore: true,
							isRiftRestore: false,
							isForceRestore: false,
							durationOvveride: duration
						);
					} else {
						// When a duration fails to parse, the entry is logged and skipped, and its
						// spell is not restored.
						RMReferences.Logger($"Invalid duration value for {eachSpellfromBuffList}: {eachSpellDurationFromBuffList}");
					}
				}
			}
			else {
				//Reset Any Temp Stats, Temp Buffs, And Attribute Listeners
				StatusEffects statusEffects = new StatusEffects();
				// An empty name string in the message picks this branch, which strips this mod's
				// temporary state instead of restoring anything. Stats and buffs are matched by
				// the code "dravolor".
				statusEffects.ResetAllTempStats( 
					entity: fromPlayer.Entity, 
					clearStatsWithcode: "dravolor" 
				);
				statusEffects.ResetAllTempBuffs( 
					entity: fromPlayer.Entity, 
					clearBuffsWithcode: "dravolor" 
				);
				// These two keys name the attributes under which spell-effect and ticking-spell
				// listeners are registered on the entity.
				statusEffects.ResetAllAttrListeners( 
					entity: fromPlayer.Entity, 
					utilRegisteredListener_spelleffectsKey: "entity-spelleffects-id_rm",
					utilRegisteredListener_tickingspellKey: "entity-tickingspell-id_rm"
				);
				// Here the key is a prefix, so every buff-applied listener under that prefix is
				// reset.
				statusEffects.ResetAllAttrListenersBuffsApplied( 
					entity: fromPlayer.Entity, 
					utilRegisteredListener_spelleffectsBuffAppliedKey: "entity-watchedattributes-spelleffect-"
				);
				// The buff list is cleared as a whole after its listeners have been reset above.
				statusEffects.AttemptBuffListClearWholeList(fromPlayer.Entity);
				// Per-spell buff listeners are reset for every registered spell, whether or not
				// the player had that buff.
				foreach ( string spellName in DravoLor.FullSpellDictionary.Keys ) {
					statusEffects.ResetAllAttrListenersBuffs( 
						entity: fromPlayer.Entity, 
						spellFSSName: spellName
					);
				}
			}
        }

        public static void ClientPacketSyncBuffListOnFirstLogin( PCSyncBuffListOnFirstLogin networkMessage ) {}

        /// <summary>
        /// The content of the message is not read here. The server saves from its own view of the
        /// player's active buffs through the DravoLor mod system.
        /// </summary>
        public static void ServerPacketSyncBuffListOnLogout( IPlayer fromPlayer, PCSyncBuffListOnLogout networkMessage ) {
			//server saves its own buff list from previous login|logout
			fromPlayer.Entity.Api.ModLoader.GetModSystem<DravoLor>().SaveActiveBuffs(fromPlayer.Entity);
        }

        public static void ClientPacketSyncBuffListOnLogout( PCSyncBuffListOnLogout networkMessage ) {}

        /// <summary>
        /// The client's converted strings are stored as they arrive, under stasis keys that are
        /// separate from the last-logout keys read at first login.
        /// </summary>
        public static void ServerPacketSyncBuffListOnStasis( IPlayer fromPlayer, PCSyncBuffListOnStasis networkMessage ) {
			//server saves the buff list from previous stasis
			fromPlayer.Entity.WatchedAttributes.SetString("player-watchedattributes-bufflistname-fromlaststasis_rm", networkMessage.inputStringConvertedBuffListName);
			// Marking the path dirty is what syncs the changed watched attribute to clients;
			// without it the new value would stay on the server only.
			fromPlayer.Entity.WatchedAttributes.MarkPathDirty("player-watchedattributes-bufflistname-fromlaststasis_rm");
			fromPlayer.Entity.WatchedAttributes.SetString("player-watchedattributes-bufflistduration-fromlaststasis_rm", networkMessage.inputStringConvertedBuffListDuration);
			// The duration list is stored and synced the same way, so it stays paired by index
			// with the names.
			fromPlayer.Entity.WatchedAttributes.MarkPathDirty("player-watchedattributes-bufflistduration-fromlaststasis_rm");
        }

        public static void ClientPacketSyncBuffListOnStasis( PCSyncBuffListOnStasis networkMessage ) {}

        /// <summary>
        /// Config values flow only from server to client, so the server ignores this packet.
        /// </summary>
        public static void ServerPacketSyncConfigsAtLoginSettingsGeneral( IPlayer fromPlayer, PCSyncConfigsAtLoginSettingsGeneral networkMessage  ) {}
        /// <summary>
        /// Each field overwrites the client's static config with the server's value, so settings
        /// the client uses, such as mana level scaling and meditation time, match the server.
        /// </summary>
        public static void ClientPacketSyncConfigsAtLoginSettingsGeneral( PCSyncConfigsAtLoginSettingsGeneral networkMessage ) {
			//Attribute Gain
			DravoLor.config.ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER = networkMessage.ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER;
			DravoLor.config.ENTITYBEHAVIOR_MAXMANA_STARTINGPLAYERMANA = networkMessage.ENTITYBEHAVIOR_MAXMANA_STARTINGPLAYERMANA;
			DravoLor.config.ENTITYBEHAVIOR_MAXMANA_TOTALACHIEVABLEPLAYERMANA = networkMessage.ENTITYBEHAVIOR_MAXMANA_TOTALACHIEVABLEPLAYERMANA;

			//Spell Failure
			DravoLor.config.CAN_SPELL_FAILURE_EXPLOSION_AFFECT_BLOCKS = networkMessage.CAN_SPELL_FAILURE_EXPLOSION_AFFECT_BLOCKS;
			DravoLor.config.CAN_SPELL_FAILURE_EXPLOSION_AFFECT_ENTITIES = networkMessage.CAN_SPELL_FAILURE_EXPLOSION_AFFECT_ENTITIES;

			//Meditation
			DravoLor.config.ENTITYBEHAVIOR_MEDITATION_TIMETOACTIVATE = networkMessage.ENTITYBEHAVIOR_MEDITATION_TIMETOACTIVATE;
			DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME = networkMessage.MEDITATIONINSIGHT_RESEARCHTIME;

			//Magic
			DravoLor.config.UNLOCKMAGIC_MINIMUMSTABILITYTOACTIVATE = networkMessage.UNLOCKMAGIC_MINIMUMSTABILITYTOACTIVATE;

			//Magic Event Configs
			DravoLor.config.RIFTACTIVITY_FORCENEWPATTERNONMAGICEVENT = networkMessage.RIFTACTIVITY_FORCENEWPATTERNONMAGICEVENT;
			DravoLor.config.RIFTACTIVITY_FORCESPECIFICPATTERN = networkMessage.RIFTACTIVITY_FORCESPECIFICPATTERN;
		}

        public static void ServerPacketSyncConfigsAtLoginSettingsItemBlock( IPlayer fromPlayer, PCSyncConfigsAtLoginSettingsItemBlock networkMessage  ) {}
        /// <summary>
        /// Item and block settings are copied field by field in the same way, so any new config
        /// field must be added both to the packet and here, or the client keeps its local value.
        /// </summary>
        public static void ClientPacketSyncConfigsAtLoginSettingsItemBlock( PCSyncConfigsAtLoginSettingsItemBlock networkMessage ) {
			DravoLor.config.ITEM_LEYLINERESONATOR_CONNECTIONRANGE = networkMessage.ITEM_LEYLINERESONATOR_CONNECTIONRANGE;
			
			DravoLor.config.ITEM_ESSENCELACRIMA_MAXESSENCE = networkMessage.ITEM_ESSENCELACRIMA_MAXESSENCE;

			DravoLor.config.ITEM_MANALACRIMA_TIER1_MAXMANA = networkMessage.ITEM_MANALACRIMA_TIER1_MAXMANA;
			DravoLor.config.ITEM_MANALACRIMA_TIER2_MAXMANA = networkMessage.ITEM_MANALACRIMA_TIER2_MAXMANA;
			DravoLor.config.ITEM_MANALACRIMA_TIER3_MAXMANA = networkMessage.ITEM_MANALACRIMA_TIER3_MAXMANA;

			DravoLor.config.ITEM_RIFTBLOOMSEED_DROPRATE = networkMessage.ITEM_RIFTBLOOMSEED_DROPRATE;
			DravoLor.config.ITEM_RIFTBLOOMSEED_RIFTANCHOR_DROPRATE = networkMessage.ITEM_RIFTBLOOMSEED_RIFTANCHOR_DROPRATE;
			DravoLor.config.ITEM_RIFTBLOOMSEED_DROPRATE_KNIFE = networkMessage.ITEM_RIFTBLOOMSEED_DROPRATE_KNIFE;
			DravoLor.config.ITEM_RIFTBLOOMSEED_TRANSMUTATION = networkMessage.ITEM_RIFTBLOOMSEED_TRANSMUTATION;

			DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION1_DROPRATE = networkMessage.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION1_DROPRATE;
			DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION1_DROPRATE = networkMessage.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION1_DROPRATE;
			DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION2_DROPRATE = networkMessage.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION2_DROPRATE;
			DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION2_DROPRATE = networkMessage.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION2_DROPRATE;
			DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION3_DROPRATE = networkMessage.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION3_DROPRATE;
			DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION3_DROPRATE = networkMessage.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION3_DROPRATE;

			DravoLor.config.BLOCK_DEVOURINGVOID_IGNOREENTITYMAXHEALTH = networkMessage.BLOCK_DEVOURINGVOID_IGNOREENTITYMAXHEALTH;
			// The ignore list is assigned from the message as a whole rather than merged with the
			// client's own list.
			DravoLor.config.BLOCK_DEVOURINGVOID_IGNOREENTITYLIST = networkMessage.BLOCK_DEVOURINGVOID_IGNOREENTITYLIST;
			DravoLor.config.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_NORUNESTONES = networkMessage.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_NORUNESTONES;
			DravoLor.config.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER1RUNESTONES = networkMessage.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER1RUNESTONES;
			DravoLor.config.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER2RUNESTONES = networkMessage.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER2RUNESTONES;
			DravoLor.config.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER3RUNESTONES = networkMessage.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER3RUNESTONES;
			DravoLor.config.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER4RUNESTONES = networkMessage.BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER4RUNESTONES;

			DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_RUSTYDUST = networkMessage.BLOCK_UTILITY_BURNTIMEAMOUNT_RUSTYDUST;
			DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION = networkMessage.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION;
			DravoLor.config.BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER1 = networkMessage.BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER1;
			DravoLor.config.BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER2 = networkMessage.BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER2;
			DravoLor.config.BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER3 = networkMessage.BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER3;

			DravoLor.config.ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_ENABLED = networkMessage.ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_ENABLED;
			DravoLor.config.ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_MIN = networkMessage.ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_MIN;
			DravoLor.config.ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_MAX = networkMessage.ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_MAX;

			//Rift Spawn Rates
			DravoLor.config.BLOCK_ANCIENTARTIFACT_SPAWNRATE = networkMessage.BLOCK_ANCIENTARTIFACT_SPAWNRATE;

			//Spell Scroll
			DravoLor.config.ITEMSPELLSCROLL_BASE_CASTTIME =  networkMessage.ITEMSPELLSCROLL_BASE_CASTTIME;
			DravoLor.config.ITEMSPELLSCROLL_BASE_CASTTIMETIER1_MODIFIER = networkMessage.ITEMSPELLSCROLL_BASE_CASTTIMETIER1_MODIFIER;
			DravoLor.config.ITEMSPELLSCROLL_BASE_CASTTIMETIER2_MODIFIER = networkMessage.ITEMSPELLSCROLL_BASE_CASTTIMETIER2_MODIFIER;
			DravoLor.config.ITEMSPELLSCROLL_BASE_CASTTIMETIER3_MODIFIER = networkMessage.ITEMSPELLSCROLL_BASE_CASTTIMETIER3_MODIFIER;
			DravoLor.config.ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER1 = networkMessage.ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER1;
			DravoLor.config.ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER2 = networkMessage.ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER2;
			DravoLor.config.ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER3 = networkMessage.ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER3;
			DravoLor.config.ITEMSPELLSCROLL_COST_CREATIONCASTTIME = networkMessage.ITEMSPELLSCROLL_COST_CREATIONCASTTIME;
			DravoLor.config.ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER1 = networkMessage.ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER1;
			DravoLor.config.ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER2 = networkMessage.ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER2;
			DravoLor.config.ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER3 = networkMessage.ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER3;

			DravoLor.config.ITEMCRYSTALLIZEDMEMORY_BASE_EXPGAIN = networkMessage.ITEMCRYSTALLIZEDMEMORY_BASE_EXPGAIN;

			//Block Utility
			DravoLor.config.BLOCK_TALISMANOFWARDING_DURATION = networkMessage.BLOCK_TALISMANOFWARDING_DURATION;
			DravoLor.config.BLOCK_TALISMANOFWARDING_CREATUREMAXHEALTH = networkMessage.BLOCK_TALISMANOFWARDING_CREATUREMAXHEALTH;
			DravoLor.config.BLOCK_TALISMANOFGRACE_DURATION = networkMessage.BLOCK_TALISMANOFGRACE_DURATION;
			DravoLor.config.BLOCK_TALISMANOFRESONANCE_DURATION = networkMessage.BLOCK_TALISMANOFRESONANCE_DURATION;

			//RiftBloom Helper
			DravoLor.config.BLOCK_RIFTBLOOM_GROWTHSPELLINTERACTION = networkMessage.BLOCK_RIFTBLOOM_GROWTHSPELLINTERACTION;
		}

		
        /// <summary>
        /// The server ignores this packet, just like the other config packets.
        /// </summary>
        public static void ServerPacketSyncConfigsAtLoginSettingsRustMage( IPlayer fromPlayer, PCSyncConfigsAtLoginSettingsRustMage networkMessage  ) {}
        /// <summary>
        /// This copies the three rust-mage settings, which include whether all magic and spell
        /// scrolls are limited to mages.
        /// </summary>
        public static void ClientPacketSyncConfigsAtLoginSettingsRustMage( PCSyncConfigsAtLoginSettingsRustMage networkMessage ) {
			DravoLor.config.LOCK_ALL_MAGIC_TO_RUSTMAGE_ONLY = networkMessage.LOCK_ALL_MAGIC_TO_RUSTMAGE_ONLY;
			DravoLor.config.ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER_RUSTMAGE = networkMessage.ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER_RUSTMAGE;
			DravoLor.config.ITEMSPELLSCROLL_RESTRICTEDTOMAGES = networkMessage.ITEMSPELLSCROLL_RESTRICTEDTOMAGES;
		}

        /// <summary>
        /// The server does nothing when it receives this packet.
        /// </summary>
        public static void ServerPacketSyncConfigsAtLoginSettingsRitualWorldMagic( IPlayer fromPlayer, PCSyncConfigsAtLoginSettingsRitualWorldMagic networkMessage  ) {}
    }
}
