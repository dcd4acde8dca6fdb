/*
 * Keeps a player's magic stats in step with what they wear, and cuts incoming rust-element damage
 * using the same gear. When a player joins on the server, it recomputes stats on every
 * character-inventory change and hooks the health behavior's damage callback. The recompute walks
 * every slot, drops gear that is not soul-bound to the wearer, applies essence exhaustion when a
 * school is lost from the slot-7 attunement core, sums item modifiers and writes the totals to
 * entity stats and watched attributes. On damage, held magic shields are tried first, then one
 * randomly picked worn item reduces the damage and loses durability.
 */
using dravolor.src.common.collectiblebehavior;
using dravolor.src.system.effects;
using dravolor.src.system.enums.spells;
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Util;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.API.MathTools;
using Vintagestory.API.Config;

namespace dravolor.src.system.modsystems
{
	/// <summary>
	/// Server-side wiring for wearable magic stats and magic damage mitigation; the only state it
	/// keeps is the API handle and a status-effect helper.
	/// </summary>
	public class ModSystemWearableMagicStatsRM : ModSystem
	{
		public override bool ShouldLoad(EnumAppSide forSide)
		{
			return true;
		}

		/// <summary>
		/// Stores the API on both sides, because handleDamaged reads Side, Rand, ModLoader and
		/// World from it.
		/// </summary>
		public override void Start(ICoreAPI api)
		{
			this.api = api;
		}

		public override void StartClientSide(ICoreClientAPI api)
		{
			base.StartClientSide(api);
		}

		/// <summary>
		/// Only the server subscribes to player joins, so all stat recomputation and damage
		/// handling below runs from server events.
		/// </summary>
		public override void StartServerSide(ICoreServerAPI api)
		{
			base.StartServerSide(api);
			api.Event.PlayerJoin += new PlayerDelegate(this.Event_PlayerJoinServer);
		}

		/// <summary>
		/// Hooks one player's character inventory and health on join, then computes their stats
		/// once so gear worn at login counts immediately.
		/// </summary>
		private void Event_PlayerJoinServer(IServerPlayer byPlayer)
		{
			IInventory inv = byPlayer.InventoryManager.GetOwnInventory("character");
			// Any slot change, even one unrelated to magic, triggers a full recompute of every
			// slot rather than an update for that slot alone.
			inv.SlotModified += delegate(int slotid)
			{
				this.UpdateWearableStats(inv, byPlayer.Entity);
			};
			EntityBehaviorHealth behavior = byPlayer.Entity.GetBehavior<EntityBehaviorHealth>();
			if (behavior != null)
			{
				// The value this delegate returns becomes the damage the health behavior applies,
				// so handleDamaged can lower it to zero.
				behavior.onDamaged += delegate(float dmg, DamageSource dmgSource)
				{
					return this.handleDamaged(byPlayer, dmg, dmgSource);
				};
			}
			// Runs after the hooks are attached, so the stats are set before the first slot
			// change.
			this.UpdateWearableStats(inv, byPlayer.Entity);
		}

