/*
 * Adds particle effects to an entity on the client by checking its spell status effects on every
 * game tick. OnGameTick adds up frame time and splits ticks into two kinds. While less than 0.1
 * seconds has built up, it spawns slow, flash-heal, regeneration and revive particles. On the tick
 * that reaches 0.1, it resets the timer and instead spawns one glow per attunement category, plus
 * a coloured rotating orb for each active resistance. Every spawn goes through the behaviour's own
 * ParticleSystemRM, and every check goes through its own StatusEffectsRM using the spell name as a
 * string. Server-side instances return before any spawning.
 */
using System;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.effects;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace dravolor.src.common.entitybehavior
{
	/// <summary>
	/// Each instance is tied to the entity passed to its constructor and keeps its own timer,
	/// particle system and status-effect helper, so no state is shared between entities.
	/// </summary>
	public class EntityBehaviorMagicParticlesRM : EntityBehavior
	{
		/// <summary>
		/// PropertyName returns this value, so it is the name the engine sees for this behaviour;
		/// renaming it changes that identity.
		/// </summary>
		public static string NAME { get; } = "EntityBehaviorMagicParticlesRM";
		/// <summary>
		/// Seconds of tick time summed since the last reset, which decides which branch of
		/// OnGameTick runs. It is set back to zero rather than reduced by 0.1, so any overshoot
		/// past 0.1 is discarded.
		/// </summary>
		private float particleAccum;
		/// <summary>
		/// Used by every spawn call in OnGameTick. On the client it is initialised once in
		/// Initialize and again on the first tick.
		/// </summary>
		private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();
		/// <summary>
		/// Only read here. Each check passes the entity and a spell name produced by
		/// ESpellNames.ToString().
		/// </summary>
		private readonly StatusEffectsRM StatusEffects = new StatusEffectsRM();
		/// <summary>
		/// Cleared on the first tick on both sides, so the first-tick initialisation happens at
		/// most once per instance.
		/// </summary>
		private bool RunOnFirstLogin = true;
			
		public EntityBehaviorMagicParticlesRM(Entity entity) : base(entity)
		{
			
		}
		
		/// <summary>
		/// Runs the base setup first, then prepares particles only on the client. On the server the
		/// particle system is never initialised, and OnGameTick returns there before using it.
		/// </summary>
		public override void Initialize(EntityProperties properties, JsonObject attributes)
		{
			base.Initialize(properties, attributes);
			
			// System is client-side only!
			if (entity.Api.Side.IsClient())
			{
				ParticleSystem.InitEntityParticles();  // Initialize all particles for client only
			}
		}
		
		public override string PropertyName()
		{
			return NAME;
		}
		
		/// <summary>
		/// The two branches are exclusive: a tick runs either the frequent debuff/heal checks or
		/// the attunement checks, never both.
		/// </summary>
		public override void OnGameTick(float dt)
		{
			// The first-tick block runs before the server check below, so the flag is cleared on
			// the server too, even though initialisation only happens on the client.
			if (RunOnFirstLogin)
			{
				// System is client-side only!
				if (entity.Api.Side.IsClient())
				{
					ParticleSystem.InitEntityParticles();  // Initialize all particles for entities for client only
				}
				RunOnFirstLogin = false;
			}
			
			base.OnGameTick(dt);
			
			// Returns after the base tick and after the first-login flag is cleared, so on the
			// server only the base behaviour and that flag update ever run.
			if (entity.Api.Side.IsServer() || ParticleSystem == null) return;  // Particles are client-side only!
			
			// dt is the elapsed time passed in by the engine; a large dt can push the sum past 0.1
			// in a single tick.
			particleAccum += dt;

			// Worked example with dt = 0.04: the sums are 0.04 and 0.08, which take this branch;
			// 0.12 takes the else branch and resets to 0. The cycle then repeats, so attunement
			// particles come every third tick and the other particles on the two ticks in between.
			if (particleAccum < 0.1f)
			{
				// DEBUFFS
				
				// Debuffs
				//
				// Will be spawned as soon as their respective debuff becomes present on the entity.
				// Debuff particles will persist until the destroy condition is met (e.g. player moves out
				// of Dampen Magic aura).
				//
				// These particles have lingering timers.
				//
				// Their timers and destroy conditions will depend on the debuff condition being met.
				
				// Slow 1 (Gastira effect)
				// persists and lingers
				if (StatusEffects.IsEffectActive(entity, ESpellNames.slow1.ToString()))
				{
					// Slow 1 is checked with IsEffectActive, while the flash heals and revive
					// below use IsTemporaryParticleEffectActive, a separate check on the same
					// helper.
					ParticleSystem.TrySpawnParticlesSlow1(entity.World, entity, final: true);
				}
				
				// FLASH HEAL SPECIALS
				// These effects trigger particles upon their own expiration.
				// This is where to put their visual particles.
				
				// Flash Heal 1  (Agronar Tanva effect)
				// as soon as effect is present, and lingers until it is gone
				if (StatusEffects.IsTemporaryParticleEffectActive(entity, ESpellNames.flashheal1.ToString()))
				{
					// Flash Heal 1 and 2 are checked independently, so an entity with both spawns
					// both particle sets on the same tick.
					ParticleSystem.TrySpawnParticlesFlashHeal1(entity.World, entity, final: true);
				}
				
				// Flash Heal 2  (Agronar Meraque effect)
				// as soon as effect is present, and lingers until it is gone
				if (StatusEffects.IsTemporaryParticleEffectActive(entity, ESpellNames.flashheal2.ToString()))
				{
					ParticleSystem.TrySpawnParticlesFlashHeal2(entity.World, entity, final: true);
				}
				
				
				// BUFFS
				//
				// Buff particles are PERSISTING while their meta-trait is present on the entity.
				// They are removed when the entity no longer has the required meta-trait.
				
				// regeneration 1
				if (StatusEffects.IsEffectActive(entity, ESpellNames.regeneration1.ToString()))
				{
					// Regeneration tiers are separate ifs, not else-if, so having both tiers
					// active spawns both particle sets.
					ParticleSystem.TrySpawnParticlesRegeneration1(entity.World, entity, final: true);
				}
				
				// regeneration 2
				if (StatusEffects.IsEffectActive(entity, ESpellNames.regeneration2.ToString()))
				{
					ParticleSystem.TrySpawnParticlesRegeneration2(entity.World, entity, final: true);
				}
				
				// FLASH BUFFS
				// These effects trigger particles upon their own expiration.
				// This is where to put their visual particles.
				
				// Revive 1
				// as soon as effect is present, and lingers until it is gone
				if (StatusEffects.IsTemporaryParticleEffectActive(entity, ESpellNames.revive1.ToString()))
				{
					// Revive uses the temporary-particle check like the flash heals, not the
					// persistent-effect check used for regeneration.
					ParticleSystem.TrySpawnParticlesRevive1(entity.World, entity, final: true);
				}
			}
			else
			{
				// From here on, everything runs at most once per reset cycle, so the glows and
				// orbs are spawned far less often than the debuff particles above.
				particleAccum = 0f;  // Reset timer
				
				// ATTUNEMENTS (meta-trait categories)
				// Each category get 1 particle around the entity feet,
				// indicating its attunement type.
				
				// Neutral
				if (  // Neutral
			    StatusEffects.IsEffectActive(entity, ESpellNames.equilibrium1.ToString()) // Pathfinder T1
			    || StatusEffects.IsEffectActive(entity, ESpellNames.equilibrium2.ToString()) // Pathfinder T2
			    || StatusEffects.IsEffectActive(entity, ESpellNames.lavawalking1.ToString()) // Hearthwall T1
			    || StatusEffects.IsEffectActive(entity, ESpellNames.waterwalking1.ToString()) // Wavewalk T1
			    || StatusEffects.IsEffectActive(entity, ESpellNames.intellect1.ToString()) // Clarity T1
			    || StatusEffects.IsEffectActive(entity, ESpellNames.intellect2.ToString()) // Clarity T2
			    || StatusEffects.IsEffectActive(entity, ESpellNames.plunder1.ToString()) // Windfall T1
			    || StatusEffects.IsEffectActive(entity, ESpellNames.plunder2.ToString()) // Windfall T2
			    || StatusEffects.IsEffectActive(entity, ESpellNames.tinkerer1.ToString()) // Tinker T1
			    || StatusEffects.IsEffectActive(entity, ESpellNames.tinkerer2.ToString()) // Tinker T2
			    || StatusEffects.IsEffectActive(entity, ESpellNames.resistelements1.ToString()) // Magic Resist T1
				 	|| StatusEffects.IsEffectActive(entity, ESpellNames.resistelements2.ToString()) // Magic Resist T2
				 	|| StatusEffects.IsEffectActive(entity, ESpellNames.resistwater1.ToString()) // Rivermage T1
				 	|| StatusEffects.IsEffectActive(entity, ESpellNames.resistwater2.ToString()) // Rivermage T2
			    || StatusEffects.IsEffectActive(entity, ESpellNames.resistearth1.ToString()) // Deepwarden T1
				 	|| StatusEffects.IsEffectActive(entity, ESpellNames.resistearth2.ToString()) // Deepwarden T2
			    || StatusEffects.IsEffectActive(entity, ESpellNames.spikeshield1.ToString()) // Thornguard T1
				 	|| StatusEffects.IsEffectActive(entity, ESpellNames.spikeshield2.ToString()) // Thornguard T2
			    || StatusEffects.IsEffectActive(entity, ESpellNames.endlessbreath1.ToString()) // Sanctuary T1
			    || StatusEffects.IsEffectActive(entity, ESpellNames.prosperity1.ToString()) // Prosperity T1
			    || StatusEffects.IsEffectActive(entity, ESpellNames.temperance1.ToString()) // Temperance T1
			    || StatusEffects.IsEffectActive(entity, ESpellNames.tiderunner1.ToString()))  // Tiderunner T1
				{
					// Runs when any one listed neutral effect is active. Because || stops at the
					// first match, several active neutral buffs still produce a single glow call
					// per pass.
					ParticleSystem.TrySpawnParticleGenericBuffNeutral(entity.World, entity, final: true);
				}
				
				if (StatusEffects.IsEffectActive(entity, ESpellNames.lavawalking1.ToString())) // Hearthwall T1
				{
				}
				if (StatusEffects.IsEffectActive(entity, ESpellNames.waterwalking1.ToString())) // Wavewalk T1
				{
				}
			  if (StatusEffects.IsEffectActive(entity, ESpellNames.spikeshield1.ToString()) // Thornguard T1
				 	|| StatusEffects.IsEffectActive(entity, ESpellNames.spikeshield2.ToString())) // Thornguard T2
				{
				}
				if (StatusEffects.IsEffectActive(entity, ESpellNames.endlessbreath1.ToString())) // Sanctuary T1
				{
				}
				
				// Magic
				
				if (StatusEffects.IsEffectActive(entity, ESpellNames.resistelements1.ToString()) // Magic Resist T1
				 	|| StatusEffects.IsEffectActive(entity, ESpellNames.resistelements2.ToString())) // Magic Resist T2
				{
					// Resistance buffs are also in the neutral list above, so Magic Resist T1
					// alone triggers both the neutral glow and this orb on the same pass. Each
					// resistance passes its own orb slot (particleTypeIn), from 0 to 8, and its own
					// colour, colour spread and alpha; rngalphaIn is 35 for all of them.
					ParticleSystem.TrySpawnParticleResistBuffRotatingOrb(entity.World, entity, final: true,
					particleTypeIn: 0, redIn: 105, greenIn: 60, blueIn: 25,
					rngredIn: 220, rnggreenIn: 25, rngblueIn: 20,
					alphaIn: 15, rngalphaIn: 35);
				}
				
				if (StatusEffects.IsEffectActive(entity, ESpellNames.resistwater1.ToString()) // Rivermage T1
				 	|| StatusEffects.IsEffectActive(entity, ESpellNames.resistwater2.ToString())) // Rivermage T2
				{
					// Same call as the Magic Resist orb, changing only the colour arguments: orb
					// type 2 with its own colour and quantity values.
					ParticleSystem.TrySpawnParticleResistBuffRotatingOrb(entity.World, entity, final: true,
					particleTypeIn: 2, redIn: 0, greenIn: 80, blueIn: 210,
					rngredIn: 220, rnggreenIn: 15, rngblueIn: 40,
					alphaIn: 45, rngalphaIn: 35);
				}
				
				if (StatusEffects.IsEffectActive(entity, ESpellNames.resistearth1.ToString()) // Deepwarden T1
				 	|| StatusEffects.IsEffectActive(entity, ESpellNames.resistearth2.ToString())) // Deepwarden T2
				{
					// Orb type 4. Deepwarden is the only resistance orb passing 100 rather than
					// 220 for rngredIn.
					ParticleSystem.TrySpawnParticleResistBuffRotatingOrb(entity.World, entity, final: true,
					particleTypeIn: 4, redIn: 240, greenIn: 105, blueIn: 15,
					rngredIn: 100, rnggreenIn: 15, rngblueIn: 30,
					alphaIn: 10, rngalphaIn: 35);
				}
				
			  if (StatusEffects.IsEffectActive(entity, ESpellNames.prosperity1.ToString())) // Prosperity T1
				{
				}
				
			  if (StatusEffects.IsEffectActive(entity, ESpellNames.temperance1.ToString())) // Temperance T1
				{
				}
				
			 	if (StatusEffects.IsEffectActive(entity, ESpellNames.tiderunner1.ToString())) // Tiderunner T1
				{
				}
				
				// Light
				if (  // Light
					 StatusEffects.IsEffectActive(entity, ESpellNames.agility1.ToString())  // Graceful Feet T1
					 || StatusEffects.IsEffectActive(entity, ESpellNames.agility2.ToString()) // Graceful Feet T2
					 || StatusEffects.IsEffectActive(entity, ESpellNames.nourishingaura1.ToString()) // Verdant Aura T1
					 || StatusEffects.IsEffectActive(entity, ESpellNames.nourishingaura2.ToString()) // Verdant Aura T2
					 || StatusEffects.IsEffectActive(entity, ESpellNames.rapidshot1.ToString())  // Swift Draw T1
					 || StatusEffects.IsEffectActive(entity, ESpellNames.rapidshot2.ToString()) // Swift Draw T2
					 || StatusEffects.IsEffectActive(entity, ESpellNames.resistfire1.ToString()) // Midsoot T1
					 || StatusEffects.IsEffectActive(entity, ESpellNames.resistfire2.ToString()) // Midsoot T2
					 || StatusEffects.IsEffectActive(entity, ESpellNames.resistlightning1.ToString()) // Daybright T1
					 || StatusEffects.IsEffectActive(entity, ESpellNames.resistlightning2.ToString()) // Daybright
					 || StatusEffects.IsEffectActive(entity, ESpellNames.resistnature1.ToString()) // Evergreen T1
					 || StatusEffects.IsEffectActive(entity, ESpellNames.resistnature2.ToString()) // Evergreen T2
					 || StatusEffects.IsEffectActive(entity, ESpellNames.barrier1.ToString()) // Barrier T1
					 || StatusEffects.IsEffectActive(entity, ESpellNames.barrier2.ToString()) // Barrier T2
					 || StatusEffects.IsEffectActive(entity, ESpellNames.fly1.ToString()) // Wings of Passage T1
					 || StatusEffects.IsEffectActive(entity, ESpellNames.featherfall1.ToString())) // Featherfall T1
				{
					// Light-category glow, spawned once per pass no matter how many light effects
					// match. Fire, lightning and nature resistances, and Wings of Passage, also
					// spawn their own extra particles further down.
					ParticleSystem.TrySpawnParticleGenericBuffLight(entity.World, entity, final: true);
				}
				
				if (StatusEffects.IsEffectActive(entity, ESpellNames.resistfire1.ToString()) // Midsoot T1
				 	|| StatusEffects.IsEffectActive(entity, ESpellNames.resistfire2.ToString())) // Midsoot T2
				{
					// Midsoot is in the light list, so it gets the light glow plus this orb of
					// type 1.
					ParticleSystem.TrySpawnParticleResistBuffRotatingOrb(entity.World, entity, final: true,
					particleTypeIn: 1, redIn: 235, greenIn: 80, blueIn: 0,
					rngredIn: 220, rnggreenIn: 20, rngblueIn: 60,
					alphaIn: 20, rngalphaIn: 35);
				}
				
				if (StatusEffects.IsEffectActive(entity, ESpellNames.resistlightning1.ToString()) // Daybright T1
				 	|| StatusEffects.IsEffectActive(entity, ESpellNames.resistlightning2.ToString())) // Daybright
				{
					// Orb type 6 for Daybright. Either tier selects the same orb and values.
					ParticleSystem.TrySpawnParticleResistBuffRotatingOrb(entity.World, entity, final: true,
					particleTypeIn: 6, redIn: 230, greenIn: 185, blueIn: 0,
					rngredIn: 220, rnggreenIn: 26, rngblueIn: 45,
					alphaIn: 20, rngalphaIn: 35);
				}
				
				if (StatusEffects.IsEffectActive(entity, ESpellNames.resistnature1.ToString()) // Evergreen T1
				 	|| StatusEffects.IsEffectActive(entity, ESpellNames.resistnature2.ToString())) // Evergreen T2
				{
					// Orb type 7 for Evergreen; it shares its intensity and quantity values with
					// Midsoot and differs only in orb type and colour.
					ParticleSystem.TrySpawnParticleResistBuffRotatingOrb(entity.World, entity, final: true,
					particleTypeIn: 7, redIn: 20, greenIn: 170, blueIn: 20,
					rngredIn: 220, rnggreenIn: 20, rngblueIn: 60,
					alphaIn: 20, rngalphaIn: 35);
				}
				
				if (StatusEffects.IsEffectActive(entity, ESpellNames.barrier1.ToString()) // Barrier T1
				 	|| StatusEffects.IsEffectActive(entity, ESpellNames.barrier2.ToString())) // Barrier T2
				{
				}
				
				if (StatusEffects.IsEffectActive(entity, ESpellNames.fly1.ToString())) // Wings of Passage T1
				{
					// Wings of Passage spawns the light glow above and this wing effect on the
					// same pass, since fly1 is in both conditions.
					ParticleSystem.TrySpawnParticleYellowWings(entity.World, entity, final: true);
				}
				
				if (StatusEffects.IsEffectActive(entity, ESpellNames.featherfall1.ToString())) // Featherfall T1
				{
				}
				
				// Dark
				if (  // Dark
				 	 StatusEffects.IsEffectActive(entity, ESpellNames.butcher1.ToString()) // Trophy Hunter T1
					 || StatusEffects.IsEffectActive(entity, ESpellNames.butcher2.ToString()) // Trophy Hunter T2
					 || StatusEffects.IsEffectActive(entity, ESpellNames.excavation1.ToString()) // Excavation T1
					 || StatusEffects.IsEffectActive(entity, ESpellNames.excavation2.ToString()) // Excavation T2
				 	 || StatusEffects.IsEffectActive(entity, ESpellNames.silentsteps1.ToString()) // Silent Steps T1
					 || StatusEffects.IsEffectActive(entity, ESpellNames.silentsteps2.ToString()) // Silent Steps T2
					 || StatusEffects.IsEffectActive(entity, ESpellNames.strengthen1.ToString()) // Power T1
					 || StatusEffects.IsEffectActive(entity, ESpellNames.strengthen2.ToString()) // Power T2
					 || StatusEffects.IsEffectActive(entity, ESpellNames.swiftness1.ToString()) // Swiftness T1
					 || StatusEffects.IsEffectActive(entity, ESpellNames.swiftness2.ToString()) // Swiftness T2
					 || StatusEffects.IsEffectActive(entity, ESpellNames.resistwind1.ToString()) // Stormcloak T1
					 || StatusEffects.IsEffectActive(entity, ESpellNames.resistwind2.ToString()) // Stormcloak
					 || StatusEffects.IsEffectActive(entity, ESpellNames.resistfrost1.ToString()) // Fimbulwinter T1
					 || StatusEffects.IsEffectActive(entity, ESpellNames.resistfrost2.ToString()) // Fimbulwinter T2
					 || StatusEffects.IsEffectActive(entity, ESpellNames.resistarcane1.ToString()) // Arcane Ward T1
					 || StatusEffects.IsEffectActive(entity, ESpellNames.resistarcane2.ToString()) // Arcane Ward T2
					 || StatusEffects.IsEffectActive(entity, ESpellNames.markofthezephyr1.ToString()) // Mark of the Zephyr T1
					 || StatusEffects.IsEffectActive(entity, ESpellNames.soaringleap1.ToString()) // Soaring Leap T1
					 || StatusEffects.IsEffectActive(entity, ESpellNames.whisperingvoid1.ToString()) // Cloak of the Avian Veil T1
					 || StatusEffects.IsEffectActive(entity, ESpellNames.wraithwalk1.ToString())) // Wraithwalk T1
				{
					// Dark-category glow. One entity can get the neutral, light and dark glows
					// together if it has buffs from each category.
					ParticleSystem.TrySpawnParticleGenericBuffDark(entity.World, entity, final: true);
				}
				
				if (StatusEffects.IsEffectActive(entity, ESpellNames.resistwind1.ToString()) // Stormcloak T1
				 	|| StatusEffects.IsEffectActive(entity, ESpellNames.resistwind2.ToString())) // Stormcloak
				{
					// Orb type 3 for Stormcloak. It has the largest alphaIn of the
					// resistance orbs, 55.
					ParticleSystem.TrySpawnParticleResistBuffRotatingOrb(entity.World, entity, final: true,
					particleTypeIn: 3, redIn: 185, greenIn: 185, blueIn: 185,
					rngredIn: 220, rnggreenIn: 55, rngblueIn: 55,
					alphaIn: 55, rngalphaIn: 35);
				}
					
				if (StatusEffects.IsEffectActive(entity, ESpellNames.resistfrost1.ToString()) // Fimbulwinter T1
				 	|| StatusEffects.IsEffectActive(entity, ESpellNames.resistfrost2.ToString())) // Fimbulwinter T2
				{
					// Orb type 5 for Fimbulwinter, which is also in the dark list and so spawns
					// alongside the dark glow.
					ParticleSystem.TrySpawnParticleResistBuffRotatingOrb(entity.World, entity, final: true,
					particleTypeIn: 5, redIn: 20, greenIn: 190, blueIn: 225,
					rngredIn: 220, rnggreenIn: 20, rngblueIn: 45,
					alphaIn: 31, rngalphaIn: 35);
				}
				
				if (StatusEffects.IsEffectActive(entity, ESpellNames.resistarcane1.ToString()) // Arcane Ward T1
				 	|| StatusEffects.IsEffectActive(entity, ESpellNames.resistarcane2.ToString())) // Arcane Ward T2
				{
					// Orb type 8 for Arcane Ward, the highest orb type passed in this method.
					ParticleSystem.TrySpawnParticleResistBuffRotatingOrb(entity.World, entity, final: true,
					particleTypeIn: 8, redIn: 135, greenIn: 20, blueIn: 215,
					rngredIn: 220, rnggreenIn: 45, rngblueIn: 30,
					alphaIn: 40, rngalphaIn: 35);
				}
				
				if (StatusEffects.IsEffectActive(entity, ESpellNames.markofthezephyr1.ToString())) // Mark of the Zephyr T1
				{
				}
				
				if (StatusEffects.IsEffectActive(entity, ESpellNames.whisperingvoid1.ToString())) // Cloak of the Avian Veil T1
				{
				}
				
				if (StatusEffects.IsEffectActive(entity, ESpellNames.wraithwalk1.ToString())) // Wraithwalk T1
				{
				}
				
				if (StatusEffects.IsEffectActive(entity, ESpellNames.swiftness1.ToString()) // Swiftness T1
					 || StatusEffects.IsEffectActive(entity, ESpellNames.swiftness2.ToString())) // Swiftness T2
				{
				}
			}
		}
		
		/// <summary>
		/// Goes through every spell in DravoLor.FullSpellDictionary and keeps only those with
		/// a buff duration type that are currently active on this entity.
		/// </summary>
		private void SpawnActiveBuffParticles()
		{
			// Each entry pairs a spell name key with its SpellBase; the key is the same string
			// form OnGameTick builds from ESpellNames.
			foreach (var spell in DravoLor.FullSpellDictionary)
			{
				string spellName = spell.Key;
				SpellBase spellClass = spell.Value;
				// Spells whose BuffDurationType is none are skipped before any status lookup.
				if (spellClass.BuffDurationType.Equals(EnumBuffDurationType.none)) continue;
				// The status check uses the dictionary key as the effect name, matching how
				// OnGameTick queries effects.
				if (!StatusEffects.IsEffectActive(entity, spellName)) continue;
			}
		}
	}
}