		/// <summary>
		/// Rebuilds every total from zero on each call, so a removed item simply stops
		/// contributing. Slot 7 drives the attunement-core and exhaustion rules, slot 10 can clear
		/// effects, and every slot holding an item with the stats-display behavior adds to the
		/// sums.
		/// </summary>
		public void UpdateWearableStats(IInventory inv, EntityPlayer player)
		{
			MagicStatModifiers modifiers = new MagicStatModifiers();
			foreach (ItemSlot itemSlot in inv)
			{
				// An item with the soulbind behavior is dropped at the player's feet unless it is
				// marked soulbound and its stored player id equals this player's UID; a missing id
				// reads as "none", which never matches.
				if (!itemSlot.Empty && itemSlot.Itemstack.Item.HasBehavior<CollectibleBehaviorWearableSoulbindRM>(false) && (!itemSlot.Itemstack.Attributes.HasAttribute("item-attribute-soulbound_rm") || !itemSlot.Itemstack.Attributes.GetBool("item-attribute-soulbound_rm", false) || !player.PlayerUID.Equals(itemSlot.Itemstack.Attributes.GetString("item-attribute-soulbound-playerid_rm", "none"))))
				{
					RMUtilities.ServerToPlayerSendMessage(player, "msg-world-droppedarmornotsoulbound");
					itemSlot.Inventory.DropSlots(player.Pos.XYZ, new int[]
					{
						itemSlot.Inventory.GetSlotId(itemSlot)
					});
				}
				// Only slot 7 takes part in attunement-core tracking; the previous core's code
				// path is kept in a watched attribute so it survives between calls.
				if (inv.GetSlotId(itemSlot).Equals(7))
				{
					// "empty" is the default and the reset value, and it contains no school token,
					// so no exhaustion is applied the first time a core is equipped.
					string oldAttunementCoreEmblemLookup = player.WatchedAttributes.GetString("entitybehavior-debuff-essenceexhaustion-previousequippedemblem_rm", "empty");
					if (itemSlot.Empty)
					{
						// Emptying the slot after wearing a core applies exhaustion only when at
						// most one second of it remains, so the debuff is not applied again while
						// an earlier one is still running.
						if (oldAttunementCoreEmblemLookup.Contains("attunementcore-"))
						{
							string effectName = ESpellNames.essenceexhaustion.ToString();
							long remainingMilliseconds = this.StatusEffects.GetEffectRemainingMilliseconds(player, effectName);
							if (remainingMilliseconds <= 1000L)
							{
								player.WatchedAttributes.SetBool("entitybehavior-debuff-essenceexhaustion-eligible_rm", true);
								player.WatchedAttributes.MarkPathDirty("entitybehavior-debuff-essenceexhaustion-eligible_rm");
								RMHelpers.ApplySpecificDebuff(ESpellNames.essenceexhaustion.ToString(), (int)DravoLor.configSpell.ESSENCEEXHAUSTION_BASE_DURATION, player);
							}
						}
						// Reset so that a later re-equip compares against no previous core.
						player.WatchedAttributes.SetString("entitybehavior-debuff-essenceexhaustion-previousequippedemblem_rm", "empty");
						player.WatchedAttributes.MarkPathDirty("entitybehavior-debuff-essenceexhaustion-previousequippedemblem_rm");
					}
					else
					{
						string currentAttunementCoreEmblemLookup = itemSlot.Itemstack.Collectible.Code.Path;
						// A core counts only in the dravolor domain with "attunementcore-"
						// in its path; other items go to the else branch.
						if (itemSlot.Itemstack.Collectible.Code.Domain.Equals("dravolor") && currentAttunementCoreEmblemLookup.Contains("attunementcore-"))
						{
							// Each school token checked separately: exhaustion is applied once for
							// every school the old core had and the new one lacks. For example,
							// going from an "-evocation" core to an "-alteration" core applies it
							// once, through the evocation check, and moving to a core with the
							// same tokens applies none.
							if (!currentAttunementCoreEmblemLookup.Contains("-evocation") && oldAttunementCoreEmblemLookup.Contains("-evocation"))
							{
								player.WatchedAttributes.SetBool("entitybehavior-debuff-essenceexhaustion-eligible_rm", true);
								player.WatchedAttributes.MarkPathDirty("entitybehavior-debuff-essenceexhaustion-eligible_rm");
								RMHelpers.ApplySpecificDebuff(ESpellNames.essenceexhaustion.ToString(), (int)DravoLor.configSpell.ESSENCEEXHAUSTION_BASE_DURATION, player);
							}
							if (!currentAttunementCoreEmblemLookup.Contains("-alteration") && oldAttunementCoreEmblemLookup.Contains("-alteration"))
							{
								player.WatchedAttributes.SetBool("entitybehavior-debuff-essenceexhaustion-eligible_rm", true);
								player.WatchedAttributes.MarkPathDirty("entitybehavior-debuff-essenceexhaustion-eligible_rm");
								RMHelpers.ApplySpecificDebuff(ESpellNames.essenceexhaustion.ToString(), (int)DravoLor.configSpell.ESSENCEEXHAUSTION_BASE_DURATION, player);
							}
							if (!currentAttunementCoreEmblemLookup.Contains("-incantation") && oldAttunementCoreEmblemLookup.Contains("-incantation"))
							{
								player.WatchedAttributes.SetBool("entitybehavior-debuff-essenceexhaustion-eligible_rm", true);
								player.WatchedAttributes.MarkPathDirty("entitybehavior-debuff-essenceexhaustion-eligible_rm");
								RMHelpers.ApplySpecificDebuff(ESpellNames.essenceexhaustion.ToString(), (int)DravoLor.configSpell.ESSENCEEXHAUSTION_BASE_DURATION, player);
							}
							if (!currentAttunementCoreEmblemLookup.Contains("-conjuration") && oldAttunementCoreEmblemLookup.Contains("-conjuration"))
							{
								player.WatchedAttributes.SetBool("entitybehavior-debuff-essenceexhaustion-eligible_rm", true);
								player.WatchedAttributes.MarkPathDirty("entitybehavior-debuff-essenceexhaustion-eligible_rm");
								RMHelpers.ApplySpecificDebuff(ESpellNames.essenceexhaustion.ToString(), (int)DravoLor.configSpell.ESSENCEEXHAUSTION_BASE_DURATION, player);
							}
							// The new core's path becomes the baseline for the next comparison.
							player.WatchedAttributes.SetString("entitybehavior-debuff-essenceexhaustion-previousequippedemblem_rm", currentAttunementCoreEmblemLookup);
							player.WatchedAttributes.MarkPathDirty("entitybehavior-debuff-essenceexhaustion-previousequippedemblem_rm");
						}
						else
						{
							// Swapping a core for some other item counts as losing it, so
							// exhaustion is applied without the one-second check used when the
							// slot is emptied.
							if (oldAttunementCoreEmblemLookup.Contains("attunementcore-"))
							{
								player.WatchedAttributes.SetBool("entitybehavior-debuff-essenceexhaustion-eligible_rm", true);
								player.WatchedAttributes.MarkPathDirty("entitybehavior-debuff-essenceexhaustion-eligible_rm");
								RMHelpers.ApplySpecificDebuff(ESpellNames.essenceexhaustion.ToString(), (int)DravoLor.configSpell.ESSENCEEXHAUSTION_BASE_DURATION, player);
							}
							player.WatchedAttributes.SetString("entitybehavior-debuff-essenceexhaustion-previousequippedemblem_rm", "empty");
							player.WatchedAttributes.MarkPathDirty("entitybehavior-debuff-essenceexhaustion-previousequippedemblem_rm");
						}
					}
					// Runs after the checks above, so while exhaustion is reported as running, any
					// item whose path has "attunementcore-" is dropped from slot 7, whatever its
					// domain.
					string effectName2 = ESpellNames.essenceexhaustion.ToString();
					long remainingMilliseconds2 = this.StatusEffects.GetEffectRemainingMilliseconds(player, effectName2);
					if (remainingMilliseconds2 > 0L && !itemSlot.Empty && itemSlot.Itemstack.Collectible.Code.Path.Contains("attunementcore-"))
					{
						RMUtilities.ServerToPlayerSendMessage(player, "msg-world-droppedattunementcoreduetoexhaustion");
						itemSlot.Inventory.DropSlots(player.Pos.XYZ, new int[]
						{
							itemSlot.Inventory.GetSlotId(itemSlot)
						});
					}
				}
				if (!itemSlot.Empty && itemSlot.Itemstack.Item.HasBehavior<CollectibleBehaviorMagicEquipStatsDisplayRM>(false))
				{
					CollectibleBehaviorMagicEquipStatsDisplayRM CBMEB = itemSlot.Itemstack.Item.GetBehavior<CollectibleBehaviorMagicEquipStatsDisplayRM>();
					if (CBMEB != null)
					{
						// A "-heartofharmony" item in slot 10 clears these four effects on every
						// recompute while it is worn, not just when it is put on.
						if (inv.GetSlotId(itemSlot).Equals(10) && itemSlot.Itemstack.Collectible.Code.Path.Contains("-heartofharmony"))
						{
							this.StatusEffects.RemoveEffect(player, ESpellNames.rustsickness.ToString());
							this.StatusEffects.RemoveEffect(player, ESpellNames.essenceexhaustion.ToString());
							this.StatusEffects.RemoveEffect(player, ESpellNames.spellscrollexhaustion.ToString());
							this.StatusEffects.RemoveEffect(player, ESpellNames.globalcooldownforpetspawning.ToString());
						}
						MagicStatModifiers ModifiersFromItem = CBMEB.MagicStatModifers;
						if (ModifiersFromItem != null)
						{
							// Zero remaining durability counts as broken. For slots outside 12 to
							// 38, items with a max durability of 2 or less never count as broken.
							bool isBroken = itemSlot.Itemstack.Collectible.GetRemainingDurability(itemSlot.Itemstack) == 0;
							int slotId = inv.GetSlotId(itemSlot);
							if (slotId >= 12 && slotId <= 38)
							{
								isBroken = (itemSlot.Itemstack.Collectible.GetRemainingDurability(itemSlot.Itemstack) == 0);
							}
							else if (itemSlot.Itemstack.Collectible.GetMaxDurability(itemSlot.Itemstack) <= 2)
							{
								isBroken = false;
							}
							// Attunement cores never count as broken, so their modifiers always
							// apply in full.
							if (itemSlot.Itemstack.Collectible.Code.Domain.Equals("dravolor") && itemSlot.Itemstack.Collectible.Code.Path.Contains("attunementcore-"))
							{
								isBroken = false;
							}
							// A broken item keeps only zero or negative values: a maxmana of 50
							// adds 0, while a value of -0.2 still adds -0.2.
							modifiers.maxmana += (isBroken ? Math.Min(0, ModifiersFromItem.maxmana) : ModifiersFromItem.maxmana);
							modifiers.manaregen += (isBroken ? Math.Min(0, ModifiersFromItem.manaregen) : ModifiersFromItem.manaregen);
							modifiers.genericmodifiermanacost += (isBroken ? Math.Min(0f, ModifiersFromItem.genericmodifiermanacost) : ModifiersFromItem.genericmodifiermanacost);
							modifiers.genericmodifiercasttime += (isBroken ? Math.Min(0f, ModifiersFromItem.genericmodifiercasttime) : ModifiersFromItem.genericmodifiercasttime);
							modifiers.genericmodifierduration += (isBroken ? Math.Min(0f, ModifiersFromItem.genericmodifierduration) : ModifiersFromItem.genericmodifierduration);
							modifiers.genericmodifierdamage += (isBroken ? Math.Min(0f, ModifiersFromItem.genericmodifierdamage) : ModifiersFromItem.genericmodifierdamage);
							modifiers.genericmodifierstats += (isBroken ? Math.Min(0f, ModifiersFromItem.genericmodifierstats) : ModifiersFromItem.genericmodifierstats);
							modifiers.evocationmodifiermanacost += (isBroken ? Math.Min(0f, ModifiersFromItem.evocationmodifiermanacost) : ModifiersFromItem.evocationmodifiermanacost);
							modifiers.evocationmodifiercasttime += (isBroken ? Math.Min(0f, ModifiersFromItem.evocationmodifiercasttime) : ModifiersFromItem.evocationmodifiercasttime);
							modifiers.evocationmodifierduration += (isBroken ? Math.Min(0f, ModifiersFromItem.evocationmodifierduration) : ModifiersFromItem.evocationmodifierduration);
							modifiers.evocationmodifierdamage += (isBroken ? Math.Min(0f, ModifiersFromItem.evocationmodifierdamage) : ModifiersFromItem.evocationmodifierdamage);
							modifiers.evocationmodifierstats += (isBroken ? Math.Min(0f, ModifiersFromItem.evocationmodifierstats) : ModifiersFromItem.evocationmodifierstats);
							modifiers.alterationmodifiermanacost += (isBroken ? Math.Min(0f, ModifiersFromItem.alterationmodifiermanacost) : ModifiersFromItem.alterationmodifiermanacost);
							modifiers.alterationmodifiercasttime += (isBroken ? Math.Min(0f, ModifiersFromItem.alterationmodifiercasttime) : ModifiersFromItem.alterationmodifiercasttime);
							modifiers.alterationmodifierduration += (isBroken ? Math.Min(0f, ModifiersFromItem.alterationmodifierduration) : ModifiersFromItem.alterationmodifierduration);
							modifiers.alterationmodifierdamage += (isBroken ? Math.Min(0f, ModifiersFromItem.alterationmodifierdamage) : ModifiersFromItem.alterationmodifierdamage);
							modifiers.alterationmodifierstats += (isBroken ? Math.Min(0f, ModifiersFromItem.alterationmodifierstats) : ModifiersFromItem.alterationmodifierstats);
							modifiers.incantationmodifiermanacost += (isBroken ? Math.Min(0f, ModifiersFromItem.incantationmodifiermanacost) : ModifiersFromItem.incantationmodifiermanacost);
							modifiers.incantationmodifiercasttime += (isBroken ? Math.Min(0f, ModifiersFromItem.incantationmodifiercasttime) : ModifiersFromItem.incantationmodifiercasttime);
							modifiers.incantationmodifierduration += (isBroken ? Math.Min(0f, ModifiersFromItem.incantationmodifierduration) : ModifiersFromItem.incantationmodifierduration);
							modifiers.incantationmodifierdamage += (isBroken ? Math.Min(0f, ModifiersFromItem.incantationmodifierdamage) : ModifiersFromItem.incantationmodifierdamage);
							modifiers.incantationmodifierstats += (isBroken ? Math.Min(0f, ModifiersFromItem.incantationmodifierstats) : ModifiersFromItem.incantationmodifierstats);
							modifiers.conjurationbonustimetolive += (isBroken ? Math.Min(0f, ModifiersFromItem.conjurationbonustimetolive) : ModifiersFromItem.conjurationbonustimetolive);
							modifiers.conjurationmodifiermanacost += (isBroken ? Math.Min(0f, ModifiersFromItem.conjurationmodifiermanacost) : ModifiersFromItem.conjurationmodifiermanacost);
							modifiers.conjurationmodifiercasttime += (isBroken ? Math.Min(0f, ModifiersFromItem.conjurationmodifiercasttime) : ModifiersFromItem.conjurationmodifiercasttime);
							modifiers.conjurationmodifierduration += (isBroken ? Math.Min(0f, ModifiersFromItem.conjurationmodifierduration) : ModifiersFromItem.conjurationmodifierduration);
							modifiers.conjurationmodifierdamage += (isBroken ? Math.Min(0f, ModifiersFromItem.conjurationmodifierdamage) : ModifiersFromItem.conjurationmodifierdamage);
							modifiers.conjurationmodifierstats += (isBroken ? Math.Min(0f, ModifiersFromItem.conjurationmodifierstats) : ModifiersFromItem.conjurationmodifierstats);
							modifiers.genericbonusnospellmanacost += (isBroken ? Math.Min(0f, ModifiersFromItem.genericbonusnospellmanacost) : ModifiersFromItem.genericbonusnospellmanacost);
							modifiers.meditationstabilitylossmodifier += (isBroken ? Math.Min(0f, ModifiersFromItem.meditationstabilitylossmodifier) : ModifiersFromItem.meditationstabilitylossmodifier);
							modifiers.immunitytorustsickness += (isBroken ? Math.Min(0f, ModifiersFromItem.immunitytorustsickness) : ModifiersFromItem.immunitytorustsickness);
							modifiers.immunitytoessenceexhaustion += (isBroken ? Math.Min(0f, ModifiersFromItem.immunitytoessenceexhaustion) : ModifiersFromItem.immunitytoessenceexhaustion);
							modifiers.immunitytospellscrollexhaustion += (isBroken ? Math.Min(0f, ModifiersFromItem.immunitytospellscrollexhaustion) : ModifiersFromItem.immunitytospellscrollexhaustion);
							modifiers.immunitytopetspawningexhaustion += (isBroken ? Math.Min(0f, ModifiersFromItem.immunitytopetspawningexhaustion) : ModifiersFromItem.immunitytopetspawningexhaustion);
							modifiers.grantspassiveskillclairvoyance += (isBroken ? Math.Min(0f, ModifiersFromItem.grantspassiveskillclairvoyance) : ModifiersFromItem.grantspassiveskillclairvoyance);
							// Element modifiers and walk speed are added whether or not the item
							// is broken.
							modifiers.lightbuffdurationmodifier += ModifiersFromItem.lightbuffdurationmodifier;
							modifiers.lightattackdamagemodifier += ModifiersFromItem.lightattackdamagemodifier;
							modifiers.neutralbuffdurationmodifier += ModifiersFromItem.neutralbuffdurationmodifier;
							modifiers.neutralattackdamagemodifier += ModifiersFromItem.neutralattackdamagemodifier;
							modifiers.darkbuffdurationmodifier += ModifiersFromItem.darkbuffdurationmodifier;
							modifiers.darkattackdamagemodifier += ModifiersFromItem.darkattackdamagemodifier;
							modifiers.walkspeedmodifier += ModifiersFromItem.walkspeedmodifier;
						}
					}
				}
			}
			// Each total is set under the single modifier code "wearablemagicmod", so a recompute
			// overwrites the previous totals instead of stacking them.
			player.Stats.Set("manaregen", "wearablemagicmod", (float)modifiers.manaregen, true).Set("maxmana", "wearablemagicmod", (float)modifiers.maxmana, true).Set("genericmodifiermanacost", "wearablemagicmod", modifiers.genericmodifiermanacost, true).Set("genericmodifiercasttime", "wearablemagicmod", modifiers.genericmodifiercasttime, true).Set("genericmodifierduration", "wearablemagicmod", modifiers.genericmodifierduration, true).Set("genericmodifierdamage", "wearablemagicmod", modifiers.genericmodifierdamage, true).Set("genericmodifierstats", "wearablemagicmod", modifiers.genericmodifierstats, true).Set("evocationmodifiermanacost", "wearablemagicmod", modifiers.evocationmodifiermanacost, true).Set("evocationmodifiercasttime", "wearablemagicmod", modifiers.evocationmodifiercasttime, true).Set("evocationmodifierduration", "wearablemagicmod", modifiers.evocationmodifierduration, true).Set("evocationmodifierdamage", "wearablemagicmod", modifiers.evocationmodifierdamage, true).Set("evocationmodifierstats", "wearablemagicmod", modifiers.evocationmodifierstats, true).Set("alterationmodifiermanacost", "wearablemagicmod", modifiers.alterationmodifiermanacost, true).Set("alterationmodifiercasttime", "wearablemagicmod", modifiers.alterationmodifiercasttime, true).Set("alterationmodifierduration", "wearablemagicmod", modifiers.alterationmodifierduration, true).Set("alterationmodifierdamage", "wearablemagicmod", modifiers.alterationmodifierdamage, true).Set("alterationmodifierstats", "wearablemagicmod", modifiers.alterationmodifierstats, true).Set("incantationmodifiermanacost", "wearablemagicmod", modifiers.incantationmodifiermanacost, true).Set("incantationmodifiercasttime", "wearablemagicmod", modifiers.incantationmodifiercasttime, true).Set("incantationmodifierduration", "wearablemagicmod", modifiers.incantationmodifierduration, true).Set("incantationmodifierdamage", "wearablemagicmod", modifiers.incantationmodifierdamage, true).Set("incantationmodifierstats", "wearablemagicmod", modifiers.incantationmodifierstats, true).Set("conjurationbonustimetolive", "wearablemagicmod", modifiers.conjurationbonustimetolive, true).Set("conjurationmodifiermanacost", "wearablemagicmod", modifiers.conjurationmodifiermanacost, true).Set("conjurationmodifiercasttime", "wearablemagicmod", modifiers.conjurationmodifiercasttime, true).Set("conjurationmodifierduration", "wearablemagicmod", modifiers.conjurationmodifierduration, true).Set("conjurationmodifierdamage", "wearablemagicmod", modifiers.conjurationmodifierdamage, true).Set("conjurationmodifierstats", "wearablemagicmod", modifiers.conjurationmodifierstats, true).Set("genericbonusnospellmanacost", "wearablemagicmod", modifiers.genericbonusnospellmanacost, true).Set("meditationstabilitylossmodifier", "wearablemagicmod", modifiers.meditationstabilitylossmodifier, true).Set("immunitytorustsickness", "wearablemagicmod", modifiers.immunitytorustsickness, true).Set("immunitytoessenceexhaustion", "wearablemagicmod", modifiers.immunitytoessenceexhaustion, true).Set("immunitytospellscrollexhaustion", "wearablemagicmod", modifiers.immunitytospellscrollexhaustion, true).Set("immunitytopetspawningexhaustion", "wearablemagicmod", modifiers.immunitytopetspawningexhaustion, true).Set("grantspassiveskillclairvoyance", "wearablemagicmod", modifiers.grantspassiveskillclairvoyance, true).Set("lightbuffdurationmodifier", "wearablemagicmod", modifiers.lightbuffdurationmodifier, true).Set("lightattackdamagemodifier", "wearablemagicmod", modifiers.lightattackdamagemodifier, true).Set("neutralbuffdurationmodifier", "wearablemagicmod", modifiers.neutralbuffdurationmodifier, true).Set("neutralattackdamagemodifier", "wearablemagicmod", modifiers.neutralattackdamagemodifier, true).Set("darkbuffdurationmodifier", "wearablemagicmod", modifiers.darkbuffdurationmodifier, true).Set("darkattackdamagemodifier", "wearablemagicmod", modifiers.darkattackdamagemodifier, true);
			// The same totals are mirrored into watched attributes under the keys that other
			// systems read; walk speed is the one total not mirrored here.
			player.WatchedAttributes.SetInt("entitybehavior-resource-armormaxmana_rm", modifiers.maxmana);
			player.WatchedAttributes.SetInt("entitybehavior-genericmodifier-manaregen_rm", modifiers.manaregen);
			player.WatchedAttributes.SetFloat("entitybehavior-genericmodifier-manacost_rm", modifiers.genericmodifiermanacost);
			player.WatchedAttributes.SetFloat("entitybehavior-genericmodifier-casttime_rm", modifiers.genericmodifiercasttime);
			player.WatchedAttributes.SetFloat("entitybehavior-genericmodifier-duration_rm", modifiers.genericmodifierduration);
			player.WatchedAttributes.SetFloat("entitybehavior-genericmodifier-damage_rm", modifiers.genericmodifierdamage);
			player.WatchedAttributes.SetFloat("entitybehavior-genericmodifier-stats_rm", modifiers.genericmodifierstats);
			player.WatchedAttributes.SetFloat("entitybehavior-spellmodifier-evocation-manacost_rm", modifiers.evocationmodifiermanacost);
			player.WatchedAttributes.SetFloat("entitybehavior-spellmodifier-evocation-casttime_rm", modifiers.evocationmodifiercasttime);
			player.WatchedAttributes.SetFloat("entitybehavior-spellmodifier-evocation-duration_rm", modifiers.evocationmodifierduration);
			player.WatchedAttributes.SetFloat("entitybehavior-spellmodifier-evocation-damage_rm", modifiers.evocationmodifierdamage);
			player.WatchedAttributes.SetFloat("entitybehavior-spellmodifier-evocation-stats_rm", modifiers.evocationmodifierstats);
			player.WatchedAttributes.SetFloat("entitybehavior-spellmodifier-alteration-manacost_rm", modifiers.alterationmodifiermanacost);
			player.WatchedAttributes.SetFloat("entitybehavior-spellmodifier-alteration-casttime_rm", modifiers.alterationmodifiercasttime);
			player.WatchedAttributes.SetFloat("entitybehavior-spellmodifier-alteration-duration_rm", modifiers.alterationmodifierduration);
			player.WatchedAttributes.SetFloat("entitybehavior-spellmodifier-alteration-damage_rm", modifiers.alterationmodifierdamage);
			player.WatchedAttributes.SetFloat("entitybehavior-spellmodifier-alteration-stats_rm", modifiers.alterationmodifierstats);
			player.WatchedAttributes.SetFloat("entitybehavior-spellmodifier-incantation-manacost_rm", modifiers.incantationmodifiermanacost);
			player.WatchedAttributes.SetFloat("entitybehavior-spellmodifier-incantation-casttime_rm", modifiers.incantationmodifiercasttime);
			player.WatchedAttributes.SetFloat("entitybehavior-spellmodifier-incantation-duration_rm", modifiers.incantationmodifierduration);
			player.WatchedAttributes.SetFloat("entitybehavior-spellmodifier-incantation-damage_rm", modifiers.incantationmodifierdamage);
			player.WatchedAttributes.SetFloat("entitybehavior-spellmodifier-incantation-stats_rm", modifiers.incantationmodifierstats);
			player.WatchedAttributes.SetFloat("entitybehavior-spellmodifier-conjuration-bonustimetolive_rm", modifiers.conjurationbonustimetolive);
			player.WatchedAttributes.SetFloat("entitybehavior-spellmodifier-conjuration-manacost_rm", modifiers.conjurationmodifiermanacost);
			player.WatchedAttributes.SetFloat("entitybehavior-spellmodifier-conjuration-casttime_rm", modifiers.conjurationmodifiercasttime);
			player.WatchedAttributes.SetFloat("entitybehavior-spellmodifier-conjuration-duration_rm", modifiers.conjurationmodifierduration);
			player.WatchedAttributes.SetFloat("entitybehavior-spellmodifier-conjuration-damage_rm", modifiers.conjurationmodifierdamage);
			player.WatchedAttributes.SetFloat("entitybehavior-spellmodifier-conjuration-stats_rm", modifiers.conjurationmodifierstats);
			player.WatchedAttributes.SetFloat("entitybehavior-generic-bonusnospellmanacost_rm", modifiers.genericbonusnospellmanacost);
			player.WatchedAttributes.SetFloat("entitybehavior-meditation-stabilityloss_rm", modifiers.meditationstabilitylossmodifier);
			player.WatchedAttributes.SetFloat("entitybehavior-generic-immunitytorustsickness_rm", modifiers.immunitytorustsickness);
			player.WatchedAttributes.SetFloat("entitybehavior-generic-immunitytoessenceexhaustion_rm", modifiers.immunitytoessenceexhaustion);
			player.WatchedAttributes.SetFloat("entitybehavior-generic-immunitytospellscrollexhaustion_rm", modifiers.immunitytospellscrollexhaustion);
			player.WatchedAttributes.SetFloat("entitybehavior-generic-immunitytopetspawningexhaustion_rm", modifiers.immunitytopetspawningexhaustion);
			player.WatchedAttributes.SetFloat("entitybehavior-generic-grantspassiveskillclairvoyance_rm", modifiers.grantspassiveskillclairvoyance);
			player.WatchedAttributes.SetFloat("entitybehavior-light-buffdurationmodifier_rm", modifiers.lightbuffdurationmodifier);
			player.WatchedAttributes.SetFloat("entitybehavior-light-attackdamagemodifier_rm", modifiers.lightattackdamagemodifier);
			player.WatchedAttributes.SetFloat("entitybehavior-neutral-buffdurationmodifier_rm", modifiers.neutralbuffdurationmodifier);
			player.WatchedAttributes.SetFloat("entitybehavior-neutral-attackdamagemodifier_rm", modifiers.neutralattackdamagemodifier);
			player.WatchedAttributes.SetFloat("entitybehavior-dark-buffdurationmodifier_rm", modifiers.darkbuffdurationmodifier);
			player.WatchedAttributes.SetFloat("entitybehavior-dark-attackdamagemodifier_rm", modifiers.darkattackdamagemodifier);
			// Walk speed is set last and the entity's walkSpeed field is refreshed from the
			// blended stat, so movement picks up the new modifier.
			player.Stats.Set("walkspeed", "wearablemagicmod", modifiers.walkspeedmodifier, true);
			player.walkSpeed = player.Stats.GetBlended("walkspeed");
		}

		/// <summary>
		/// Damage hook: non-elemental damage passes through unchanged. Elemental damage first meets
		/// held shields; on the server, only rust damage that is not from an internal or explosion
		/// source goes on to armor, which wears one chosen slot and returns the reduced value.
		/// </summary>
		private float handleDamaged(IPlayer player, float damage, DamageSource dmgSource)
		{
			if (!(dmgSource is ElementalDamageSource))
			{
				return damage;
			}
			EnumMagicElement element = ((ElementalDamageSource)dmgSource).ElementalType;
			// Shields are applied before the side check, so shield absorption also reaches the
			// returned value on the client.
			damage = applyShieldProtection(player, damage, dmgSource);
			if (damage <= 0f)
			{
				damage = 0f;
				return damage;
			}
			// On the client the post-shield value is returned, and armor durability is changed
			// only on the server.
			if (api.Side == EnumAppSide.Client)
			{
				return damage;
			}
			// Every listed element returns here and the default case returns for anything other
			// than rust, so only rust damage reaches the armor code below.
			switch (element)
			{
				case EnumMagicElement.fire:
				case EnumMagicElement.water:
				case EnumMagicElement.wind:
				case EnumMagicElement.earth:
				case EnumMagicElement.lightning:
				case EnumMagicElement.frost:
				case EnumMagicElement.nature:
				case EnumMagicElement.arcane:
					return damage;
				default:
					if (element != EnumMagicElement.rust)
					{
						return damage;
					}
					break;
			}
			// Internal and explosion sources skip armor reduction and wear but keep any shield
			// reduction.
			if (dmgSource.Source == EnumDamageSource.Internal || dmgSource.Source == EnumDamageSource.Explosion)
			{
				return damage;
			}

			ItemSlot tempSlot = null;
			IInventory inv = player.InventoryManager.GetOwnInventory("character");
			// A single uniform roll in [0,1) picks the body region; the subtraction below shifts
			// it, so the later thresholds compare against roll minus 0.2.
			double armorMagicToPutOnDurability = api.World.Rand.NextDouble();
			tempSlot = inv[12];
			// With combatoverhaul enabled: a roll under 0.2 picks the first group, under 0.7 the
			// second, otherwise the third. In each group the last non-empty slot in the listed
			// order wins, and if all are empty the group's first slot is used.
			if (api.ModLoader.IsModEnabled("combatoverhaul"))
			{
				// First group: slots 31 to 33, then 23 to 25, then 15 to 17, with later non-empty
				// slots overriding earlier ones.
				if ((armorMagicToPutOnDurability -= 0.2) < 0.0)
				{
					tempSlot = inv[31];
					if (!inv[31].Empty)
					{
						tempSlot = inv[31];
					}
					if (!inv[32].Empty)
					{
						tempSlot = inv[32];
					}
					if (!inv[33].Empty)
					{
						tempSlot = inv[33];
					}
					if (!inv[23].Empty)
					{
						tempSlot = inv[23];
					}
					if (!inv[24].Empty)
					{
						tempSlot = inv[24];
					}
					if (!inv[25].Empty)
					{
						tempSlot = inv[25];
					}
					if (!inv[15].Empty)
					{
						tempSlot = inv[15];
					}
					if (!inv[16].Empty)
					{
						tempSlot = inv[16];
					}
					if (!inv[17].Empty)
					{
						tempSlot = inv[17];
					}
				}
				else if (armorMagicToPutOnDurability - 0.5 < 0.0)
				{
					// Second group, rolls from 0.2 to under 0.7: slots 34 to 36, then 26 to 28,
					// then 18 to 20.
					tempSlot = inv[34];
					if (!inv[34].Empty)
					{
						tempSlot = inv[34];
					}
					if (!inv[35].Empty)
					{
						tempSlot = inv[35];
					}
					if (!inv[36].Empty)
					{
						tempSlot = inv[36];
					}
					if (!inv[26].Empty)
					{
						tempSlot = inv[26];
					}
					if (!inv[27].Empty)
					{
						tempSlot = inv[27];
					}
					if (!inv[28].Empty)
					{
						tempSlot = inv[28];
					}
					if (!inv[18].Empty)
					{
						tempSlot = inv[18];
					}
					if (!inv[19].Empty)
					{
						tempSlot = inv[19];
					}
					if (!inv[20].Empty)
					{
						tempSlot = inv[20];
					}
				}
				else
				{
					// Third group, rolls of 0.7 and above: slots 37 and 38, then 29 and 30, then
					// 21 and 22.
					tempSlot = inv[37];
					if (!inv[37].Empty)
					{
						tempSlot = inv[37];
					}
					if (!inv[38].Empty)
					{
						tempSlot = inv[38];
					}
					if (!inv[29].Empty)
					{
						tempSlot = inv[29];
					}
					if (!inv[30].Empty)
					{
						tempSlot = inv[30];
					}
					if (!inv[21].Empty)
					{
						tempSlot = inv[21];
					}
					if (!inv[22].Empty)
					{
						tempSlot = inv[22];
					}
				}
			}
			else if ((armorMagicToPutOnDurability -= 0.2) < 0.0)
			{
				// Without combatoverhaul: a roll under 0.2 picks slot 12, under 0.7 slot 13, under
				// 0.95 slot 14, else slot 10. For example, 0.8 becomes 0.6 after the subtraction,
				// which is not below zero, 0.1 is not below zero, and 0.6 is below 0.75, so slot
				// 14 is picked.
				tempSlot = inv[12];
			}
			else if (armorMagicToPutOnDurability - 0.5 < 0.0)
			{
				tempSlot = inv[13];
			}
			else if (armorMagicToPutOnDurability < 0.75)
			{
				tempSlot = inv[14];
			}
			else
			{
				tempSlot = inv[10];
			}
			// The id is taken before the reroll below, so the checks that follow still see 10 even
			// after tempSlot moves to slot 6 or 9.
			int slotid = tempSlot.Inventory.GetSlotId(tempSlot);

			if (slotid.Equals(10))
			{
				// Next(1, 4) yields 1, 2 or 3 with equal odds, mapping to slots 10, 6 and 9.
				int neckDieRoll = player.Entity.World.Rand.Next(1, 4);
				if (neckDieRoll >= 3)
				{
					tempSlot = inv[9];
				}
				else if (neckDieRoll >= 2)
				{
					tempSlot = inv[6];
				}
				else if (neckDieRoll >= 1)
				{
					tempSlot = inv[10];
				}
			}
			// The accessory slot is worn by 2 or 3 points, then the armor check is rerolled onto
			// slot 12, 13 or 14. Because slotid stays 10, the block at the next check does not
			// also wear that armor slot.
			if (slotid.Equals(10) || slotid.Equals(6) || slotid.Equals(9))
			{
				// This always evaluates to 2.5, and RoundRandom turns it into 2 or 3 at random
				// with an expected value of 2.5.
				float durabilityLoss = 0.5f + 1 * Math.Max(0.5f, 2f);
				int storedDurability = GameMath.RoundRandom(this.api.World.Rand, durabilityLoss);
				if (tempSlot != null && tempSlot.Itemstack != null)
				{
					tempSlot.Itemstack.Collectible.DamageItem(this.api.World, player.Entity, tempSlot, storedDurability, true);
				}
				int armorDieRoll = player.Entity.World.Rand.Next(1, 4);
				if (armorDieRoll >= 3)
				{
					tempSlot = inv[12];
				}
				else if (armorDieRoll >= 2)
				{
					tempSlot = inv[13];
				}
				else if (armorDieRoll >= 1)
				{
					tempSlot = inv[14];
				}
			}
			// A slot chosen directly as 12, 13 or 14 takes 2 or 3 points here and is worn again
			// after the reduction below.
			if (slotid.Equals(12) || slotid.Equals(13) || slotid.Equals(14))
			{
				float durabilityLoss = 0.5f + 1 * Math.Max(0.5f, 2f);
				int storedDurability = GameMath.RoundRandom(this.api.World.Rand, durabilityLoss);
				if (tempSlot != null && tempSlot.Itemstack != null)
				{
					tempSlot.Itemstack.Collectible.DamageItem(this.api.World, player.Entity, tempSlot, storedDurability, true);
				}
			}
			// An empty, non-wearable or fully worn slot gives no protection and takes no further
			// wear; the damage is returned unchanged.
			if (tempSlot.Empty || !(tempSlot.Itemstack.Item is ItemWearable) || tempSlot.Itemstack.Collectible.GetRemainingDurability(tempSlot.Itemstack) <= 0)
			{
				return damage;
			}
			ProtectionModifiers itemArmorProtection = (tempSlot.Itemstack.Item as ItemWearable).ProtectionModifiers;
			int armorProtectionTier = 0;
			float flatSpellDamageReduction = 0f;
			float relativeSpellDamageReduction = 0f;
			// Defaults used when the item's JSON gives no per-tier loss arrays; index 0 applies to
			// tiers the armor covers and index 1 to tiers above it.
			float[] spellDamageReductionLossPerTier = new float[]
			{
				0.03f,
				0.15f
			};
			float[] spellDamageReductionModifierLossPerTier = new float[]
			{
				0.1f,
				0.2f
			};
			// All protection values come from the item type's "magicStatModifiers" attributes;
			// with none of them the item reduces nothing, but it still takes wear below.
			JsonObject protectionStats = tempSlot.Itemstack.Item.Attributes?["magicStatModifiers"];
			if (protectionStats != null && protectionStats.Exists)
			{
				JsonObject relativeMagicProtection = protectionStats?["relativeMagicProtection"];
				if (relativeMagicProtection != null && relativeMagicProtection.Exists)
				{
					relativeSpellDamageReduction = relativeMagicProtection.AsFloat(0f);
				}
				JsonObject flatMagicDamageReduction = protectionStats?["flatMagicDamageReduction"];
				if (flatMagicDamageReduction != null && flatMagicDamageReduction.Exists)
				{
					flatSpellDamageReduction = flatMagicDamageReduction.AsFloat(0f);
				}
				JsonObject magicProtectionTier = protectionStats?["magicProtectionTier"];
				if (magicProtectionTier != null && magicProtectionTier.Exists)
				{
					armorProtectionTier = magicProtectionTier.AsInt(0);
				}
				JsonObject perTierRelativeMagicProtectionLoss = protectionStats?["perTierRelativeMagicProtectionLoss"];
				if (perTierRelativeMagicProtectionLoss != null && perTierRelativeMagicProtectionLoss.Exists)
				{
					// Arrays read here must hold at least two entries, because the loop below
					// indexes positions 0 and 1.
					spellDamageReductionLossPerTier = perTierRelativeMagicProtectionLoss.AsArray<float>(new float[]
					{
						0.03f,
						0.15f
					}, null);
				}
				JsonObject perTierFlatMagicDamageReductionLoss = protectionStats?["perTierFlatMagicDamageReductionLoss"];
				if (perTierFlatMagicDamageReductionLoss != null && perTierFlatMagicDamageReductionLoss.Exists)
				{
					spellDamageReductionModifierLossPerTier = perTierFlatMagicDamageReductionLoss.AsArray<float>(new float[]
					{
						0.1f,
						0.2f
					}, null);
				}
			}

			// Each damage tier weakens the protection: the flat loss array (read into
			// spellDamageReductionModifierLossPerTier) lowers the flat value and the relative one
			// (spellDamageReductionLossPerTier) scales the relative value. With flat 1.0, relative
			// 0.5, armor tier 2, damage tier 3 and the default arrays: tiers 1 and 2 take 0.1 and
			// multiply by 0.97, and tier 3 takes 0.2 and multiplies by 0.85, leaving flat 0.6 and
			// relative 0.4. A damage tier of 0 skips the loop.
			for (int tier = 1; tier <= dmgSource.DamageTier; tier++)
			{
				bool hasLowerTierDamage = tier > armorProtectionTier;
				float flatReduction = hasLowerTierDamage ? spellDamageReductionModifierLossPerTier[1] : spellDamageReductionModifierLossPerTier[0];
				float relativeReductionPercentage = hasLowerTierDamage ? spellDamageReductionLossPerTier[1] : spellDamageReductionLossPerTier[0];
				flatSpellDamageReduction -= flatReduction;
				relativeSpellDamageReduction *= 1f - relativeReductionPercentage;
			}

			// Wear uses the damage before reduction: for 10 damage at tier 3 against armor tier 2
			// this is 0.5 + 10 × 3 = 30.5, rounded at random to 30 or 31. When the damage tier is
			// at or below the armor tier, the multiplier floors at 0.5.
			float armorDurabilityLoss = 0.5f + damage * Math.Max(0.5f, (float)((dmgSource.DamageTier - armorProtectionTier) * 3));
			int durabilityToPutOnArmor = GameMath.RoundRandom(api.World.Rand, armorDurabilityLoss);
			// Flat reduction comes first, then relative, and a negative relative value counts as
			// zero. In the example, 10 becomes 9.4, then 9.4 × 0.6 ≈ 5.64. A flat value driven
			// below zero by the tier loop adds to the damage.
			damage = Math.Max(0f, damage - flatSpellDamageReduction);
			damage *= 1f - Math.Max(0f, relativeSpellDamageReduction);

			// Applies the wear computed above, and the sound plays only when this wear leaves the
			// slot empty.
			tempSlot.Itemstack.Collectible.DamageItem(this.api.World, player.Entity, tempSlot, durabilityToPutOnArmor, true);
			if (tempSlot.Empty)
			{
				api.World.PlaySoundAt(new AssetLocation("sounds/effect/toolbreak"), player, null, true, 32f, 1f);
			}
			return damage;
		}

		/// <summary>
		/// Tries both hands in order, left then right. Each hand holding an item with "magicshield"
		/// attributes that faces the attack may absorb a fixed amount, so two shields can both
		/// reduce the same hit.
		/// </summary>
		private float applyShieldProtection(IPlayer player, float damage, DamageSource dmgSource)
		{
			// Yaw tolerance in radians used when the attack is judged horizontally.
			double maxYawDistance = 1.0471975803375244;
			float damage2 = damage;
			ItemSlot[] slots = new ItemSlot[]
			{
				player.Entity.LeftHandItemSlot,
				player.Entity.RightHandItemSlot
			};
			for (int slotId = 0; slotId < slots.Length; slotId++)
			{
				ItemSlot slot = slots[slotId];
				JsonObject jsonObject;
				if (slot == null)
				{
					jsonObject = null;
				}
				else
				{
					ItemStack itemstack = slot.Itemstack;
					if (itemstack == null)
					{
						jsonObject = null;
					}
					else
					{
						JsonObject itemAttributes = itemstack.ItemAttributes;
						jsonObject = ((itemAttributes != null) ? itemAttributes["magicshield"] : null);
					}
				}
				JsonObject shieldMagicSource = jsonObject;
				// Hands without a magicshield attribute are skipped.
				if (shieldMagicSource != null && shieldMagicSource.Exists)
				{
					Entity sourceEntity = dmgSource.SourceEntity;
					bool isMagicProjectile;
					if (sourceEntity == null)
					{
						isMagicProjectile = false;
					}
					else
					{
						// A source without an entity, or whose entity type has no attributes,
						// counts as not a magic projectile.
						JsonObject attributes = sourceEntity.Properties.Attributes;
						bool? isMagicProjectileAttribute;
						if (attributes == null)
						{
							isMagicProjectileAttribute = null;
						}
						else
						{
							isMagicProjectileAttribute = new bool?(attributes["isMagicProjectile"].AsBool(false));
						}
						isMagicProjectile = isMagicProjectileAttribute.GetValueOrDefault();
					}
					// Sneaking while the "aiming" attribute is not 1 counts as an active block;
					// anything else is passive.
					string protectionTypeString = (player.Entity.Controls.Sneak && player.Entity.Attributes.GetInt("aiming", 0) != 1) ? "active" : "passive";
					float chance;
					float damageAbsorbed;
					// Projectile-specific chance and absorption are used only when the
					// "-projectile" chance key exists, otherwise the general keys; absorption
					// defaults to 2 and chance to 0.
					if (isMagicProjectile && shieldMagicSource["protectionChance"][protectionTypeString + "-projectile"].Exists)
					{
						chance = shieldMagicSource["protectionChance"][protectionTypeString + "-projectile"].AsFloat(0f);
						damageAbsorbed = shieldMagicSource["projectileDamageAbsorption"].AsFloat(2f);
					}
					else
					{
						chance = shieldMagicSource["protectionChance"][protectionTypeString].AsFloat(0f);
						damageAbsorbed = shieldMagicSource["damageAbsorption"].AsFloat(2f);
					}
					double radians;
					double attackPitch;
					// If the attack angle cannot be computed, the loop ends, so the other hand is
					// not checked either.
					if (!dmgSource.GetAttackAngle(player.Entity.Pos.XYZ, out radians, out attackPitch))
					{
						break;
					}
					double absAttackPitch = Math.Abs(attackPitch);
					double yaw = (double)player.Entity.Pos.Yaw;
					double pitch = (double)player.Entity.Pos.Pitch;
					// Attacks whose pitch magnitude exceeds this threshold are judged against the
					// player's pitch instead of yaw.
					bool flipAngle = absAttackPitch > 1.1344640254974365;
					// For magic projectiles the choice depends on motion instead: the pitch test
					// is used when vertical speed exceeds horizontal speed.
					if (isMagicProjectile)
					{
						double x = dmgSource.SourceEntity.Pos.Motion.X;
						double y = dmgSource.SourceEntity.Pos.Motion.Y;
						double z = dmgSource.SourceEntity.Pos.Motion.Z;
						flipAngle = (Math.Sqrt(x * x + z * z) < Math.Abs(y));
					}
					bool blocksAttack;
					// The pitch test uses a tighter tolerance than the yaw test.
					if (flipAngle)
					{
						blocksAttack = (Math.Abs(GameMath.AngleRadDistance((float)pitch, (float)attackPitch)) < 0.5235987901687622);
					}
					else
					{
						blocksAttack = (Math.Abs(GameMath.AngleRadDistance((float)yaw, (float)radians)) < maxYawDistance);
					}
					if (blocksAttack)
					{
						float absorbedDamage = 0f;
						// One roll decides both the absorption and the block animation packet, so
						// they always agree.
						double luck = api.World.Rand.NextDouble();
						if (luck < (double)chance)
						{
							absorbedDamage += damageAbsorbed;
						}
						IServerPlayer serverPlayer = player as IServerPlayer;
						if (serverPlayer != null)
						{
							// The log shows at most the damage still left to block, so the first
							// hand's absorption lowers what the second hand reports.
							serverPlayer.SendMessage(GlobalConstants.DamageLogChatGroup, Lang.Get("{0:0.#} of {1:0.#} damage blocked by shield ({2} use)", new object[]
							{
								Math.Min(absorbedDamage, damage),
								damage,
								protectionTypeString
							}), EnumChatType.Notification, null);
						}
						// Clamped at zero; a result of zero makes handleDamaged return before any
						// armor is considered.
						damage = Math.Max(0f, damage - absorbedDamage);
						// Heavy or light sound is chosen from the damage before any shield, and
						// falls back to the default wood-light sound when the shield has no
						// matching key.
						string soundName = "blockSound" + ((damage2 > 6f) ? "Heavy" : "Light");
						AssetLocation soundLoc = AssetLocation.Create(slot.Itemstack.ItemAttributes["shield"][soundName].AsString("held/shieldblock-wood-light"), slot.Itemstack.Collectible.Code.Domain).WithPathPrefixOnce("sounds/").WithPathAppendixOnce(".ogg");
						api.World.PlaySoundAt(soundLoc, player, null, true, 32f, 1f);
						// Broadcasts "shieldBlockL" or "shieldBlockR" on packet id 200, only when
						// damage was actually absorbed.
						if (luck < (double)chance)
						{
							((ICoreServerAPI)api).Network.BroadcastEntityPacket(player.Entity.EntityId, 200, SerializerUtil.Serialize<string>(string.Concat(new string[]
							{
								"shieldBlock",
								(slotId == 0) ? "L" : "R"
							})), null);
						}
						// The shield loses durability on every facing hit on the server, whether
						// or not the chance roll absorbed anything.
						if (api.Side == EnumAppSide.Server)
						{
							slot.Itemstack.Collectible.DamageItem(api.World, dmgSource.SourceEntity, slot);
							slot.MarkDirty();
						}
					}
				}
			}
			return damage;
		}

		public ModSystemWearableMagicStatsRM()
		{
		}

		/// <summary>
		/// Set in Start and used for side checks, randomness, mod lookups and world calls.
		/// </summary>
		private ICoreAPI api;

		/// <summary>
		/// Queries remaining exhaustion time and removes effects; this system keeps its own
		/// instance of the helper.
		/// </summary>
		private readonly StatusEffectsRM StatusEffects = new StatusEffectsRM();
	}
}
