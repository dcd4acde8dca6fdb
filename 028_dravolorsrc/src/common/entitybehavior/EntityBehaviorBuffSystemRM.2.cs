/*
 * Runs a player's timed buffs, debuffs and spell states, once per game tick. Every timer lives in
 * the entity's WatchedAttributes under a fixed key, so OnGameTick reads it through a property and
 * the value reaches clients. OnGameTick sets up defaults on the first tick after login and waits
 * until the player is ready. It then runs three cadences: a pulse of just over a second that
 * counts timers down and applies drain effects, a pulse of just over a quarter second for movement
 * debuffs, and per-tick movement and spell effects. Each timer is mirrored into the static
 * HudPlayerBuffListRM.BuffList entry for its spell name. Boolean Active* flags make sure a toggled
 * effect's add and remove logic each run only once per change.
 */
using Newtonsoft.Json;
using ProtoBuf;
using dravolor.src.client;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.entitybehavior
{
	public class EntityBehaviorBuffSystemRM : EntityBehavior
	{
		/// <summary>
		/// Set only on the client side during the first-login block of OnGameTick; on the server it
		/// stays null.
		/// </summary>
		private ICoreClientAPI capi;
		/// <summary>
		/// Created and initialised on the first processed tick rather than in the constructor, so
		/// it is null until OnGameTick has run once.
		/// </summary>
		public ParticleSystemRM ParticlesRM;
		/// <summary>
		/// Each *TextOnly string is the WatchedAttributes key that the matching timer property
		/// below reads and writes; ClearRandomActiveDebuff also builds keys of the same
		/// "entitybehavior-debuff-&lt;name&gt;-timer_rm" shape from property names.
		/// </summary>
		protected string BuffStabilityStabilizerTimerTextOnly { get; } = "entitybehavior-buff-stabilitystabilizer-timer_rm";
		protected string BuffRegeneration1TimerTextOnly { get; } = "entitybehavior-buff-regeneration1-timer_rm";
		protected string BuffRegeneration2TimerTextOnly { get; } = "entitybehavior-buff-regeneration2-timer_rm";
		protected string DebuffCooldownForPetSpawningTimerTextOnly { get; } = "entitybehavior-debuff-cooldownforpetspawning-timer_rm";
		protected string DebuffEssenceExhaustionEligibleTextOnly { get; } = "entitybehavior-debuff-essenceexhaustion-eligible_rm";
		protected string DebuffEssenceExhaustionTimerTextOnly { get; } = "entitybehavior-debuff-essenceexhaustion-timer_rm";
		protected string DebuffSpellScrollExhaustionTimerTextOnly { get; } = "entitybehavior-debuff-spellscrollexhaustion-timer_rm";
		protected string DebuffRustSicknessTimerTextOnly { get; } = "entitybehavior-debuff-rustsickness-timer_rm";
		protected string DebuffSilenceTimerTextOnly { get; } = "entitybehavior-debuff-silence-timer_rm";
		protected string DebuffBlindTimerTextOnly { get; } = "entitybehavior-debuff-blind-timer_rm";
		protected string DebuffConfusionTimerTextOnly { get; } = "entitybehavior-debuff-confusion-timer_rm";
		protected string DebuffDisarmTimerTextOnly { get; } = "entitybehavior-debuff-disarm-timer_rm";
		protected string DebuffDriftTimerTextOnly { get; } = "entitybehavior-debuff-drift-timer_rm";
		protected string DebuffFatigueTimerTextOnly { get; } = "entitybehavior-debuff-fatigue-timer_rm";
		protected string DebuffFlickerfireTimerTextOnly { get; } = "entitybehavior-debuff-flickerfire-timer_rm";
		protected string DebuffFrozenTimerTextOnly { get; } = "entitybehavior-debuff-frozen-timer_rm";
		protected string DebuffLucentAgonyTimerTextOnly { get; } = "entitybehavior-debuff-lucentagony-timer_rm";
		protected string DebuffManaburnTimerTextOnly { get; } = "entitybehavior-debuff-manaburn-timer_rm";
		protected string DebuffOvergrowthTimerTextOnly { get; } = "entitybehavior-debuff-overgrowth-timer_rm";
		protected string DebuffParalysisTimerTextOnly { get; } = "entitybehavior-debuff-paralysis-timer_rm";
		protected string DebuffRecoilTimerTextOnly { get; } = "entitybehavior-debuff-recoil-timer_rm";
		protected string DebuffSoulrotTimerTextOnly { get; } = "entitybehavior-debuff-soulrot-timer_rm";
		protected string DebuffStasisTimerTextOnly { get; } = "entitybehavior-debuff-stasis-timer_rm";
		protected string DebuffUmbralAgonyTimerTextOnly { get; } = "entitybehavior-debuff-umbralagony-timer_rm";
		protected string DebuffWeaknessTimerTextOnly { get; } = "entitybehavior-debuff-weakness-timer_rm";
		protected string DebuffWeightedTimerTextOnly { get; } = "entitybehavior-debuff-weighted-timer_rm";
		protected string DebuffWitherTimerTextOnly { get; } = "entitybehavior-debuff-wither-timer_rm";
		/// <summary>
		/// Guards the one-time setup block in OnGameTick; it is per behavior instance, so a fresh
		/// instance repeats the setup.
		/// </summary>
		private bool RunOnFirstLogin = true;
		private SystemTemporalStability tempStabilitySystem;
		/// <summary>
		/// Accumulates deltaTime for the roughly one-second pulse; it is reset to 0 rather than
		/// reduced by 1, so leftover time is dropped and each pulse starts counting from scratch.
		/// </summary>
		private float oneSecAccum2;
		/// <summary>
		/// Accumulates deltaTime for the quarter-second pulse that drives disarm, drift,
		/// flickerfire and overgrowth.
		/// </summary>
		private float oneSecAccum3;
		private long lastJump;
		/// <summary>
		/// The Active* flags record whether a toggled effect's add logic has already run, so
		/// OnGameTick calls add once when a timer or attribute turns on and remove once when it
		/// turns off.
		/// </summary>
		private bool ActiveSpellFly { get; set; }
		private bool ActiveSpellWraithWalk { get; set; }
		private bool ActiveDebuffWither { get; set; }
		private bool ActiveDebuffWeighted { get; set; }
		private bool ActiveDebuffStasis { get; set; }
		private bool ActiveDebuffParalysis { get; set; }
		/// <summary>
		/// Counts drift pushes in ApplyLogicDebuffDrift; it is not reset when the drift timer ends,
		/// so a new drift debuff continues from the previous count.
		/// </summary>
		private int ActiveDebuffDriftCharge { get; set; }
		private bool ActiveDebuffOvergrowth { get; set; }
		/// <summary>
		/// Pulse counters for the tea effects: each matching ApplyLogic call adds one per
		/// one-second pulse, and mana is granted when a counter reaches 5.
		/// </summary>
		private int TickerRiftbloomTea1 { get; set; }
		private int TickerRiftbloomTea2 { get; set; }
		private int TickerRiftbloomTea3 { get; set; }
		/// <summary>
		/// Base mana per grant for each tea tier; OnGameTick sets them to 1, 2 and 3 (enchanted 2,
		/// 4, 6) on first login.
		/// </summary>
		private int ManaAmountRiftbloomTea1 { get; set; }
		private int ManaAmountRiftbloomTea2 { get; set; }
		private int ManaAmountRiftbloomTea3 { get; set; }
		private int ManaAmountEnchantedRiftbloomTea1 { get; set; }
		private int ManaAmountEnchantedRiftbloomTea2 { get; set; }
		private int ManaAmountEnchantedRiftbloomTea3 { get; set; }
		private int DoubleJumpStatus { get; set; }
		private bool CanDoubleJump { get; set; }
		
		/* WATCHED ATTRIBUTES - FLOATS/INTS */
		
		/// <summary>
		/// ESpellNames.stabilize (Buff)
		/// </summary>
		public int BuffStabilityStabilizer
		{
			// All timer properties share one pattern: the getter reads an int (0 when the key is
			// absent) and the setter writes it and marks the path dirty, so every change is
			// flagged for sync.
			get { return entity.WatchedAttributes.GetInt(BuffStabilityStabilizerTimerTextOnly); }
			set { entity.WatchedAttributes.SetInt(BuffStabilityStabilizerTimerTextOnly, value); entity.WatchedAttributes.MarkPathDirty(BuffStabilityStabilizerTimerTextOnly); }
		}
		
		/// <summary>
		/// ESpellNames.regeneration1 (Buff)
		/// </summary>
		public int BuffRegeneration1
		{
			get { return entity.WatchedAttributes.GetInt(BuffRegeneration1TimerTextOnly); }
			set { entity.WatchedAttributes.SetInt(BuffRegeneration1TimerTextOnly, value); entity.WatchedAttributes.MarkPathDirty(BuffRegeneration1TimerTextOnly); }
		}
		
		/// <summary>
		/// ESpellNames.regeneration2 (Buff)
		/// </summary>
		public int BuffRegeneration2
		{
			get { return entity.WatchedAttributes.GetInt(BuffRegeneration2TimerTextOnly); }
			set { entity.WatchedAttributes.SetInt(BuffRegeneration2TimerTextOnly, value); entity.WatchedAttributes.MarkPathDirty(BuffRegeneration2TimerTextOnly); }
		}
		
		/// <summary>
		/// ESpellNames.globalcooldownforpetspawning (Debuff)
		/// </summary>
		public int DebuffCooldownForPetSpawning
		{
			get { return entity.WatchedAttributes.GetInt(DebuffCooldownForPetSpawningTimerTextOnly); }
			set { entity.WatchedAttributes.SetInt(DebuffCooldownForPetSpawningTimerTextOnly, value); entity.WatchedAttributes.MarkPathDirty(DebuffCooldownForPetSpawningTimerTextOnly); }
		}

		/// <summary>
		/// ESpellNames.essenceexhaustion (Debuff)
		/// </summary>
		public bool DebuffEssenceExhaustionEligible
		{
			// The only boolean debuff attribute; ClearRandomActiveDebuff filters on int
			// properties, so this flag is never picked there.
			get { return entity.WatchedAttributes.GetBool(DebuffEssenceExhaustionEligibleTextOnly); }
			set { entity.WatchedAttributes.SetBool(DebuffEssenceExhaustionEligibleTextOnly, value); entity.WatchedAttributes.MarkPathDirty(DebuffEssenceExhaustionEligibleTextOnly); }
		}
		
		/// <summary>
		/// ESpellNames.essenceexhaustion (Debuff)
		/// </summary>
		public int DebuffEssenceExhaustionTimer
		{
			get { return entity.WatchedAttributes.GetInt(DebuffEssenceExhaustionTimerTextOnly); }
			set { entity.WatchedAttributes.SetInt(DebuffEssenceExhaustionTimerTextOnly, value); entity.WatchedAttributes.MarkPathDirty(DebuffEssenceExhaustionTimerTextOnly); }
		}
		
		/// <summary>
		/// ESpellNames.spellscrollexhaustion (Debuff)
		/// </summary>
		public int DebuffSpellScrollExhaustionTimer
		{
			get { return entity.WatchedAttributes.GetInt(DebuffSpellScrollExhaustionTimerTextOnly); }
			set { entity.WatchedAttributes.SetInt(DebuffSpellScrollExhaustionTimerTextOnly, value); entity.WatchedAttributes.MarkPathDirty(DebuffSpellScrollExhaustionTimerTextOnly); }
		}
		
		/// <summary>
		/// ESpellNames.rustsickness (Debuff)
		/// </summary>
		public int DebuffRustSickness
		{
			get { return entity.WatchedAttributes.GetInt(DebuffRustSicknessTimerTextOnly); }
			set { entity.WatchedAttributes.SetInt(DebuffRustSicknessTimerTextOnly, value); entity.WatchedAttributes.MarkPathDirty(DebuffRustSicknessTimerTextOnly); }
		}
		
		/// <summary>
		/// ESpellNames.silence (Debuff)
		/// </summary>
		public int DebuffSilence
		{
			get { return entity.WatchedAttributes.GetInt(DebuffSilenceTimerTextOnly); }
			set { entity.WatchedAttributes.SetInt(DebuffSilenceTimerTextOnly, value); entity.WatchedAttributes.MarkPathDirty(DebuffSilenceTimerTextOnly); }
		}
		
		/// <summary>
		/// ESpellNames.blind (Debuff)
		/// </summary>
		public int DebuffBlind
		{
			get { return entity.WatchedAttributes.GetInt(DebuffBlindTimerTextOnly); }
			set { entity.WatchedAttributes.SetInt(DebuffBlindTimerTextOnly, value); entity.WatchedAttributes.MarkPathDirty(DebuffBlindTimerTextOnly); }
		}
		
		/// <summary>
		/// ESpellNames.confusion (Debuff)
		/// </summary>
		public int DebuffConfusion
		{
			get { return entity.WatchedAttributes.GetInt(DebuffConfusionTimerTextOnly); }
			set { entity.WatchedAttributes.SetInt(DebuffConfusionTimerTextOnly, value); entity.WatchedAttributes.MarkPathDirty(DebuffConfusionTimerTextOnly); }
		}
		
		/// <summary>
		/// ESpellNames.disarm (Debuff)
		/// </summary>
		public int DebuffDisarm
		{
			get { return entity.WatchedAttributes.GetInt(DebuffDisarmTimerTextOnly); }
			set { entity.WatchedAttributes.SetInt(DebuffDisarmTimerTextOnly, value); entity.WatchedAttributes.MarkPathDirty(DebuffDisarmTimerTextOnly); }
		}
		
		/// <summary>
		/// ESpellNames.drift (Debuff)
		/// </summary>
		public int DebuffDrift
		{
			get { return entity.WatchedAttributes.GetInt(DebuffDriftTimerTextOnly); }
			set { entity.WatchedAttributes.SetInt(DebuffDriftTimerTextOnly, value); entity.WatchedAttributes.MarkPathDirty(DebuffDriftTimerTextOnly); }
		}
		
		/// <summary>
		/// ESpellNames.fatigue (Debuff)
		/// </summary>
		public int DebuffFatigue
		{
			get { return entity.WatchedAttributes.GetInt(DebuffFatigueTimerTextOnly); }
			set { entity.WatchedAttributes.SetInt(DebuffFatigueTimerTextOnly, value); entity.WatchedAttributes.MarkPathDirty(DebuffFatigueTimerTextOnly); }
		}
		
		/// <summary>
		/// ESpellNames.flickerfire (Debuff)
		/// </summary>
		public int DebuffFlickerfire
		{
			get { return entity.WatchedAttributes.GetInt(DebuffFlickerfireTimerTextOnly); }
			set { entity.WatchedAttributes.SetInt(DebuffFlickerfireTimerTextOnly, value); entity.WatchedAttributes.MarkPathDirty(DebuffFlickerfireTimerTextOnly); }
		}
		
		/// <summary>
		/// ESpellNames.frozen (Debuff)
		/// </summary>
		public int DebuffFrozen
		{
			get { return entity.WatchedAttributes.GetInt(DebuffFrozenTimerTextOnly); }
			set { entity.WatchedAttributes.SetInt(DebuffFrozenTimerTextOnly, value); entity.WatchedAttributes.MarkPathDirty(DebuffFrozenTimerTextOnly); }
		}
		
		/// <summary>
		/// ESpellNames.lucentagony (Debuff)
		/// </summary>
		public int DebuffLucentAgony
		{
			get { return entity.WatchedAttributes.GetInt(DebuffLucentAgonyTimerTextOnly); }
			set { entity.WatchedAttributes.SetInt(DebuffLucentAgonyTimerTextOnly, value); entity.WatchedAttributes.MarkPathDirty(DebuffLucentAgonyTimerTextOnly); }
		}

		/// <summary>
		/// ESpellNames.manaburn (Debuff)
		/// </summary>
		public int DebuffManaburn
		{
			get { return entity.WatchedAttributes.GetInt(DebuffManaburnTimerTextOnly); }
			set { entity.WatchedAttributes.SetInt(DebuffManaburnTimerTextOnly, value); entity.WatchedAttributes.MarkPathDirty(DebuffManaburnTimerTextOnly); }
		}
		
		/// <summary>
		/// ESpellNames.overgrowth (Debuff)
		/// </summary>
		public int DebuffOvergrowth
		{
			get { return entity.WatchedAttributes.GetInt(DebuffOvergrowthTimerTextOnly); }
			set { entity.WatchedAttributes.SetInt(DebuffOvergrowthTimerTextOnly, value); entity.WatchedAttributes.MarkPathDirty(DebuffOvergrowthTimerTextOnly); }
		}
		
		/// <summary>
		/// ESpellNames.paralysis (Debuff)
		/// </summary>
		public int DebuffParalysis
		{
			get { return entity.WatchedAttributes.GetInt(DebuffParalysisTimerTextOnly); }
			set { entity.WatchedAttributes.SetInt(DebuffParalysisTimerTextOnly, value); entity.WatchedAttributes.MarkPathDirty(DebuffParalysisTimerTextOnly); }
		}
		
		/// <summary>
		/// ESpellNames.recoil (Debuff)
		/// </summary>
		public int DebuffRecoil
		{
			get { return entity.WatchedAttributes.GetInt(DebuffRecoilTimerTextOnly); }
			set { entity.WatchedAttributes.SetInt(DebuffRecoilTimerTextOnly, value); entity.WatchedAttributes.MarkPathDirty(DebuffRecoilTimerTextOnly); }
		}

		/// <summary>
		/// ESpellNames.soulrot (Debuff)
		/// </summary>
		public int DebuffSoulrot
		{
			get { return entity.WatchedAttributes.GetInt(DebuffSoulrotTimerTextOnly); }
			set { entity.WatchedAttributes.SetInt(DebuffSoulrotTimerTextOnly, value); entity.WatchedAttributes.MarkPathDirty(DebuffSoulrotTimerTextOnly); }
		}
		
		/// <summary>
		/// ESpellNames.stasis (Debuff)
		/// </summary>
		public int DebuffStasis
		{
			get { return entity.WatchedAttributes.GetInt(DebuffStasisTimerTextOnly); }
			set { entity.WatchedAttributes.SetInt(DebuffStasisTimerTextOnly, value); entity.WatchedAttributes.MarkPathDirty(DebuffStasisTimerTextOnly); }
		}
		
		/// <summary>
		/// ESpellNames.umbralagony (Debuff)
		/// </summary>
		public int DebuffUmbralAgony
		{
			get { return entity.WatchedAttributes.GetInt(DebuffUmbralAgonyTimerTextOnly); }
			set { entity.WatchedAttributes.SetInt(DebuffUmbralAgonyTimerTextOnly, value); entity.WatchedAttributes.MarkPathDirty(DebuffUmbralAgonyTimerTextOnly); }
		}
		
		/// <summary>
		/// ESpellNames.weakness (Debuff)
		/// </summary>
		public int DebuffWeakness
		{
			get { return entity.WatchedAttributes.GetInt(DebuffWeaknessTimerTextOnly); }
			set { entity.WatchedAttributes.SetInt(DebuffWeaknessTimerTextOnly, value); entity.WatchedAttributes.MarkPathDirty(DebuffWeaknessTimerTextOnly); }
		}
		
		/// <summary>
		/// ESpellNames.weighted (Debuff)
		/// </summary>
		public int DebuffWeighted
		{
			get { return entity.WatchedAttributes.GetInt(DebuffWeightedTimerTextOnly); }
			set { entity.WatchedAttributes.SetInt(DebuffWeightedTimerTextOnly, value); entity.WatchedAttributes.MarkPathDirty(DebuffWeightedTimerTextOnly); }
		}
		
		/// <summary>
		/// ESpellNames.wither (Debuff)
		/// </summary>
		public int DebuffWither
		{
			get { return entity.WatchedAttributes.GetInt(DebuffWitherTimerTextOnly); }
			set { entity.WatchedAttributes.SetInt(DebuffWitherTimerTextOnly, value); entity.WatchedAttributes.MarkPathDirty(DebuffWitherTimerTextOnly); }
		}

		/* SERIALIZED LISTS FOR PLAYER LOGIN */
		
		#region Player Login Serialization
		[ProtoMember(1)]
		public List<string> serializedBuffListName = new List<string>();
		
		/// <summary>
		/// Both lists are joined with ';' by AddLogicDebuffStasis into the last-stasis watched
		/// strings; name and duration entries are paired by index, so the two lists must stay the
		/// same length and order.
		/// </summary>
		[ProtoMember(2)]
		public List<string> serializedBuffListDuration = new List<string>();
		#endregion
		
		/// <summary>
		/// Returned by PropertyName, so it is the identifier under which this behavior is looked
		/// up.
		/// </summary>
		public static string NAME { get; } = "EntityBehaviorBuffSystemRM";
		
		public EntityBehaviorBuffSystemRM(Entity entity) : base(entity) 
		{
			// Resolves the temporal stability mod system once, so the stabilizer buff can query
			// stability at the player's position each tick.
			tempStabilitySystem = entity.Api.ModLoader.GetModSystem<SystemTemporalStability>(true);
		}

		public override void Initialize(EntityProperties properties, JsonObject typeAttributes)
		{
			base.Initialize(properties, typeAttributes);
			
			// Clears every edge flag so that the first tick treats all toggled effects as not yet
			// applied.
			ActiveSpellFly = false;
			ActiveSpellWraithWalk = false;
			ActiveDebuffWither = false;
			ActiveDebuffWeighted = false;
			ActiveDebuffStasis = false;
			ActiveDebuffParalysis = false;
			ActiveDebuffOvergrowth = false;
		}
		
		public override string PropertyName() => NAME;
		
		public override void OnEntityDeath(DamageSource damageSourceForDeath)
		{
			// For a player, the cleanup runs on the server player's entity; other living entities
			// are reset directly, and entities that are neither skip straight to the timer reset.
			if (entity is EntityPlayer)
			{
				IServerPlayer mirrorplayer = GetIServerPlayer();
				
				StatusEffects effect = new StatusEffects();
				
				effect.ResetAllTempStats(mirrorplayer.Entity, "dravolor");
				effect.ResetAllListeners(mirrorplayer.Entity, "entity-spelleffects-id_rm", "entity-tickingspell-id_rm");
			}
			else if (entity is EntityAgent)
			{
				StatusEffects effect = new StatusEffects();
				
				effect.ResetAllTempStats(entity, "dravolor");
				effect.ResetAllListeners(entity, "entity-spelleffects-id_rm", "entity-tickingspell-id_rm");
			}
			
			// Zeroes the debuff timers from rust sickness through wither and drops their HUD
			// entries; the buff timers, the essence and spell-scroll exhaustion timers and the
			// pet-spawn cooldown are left as they are.
			ResetAllBuffsAndDebuffs(entity as EntityPlayer);
			
			base.OnEntityDeath(damageSourceForDeath);
		}
		
		#region Ticker
		
		public override void OnGameTick(float deltaTime)
		{
			// Only player entities are processed; for any other entity with this behavior the
			// whole tick does nothing.
			if (entity != null && entity is EntityPlayer)
			{
				EntityPlayer playerIn = entity as EntityPlayer;
				
				// One-time setup on the first processed tick: it creates particles, writes any
				// missing watched timer keys, clears edge flags and sets tea counters and mana
				// amounts.
				if (RunOnFirstLogin)
				{
					if (entity.World.Side == EnumAppSide.Client)
					{
						capi = entity.Api as ICoreClientAPI;
					}
					
					// A new particle system is made for each behavior instance and initialised
					// before any effect may spawn particles.
					ParticlesRM = new ParticleSystemRM();
					
					ParticlesRM.InitEntityParticles();
					
					// Writes 0 or false for every missing timer key so later HasAttribute checks
					// and the HUD logic see defined values.
					RunWatchedAttributeDefaultValuesIfNeeded();
					
					ActiveSpellFly = false;
					ActiveSpellWraithWalk = false;
					ActiveDebuffWither = false;
					ActiveDebuffWeighted = false;
					ActiveDebuffStasis = false;
					ActiveDebuffParalysis = false;
					ActiveDebuffOvergrowth = false;
					
					// Tea counters restart at 0, so a pending grant that was partly counted before
					// a relog is lost.
					TickerRiftbloomTea1 = 0;
					TickerRiftbloomTea2 = 0;
					TickerRiftbloomTea3 = 0;
					// Base grant sizes per tier; the enchanted tiers are double the plain ones
					// (2/4/6 against 1/2/3).
					ManaAmountRiftbloomTea1 = 1;
					ManaAmountRiftbloomTea2 = 2;
					ManaAmountRiftbloomTea3 = 3;
					ManaAmountEnchantedRiftbloomTea1 = 2;
					ManaAmountEnchantedRiftbloomTea2 = 4;
					ManaAmountEnchantedRiftbloomTea3 = 6;
					DoubleJumpStatus = 0;
					
					// Cleared last, so the whole block runs again on the next tick if a line above
					// throws.
					RunOnFirstLogin = false;
				}
				
				// Nothing below runs until the client has fired its player-ready event; on the
				// server, processing stops only when a known player is connected but not yet in
				// the Playing state.
				if (playerIn.World.Side == EnumAppSide.Client)
				{
					if (!(playerIn.World.Api as ICoreClientAPI).PlayerReadyFired) return;
				}
				else
				{
					IServerPlayer serverPlayer = playerIn.World.PlayerByUid(playerIn.PlayerUID) as IServerPlayer;
					
					// When the server cannot resolve the player, serverPlayer is null and
					// processing continues instead of returning.
					if (serverPlayer != null && serverPlayer.ConnectionState != EnumClientState.Playing) return;
				}
				
				/* STANDALONE BUFFS */
				
				if (BuffStabilityStabilizer > 0)
				{
					// Runs every tick while the stabilizer timer is positive, not on the
					// one-second pulse.
					if (entity.HasBehavior<EntityBehaviorTemporalStabilityAffected>())
					{
						EntityBehaviorTemporalStabilityAffected instance = entity.GetBehavior<EntityBehaviorTemporalStabilityAffected>();
						// S + (0.15 - S) reduces to 0.15 for any stability S; for example S = 0.6
						// gives 0.6 - 0.45 = 0.15, so the offset is pinned near 0.15 up to
						// floating-point rounding.
						instance.stabilityOffset = tempStabilitySystem.GetTemporalStability(entity.Pos.AsBlockPos) + (0.15 - tempStabilitySystem.GetTemporalStability(entity.Pos.AsBlockPos));
						instance.TempStabChangeVelocity = 0.01;
					}
				}
				
				// Tiderunner only pushes while the player is swimming and pressing a movement key.
				if (entity.WatchedAttributes.HasAttribute(ESpellNames.tiderunner1.ToString()))
				{
					if (playerIn.Swimming)
					{
						if (playerIn.Controls.TriesToMove)
						{
							// The point 0.05 blocks ahead lies along the facing direction, so diff
							// is -0.05 times that direction. Subtracting diff*10*dt adds 0.5*dt
							// along the facing: at dt = 0.0167 that is about 0.008 motion per
							// tick.
							Vec3d targetside = playerIn.Pos.HorizontalAheadCopy(0.05f).XYZ;
							double diffX = playerIn.Pos.X - targetside.X;
							double diffZ = playerIn.Pos.Z - targetside.Z;
							playerIn.Pos.Motion.X -= diffX * 10.0 * (double)deltaTime;
							playerIn.Pos.Motion.Z -= diffZ * 10.0 * (double)deltaTime;
						}
					}
				}

				/* DEBUFFS */
				
				oneSecAccum2 += deltaTime;
				
				// At 60 ticks per second (dt about 0.0167) the sum first passes 1 after 61 ticks,
				// so this pulse fires a little slower than once per second.
				if (oneSecAccum2 > 1)
				{
					// Timers are counted down first, so every effect below sees the value after
					// this pulse's decrement.
					oneSecAccum2 = 0;

					// ---- Running Buff Tickers Here

					RunBuffTickers(playerIn);

					// ---- Running Debuff Tickers Here

					RunDebuffTickers(playerIn);

					// Tea mana grants only run on the server, which owns the mana attribute; the
					// client sees the result through sync.
					if (entity.World.Side.IsServer())
					{
						if (entity.WatchedAttributes.HasAttribute(ESpellNames.riftbloomtea1.ToString()))
						{
							ApplyLogicRiftbloomTea1();
						}

						// Plain and enchanted tea 1 share TickerRiftbloomTea1, so with both
						// attributes present the counter rises twice per pulse and whichever call
						// reaches 5 first grants mana and resets it.
						if (entity.WatchedAttributes.HasAttribute(ESpellNames.enchantedriftbloomtea1.ToString()))
						{
							ApplyLogicEnchantedRiftbloomTea1();
						}
					}
					
					// These drain effects run once per pulse while their timer is still positive
					// after the decrement, so a timer of 1 is spent without a final application.
					if (DebuffRustSickness > 0)
					{
						ApplyLogicDebuffRustSickness(playerIn);
					}
					
					if (DebuffConfusion > 0)
					{
						ApplyLogicDebuffConfusion(playerIn);
					}
					
					if (DebuffFatigue > 0)
					{
						ApplyLogicDebuffFatigue(playerIn);
					}
					
					if (DebuffFrozen > 0)
					{
						ApplyLogicDebuffFrozen(playerIn);
					}
					
					if (DebuffLucentAgony > 0)
					{
						ApplyLogicDebuffLucentAgony(playerIn);
					}

					if (DebuffManaburn > 0)
					{
						ApplyLogicDebuffManaburn(playerIn);
					}
					
					// Paralysis, stasis and wither are edge-triggered: add runs once when the
					// timer turns positive, remove once when it reaches 0, and the Active* flag
					// tracks which state was last applied.
					if (DebuffParalysis > 0)
					{
						if (!ActiveDebuffParalysis)
						{
							AddLogicDebuffParalysis(playerIn);
							ActiveDebuffParalysis = true;
						}
					}
					else
					{
						if (ActiveDebuffParalysis)
						{
							RemoveLogicDebuffParalysis(playerIn);
							ActiveDebuffParalysis = false;
						}
					}
					
					if (DebuffRecoil > 0)
					{
						ApplyLogicDebuffRecoil(playerIn);
					}
					
					if (DebuffSoulrot > 0)
					{
						ApplyLogicDebuffSoulrot(playerIn);
					}
					
					if (DebuffStasis > 0)
					{
						if (!ActiveDebuffStasis)
						{
							AddLogicDebuffStasis(playerIn);
							ActiveDebuffStasis = true;
						}
					}
					else
					{
						if (ActiveDebuffStasis)
						{
							RemoveLogicDebuffStasis(playerIn);
							ActiveDebuffStasis = false;
						}
					}
					
					if (DebuffUmbralAgony > 0)
					{
						ApplyLogicDebuffUmbralAgony(playerIn);
					}
					
					if (DebuffWeakness > 0)
					{
						ApplyLogicDebuffWeakness(playerIn);
					}
					
					if (DebuffWither > 0)
					{
						if (!ActiveDebuffWither)
						{
							AddLogicDebuffWither(playerIn);
							ActiveDebuffWither = true;
						}
					}
					else
					{
						if (ActiveDebuffWither)
						{
							RemoveLogicDebuffWither(playerIn);
							ActiveDebuffWither = false;
						}
					}

					/* REST */

					if (entity.WatchedAttributes.HasAttribute(ESpellNames.whisperingvoid1.ToString()))
					{
						// Adds the configured amount whenever current mana is below the total
						// maximum; the check is made before adding.
						if (playerIn.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) < playerIn.WatchedAttributes.GetInt("entitybehavior-resource-totalmaxmana_rm", 0))
						{
							playerIn.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", playerIn.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) + (int)DravoLor.configSpell.WHISPERINGVOID1_BASE_STATS);
							
							playerIn.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");
						}
					}

					/* DYNAMIC */
					
					if (BuffRegeneration1 > 0)
					{
						// Healing is sent as a Heal-type damage source with the spell's Stats
						// amount. Because RunBuffTickers has already decremented, a timer started
						// at 5 heals on four pulses.
						if (entity.HasBehavior<EntityBehaviorHealth>())
						{
							entity.ReceiveDamage(new DamageSource() {Source = EnumDamageSource.Unknown, Type = EnumDamageType.Heal}, DravoLor.FullSpellDictionary[ESpellNames.regeneration1.ToString()].Stats);
						}
					}

					if (BuffRegeneration2 > 0)
					{
						if (entity.HasBehavior<EntityBehaviorHealth>())
						{
							entity.ReceiveDamage(new DamageSource() {Source = EnumDamageSource.Unknown, Type = EnumDamageType.Heal}, DravoLor.FullSpellDictionary[ESpellNames.regeneration2.ToString()].Stats);
						}
					}
				}

				// Separate quarter-second accumulator; at dt 0.0167 it passes 0.25 after 16 ticks.
				oneSecAccum3 += deltaTime;

				if (oneSecAccum3 > 0.25f)
				{
					oneSecAccum3 = 0;

					/* DEBUFFS */

					if (DebuffDisarm > 0)
					{
						ApplyLogicDebuffDisarm(playerIn);
					}

					if (DebuffDrift > 0)
					{
						ApplyLogicDebuffDrift(playerIn);
					}

					if (DebuffFlickerfire > 0)
					{
						ApplyLogicDebuffFlickerfire(playerIn);
					}

					// Overgrowth is adjusted every quarter-second pulse while active, because its
					// speed ramps step by step; the flag only records that reset logic is owed.
					if (DebuffOvergrowth > 0)
					{
						AddLogicDebuffOvergrowth(playerIn);
						
						if (!ActiveDebuffOvergrowth)
						{
							ActiveDebuffOvergrowth = true;
						}
					}
					else
					{
						if (ActiveDebuffOvergrowth)
						{
							RemoveLogicDebuffOvergrowth(playerIn);
							ActiveDebuffOvergrowth = false;
						}
					}
				}

				/* REST */
				
				if (DebuffWeighted > 0)
				{
					// Weighted reapplies every tick, so while it lasts it overrides any
					// MoveSpeedMultiplier set by fly, wraith walk, paralysis or overgrowth earlier
					// in the same tick.
					AddLogicDebuffWeighted(playerIn);
					
					if (!ActiveDebuffWeighted)
					{
						ActiveDebuffWeighted = true;
					}
				}
				else
				{
					if (ActiveDebuffWeighted)
					{
						RemoveLogicDebuffWeighted(playerIn);
						ActiveDebuffWeighted = false;
					}
				}

				/* STANDALONE BUFFS */
				
				if (entity.WatchedAttributes.HasAttribute(ESpellNames.featherfall1.ToString()))
				{
					// Each of these standalone buffs is applied every tick for as long as its
					// spell-name attribute exists.
					ApplyLogicFeatherFall(playerIn);
				}

				if (entity.WatchedAttributes.HasAttribute(ESpellNames.markofthezephyr1.ToString()))
				{
					ApplyLogicMarkOfTheZephyr1(playerIn);
				}

				if (entity.WatchedAttributes.HasAttribute(ESpellNames.soaringleap1.ToString()))
				{
					ApplyLogicSoaringLeap1(playerIn);
				}

				if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.endlessbreath1.ToString()))
				{
					// Forces the breathe behavior's HasAir flag on each tick so air never counts
					// down while the attribute exists.
					ApplyLogicEndlessBreath();
				}

				/* ANGELIC BLESSING */
				
				if (entity.WatchedAttributes.HasAttribute(ESpellNames.equilibrium1.ToString()))
				{
					// Both equilibrium levels run independently, so with both attributes present
					// the temperature rises by both steps in one tick.
					ApplyLogicEquilibrium1();
				}

				if (entity.WatchedAttributes.HasAttribute(ESpellNames.equilibrium2.ToString()))
				{
					ApplyLogicEquilibrium2();
				}

				/* SPELLS */
				
				if (entity.WatchedAttributes.HasAttribute(ESpellNames.fly1.ToString()))
				{
					// Fly switches on only while airborne and off on landing, so flight ends each
					// time the player touches the ground. When the attribute disappears, any
					// active fly state is removed.
					if (entity.OnGround)
					{
						if (ActiveSpellFly)
						{
							ApplyLogicFlyRemove(playerIn);
							ActiveSpellFly = false;
						}
					}
					else
					{
						if (!ActiveSpellFly)
						{
							ApplyLogicFly(playerIn);
							ActiveSpellFly = true;
						}
					}
				}
				else
				{
					if (ActiveSpellFly)
					{
						ApplyLogicFlyRemove(playerIn);
						ActiveSpellFly = false;
					}
				}

				if (entity.WatchedAttributes.HasAttribute(ESpellNames.wraithwalk1.ToString()))
				{
					// Wraith walk is active only while sprint is held; releasing sprint or losing
					// the attribute removes free move and no-clip.
					if (!playerIn.Controls.Sprint)
					{
						if (ActiveSpellWraithWalk)
						{
							ApplyLogicWraithWalkRemove(playerIn);
							ActiveSpellWraithWalk = false;
						}
					}
					else
					{
						if (!ActiveSpellWraithWalk)
						{
							ApplyLogicWraithWalk(playerIn);
							ActiveSpellWraithWalk = true;
						}

						// Reads the same key as DebuffSilence; whenever fewer than 5 seconds
						// remain, a packet asks for a fresh 5-second silence, so casting stays
						// blocked while wraith walking.
						if (playerIn.WatchedAttributes.GetInt("entitybehavior-debuff-silence-timer_rm", 0) < 5)
						{
							RMHelpers.SendPacketApplyDebuffSilence(5, playerIn);
						}
					}
				}
				else
				{
					if (ActiveSpellWraithWalk)
					{
						ApplyLogicWraithWalkRemove(playerIn);
						ActiveSpellWraithWalk = false;
					}
				}
			}
		}
		
		#endregion

		private IServerPlayer GetIServerPlayer()
		{
			// Casts the entity to EntityPlayer, so it only works for players; on a client the cast
			// to IServerPlayer yields null.
			return entity.World.PlayerByUid((entity as EntityPlayer).PlayerUID) as IServerPlayer;
		}
		
		#region Logic Entire

		private void ApplyLogicRiftbloomTea1()
		{
			if (entity is EntityPlayer)
			{
				EntityPlayer player = entity as EntityPlayer;
				
				// The counter advances once per one-second pulse; the grant fires on the fifth
				// pulse.
				TickerRiftbloomTea1++;

				if (TickerRiftbloomTea1 >= 5)
				{
					// The counter is reset only inside this branch, so while magic is locked it
					// keeps growing and the grant fires on the first pulse after unlocking.
					if (player.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
					{
						int ManaGain = ManaAmountRiftbloomTea1;
						
						if (player.WatchedAttributes.GetInt("entitybehavior-resource-playermaxmana_rm", 0) > 1)
						{
							// Player max mana above 1 scales the grant: 200 max mana with base 1
							// gives 200/50 + 1 = 5. Integer division makes anything below 50 add
							// nothing, and Math.Max keeps at least the base.
							ManaGain = Math.Max(player.WatchedAttributes.GetInt("entitybehavior-resource-playermaxmana_rm", 1) / 50 + ManaAmountRiftbloomTea1, ManaAmountRiftbloomTea1);
						}
						
						// No mana is added when the current-mana key has never been written, but
						// the counter still resets.
						if (player.WatchedAttributes.HasAttribute("entitybehavior-resource-currentmana_rm"))
						{
							if (player.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) < player.WatchedAttributes.GetInt("entitybehavior-resource-totalmaxmana_rm", 0))
							{
								player.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", player.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) + ManaGain);
								
								player.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");
							}
						}
						
						TickerRiftbloomTea1 = 0;
					}
				}
			}
		}
		
		private void ApplyLogicRiftbloomTea2()
		{
			if (entity is EntityPlayer)
			{
				EntityPlayer player = entity as EntityPlayer;
				
				TickerRiftbloomTea2++;

				// Tier 2 needs the player max mana key present and at least 1; otherwise the
				// counter is not reset and keeps growing past 5.
				if (TickerRiftbloomTea2 >= 5)
				{
					if (player.WatchedAttributes.HasAttribute("entitybehavior-resource-playermaxmana_rm"))
					{
						if (player.WatchedAttributes.GetInt("entitybehavior-resource-playermaxmana_rm", 0) >= 1)
						{
							if (player.WatchedAttributes.HasAttribute("entitybehavior-resource-currentmana_rm"))
							{
								if (player.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) < player.WatchedAttributes.GetInt("entitybehavior-resource-totalmaxmana_rm", 0))
								{
									// Adds the fixed tier-2 amount without the max-mana scaling
									// used by tier 1.
									player.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", player.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) + ManaAmountRiftbloomTea2);
									
									player.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");
								}
							}
							
							TickerRiftbloomTea2 = 0;
						}
					}
				}
			}
		}
		
		private void ApplyLogicRiftbloomTea3()
		{
			if (entity is EntityPlayer)
			{
				EntityPlayer player = entity as EntityPlayer;
				
				TickerRiftbloomTea3++;

				// Same gate as tier 2, using TickerRiftbloomTea3 and the tier-3 amount.
				if (TickerRiftbloomTea3 >= 5)
				{
					if (player.WatchedAttributes.HasAttribute("entitybehavior-resource-playermaxmana_rm"))
					{
						if (player.WatchedAttributes.GetInt("entitybehavior-resource-playermaxmana_rm", 0) >= 1)
						{
							if (player.WatchedAttributes.HasAttribute("entitybehavior-resource-currentmana_rm"))
							{
								if (player.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) < player.WatchedAttributes.GetInt("entitybehavior-resource-totalmaxmana_rm", 0))
								{
									player.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", player.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) + ManaAmountRiftbloomTea3);
									
									player.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");
								}
							}
							
							TickerRiftbloomTea3 = 0;
						}
					}
				}
			}
		}

		private void ApplyLogicEnchantedRiftbloomTea1()
		{
			if (entity is EntityPlayer)
			{
				EntityPlayer player = entity as EntityPlayer;
				
				// Uses the plain tea 1 counter and base amount; the enchanted effect comes only
				// from doubling the gain below.
				TickerRiftbloomTea1++;

				if (TickerRiftbloomTea1 >= 5)
				{
					if (player.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
					{
						int ManaGain = ManaAmountRiftbloomTea1;
						
						if (player.WatchedAttributes.GetInt("entitybehavior-resource-playermaxmana_rm", 0) > 1)
						{
							ManaGain = Math.Max(player.WatchedAttributes.GetInt("entitybehavior-resource-playermaxmana_rm", 1) / 50 + ManaAmountRiftbloomTea1, ManaAmountRiftbloomTea1);
						}
						
						if (player.WatchedAttributes.HasAttribute("entitybehavior-resource-currentmana_rm"))
						{
							if (player.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) < player.WatchedAttributes.GetInt("entitybehavior-resource-totalmaxmana_rm", 0))
							{
								// Doubles the tier-1 gain: with 200 max mana the grant is (200/50
								// + 1) * 2 = 10.
								player.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", player.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) + (ManaGain * 2));
								
								player.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");
							}
						}
						
						TickerRiftbloomTea1 = 0;
					}
				}
			}
		}
		
		private void ApplyLogicEnchantedRiftbloomTea2()
		{
			if (entity is EntityPlayer)
			{
				EntityPlayer player = entity as EntityPlayer;
				
				TickerRiftbloomTea2++;

				// Enchanted tier 2 shares TickerRiftbloomTea2 with the plain tier-2 logic but adds
				// ManaAmountEnchantedRiftbloomTea2 (4 after first login).
				if (TickerRiftbloomTea2 >= 5)
				{
					if (player.WatchedAttributes.HasAttribute("entitybehavior-resource-playermaxmana_rm"))
					{
						if (player.WatchedAttributes.GetInt("entitybehavior-resource-playermaxmana_rm", 0) >= 1)
						{
							if (player.WatchedAttributes.HasAttribute("entitybehavior-resource-currentmana_rm"))
							{
								if (player.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) < player.WatchedAttributes.GetInt("entitybehavior-resource-totalmaxmana_rm", 0))
								{
									player.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", player.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) + ManaAmountEnchantedRiftbloomTea2);
									
									player.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");
								}
							}
							
							TickerRiftbloomTea2 = 0;
						}
					}
				}
			}
		}

		private void ApplyLogicEnchantedRiftbloomTea3()
		{
			if (entity is EntityPlayer)
			{
				EntityPlayer player = entity as EntityPlayer;
				
				TickerRiftbloomTea3++;

				// Enchanted tier 3 shares TickerRiftbloomTea3 and adds
				// ManaAmountEnchantedRiftbloomTea3 (6 after first login).
				if (TickerRiftbloomTea3 >= 5)
				{
					if (player.WatchedAttributes.HasAttribute("entitybehavior-resource-playermaxmana_rm"))
					{
						if (player.WatchedAttributes.GetInt("entitybehavior-resource-playermaxmana_rm", 0) >= 1)
						{
							if (player.WatchedAttributes.HasAttribute("entitybehavior-resource-currentmana_rm"))
							{
								if (player.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) < player.WatchedAttributes.GetInt("entitybehavior-resource-totalmaxmana_rm", 0))
								{
									player.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", player.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) + ManaAmountEnchantedRiftbloomTea3);
									
									player.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");
								}
							}
							
							TickerRiftbloomTea3 = 0;
						}
					}
				}
			}
		}

		private void ApplyLogicEndlessBreath()
		{
			// Setting HasAir only works through the breathe behavior; entities without it are
			// unaffected.
			if (entity.HasBehavior<EntityBehaviorBreathe>())
			{
				entity.GetBehavior<EntityBehaviorBreathe>().HasAir = true;
			}
		}

		private void ApplyLogicSwimSpeed()
		{
			if (entity.Swimming)
			{
				if (entity is EntityPlayer)
				{
					EntityPlayer playerIn = entity as EntityPlayer;
				}
			}
		}
		
		private void ApplyLogicEquilibrium1()
		{
			float RegenSpeed = 0.1f;
			
			if (entity.HasBehavior<EntityBehaviorBodyTemperature>())
			{
				// Warms by a fixed 0.01 each tick while below normal temperature; the step is not
				// clamped, so the last step may pass the normal value by less than 0.01.
				if (entity.GetBehavior<EntityBehaviorBodyTemperature>().CurBodyTemperature < entity.GetBehavior<EntityBehaviorBodyTemperature>().NormalBodyTemperature)
				{
					entity.GetBehavior<EntityBehaviorBodyTemperature>().CurBodyTemperature = entity.GetBehavior<EntityBehaviorBodyTemperature>().CurBodyTemperature + 0.01f;
				}
			}
		}

		private void ApplyLogicEquilibrium2()
		{
			float RegenSpeed = 0.5f;
			
			if (entity.HasBehavior<EntityBehaviorBodyTemperature>())
			{
				// Same as level 1 but with a step of 0.1 per tick.
				if (entity.GetBehavior<EntityBehaviorBodyTemperature>().CurBodyTemperature < entity.GetBehavior<EntityBehaviorBodyTemperature>().NormalBodyTemperature)
				{
					entity.GetBehavior<EntityBehaviorBodyTemperature>().CurBodyTemperature = entity.GetBehavior<EntityBehaviorBodyTemperature>().CurBodyTemperature + 0.1f;
				}
			}
		}
		
		private void ApplyLogicFeatherFall(EntityPlayer playerIn)
		{
			// Moving the recorded fall start to the current position on every airborne tick keeps
			// it at the latest height, so the fall measured from it on landing is at most one
			// tick's drop.
			if (!playerIn.OnGround)
			{
				playerIn.PositionBeforeFalling = new Vec3d(playerIn.Pos.X, playerIn.Pos.Y, playerIn.Pos.Z);
			}
		}

		private void ApplyLogicMarkOfTheZephyr1(EntityPlayer playerIn)
		{
			if (playerIn.Controls.Sneak && playerIn.Alive)
			{
				// Adds an upward push each tick while sneaking, clamped to the range 0 to 0.3.
				playerIn.Pos.Motion.Y += System.Math.Clamp(GlobalConstants.BaseJumpForce * 0.1f / 60f, 0.0, 0.3);
			}
		}

		private void ApplyLogicSoaringLeap1(EntityPlayer playerIn)
		{
			// Adds upward motion every tick the jump key is held, except while gliding, so holding
			// jump lengthens the rise.
			if (playerIn.Controls.Jump && playerIn.Alive && !playerIn.Controls.Gliding)
			{
				playerIn.Pos.Motion.Y += GlobalConstants.BaseJumpForce * 0.065f / 60f;
			}
		}

		private void ApplyLogicFly(EntityPlayer playerIn)
		{
			// Free move and the flying control let the player move without gravity; speed is
			// scaled by the configured fly value.
			playerIn.Player.WorldData.FreeMove = true;
			playerIn.Player.WorldData.EntityControls.IsFlying = true;
			playerIn.Player.WorldData.MoveSpeedMultiplier = DravoLor.configSpell.FLY1_BASE_STATS;
		}
		
		private void ApplyLogicFlyRemove(EntityPlayer playerIn)
		{
			// Restores the speed multiplier to 1.0 rather than to its earlier value, so any other
			// speed change made before flying is lost.
			playerIn.Player.WorldData.FreeMove = false;
			playerIn.Player.WorldData.EntityControls.IsFlying = false;
			playerIn.Player.WorldData.MoveSpeedMultiplier = 1.0f;
		}
		
		private void ApplyLogicWraithWalk(EntityPlayer playerIn)
		{
			// Same as fly, plus NoClip so the player passes through blocks; the speed comes from
			// the wraith walk config value.
			playerIn.Player.WorldData.FreeMove = true;
			playerIn.Player.WorldData.EntityControls.IsFlying = true;
			playerIn.Player.WorldData.MoveSpeedMultiplier = DravoLor.configSpell.WRAITHWALK1_BASE_STATS;
			playerIn.Player.WorldData.NoClip = true;
		}
		
		private void ApplyLogicWraithWalkRemove(EntityPlayer playerIn)
		{
			// Undoes every flag set by ApplyLogicWraithWalk and resets speed to 1.0.
			playerIn.Player.WorldData.FreeMove = false;
			playerIn.Player.WorldData.EntityControls.IsFlying = false;
			playerIn.Player.WorldData.MoveSpeedMultiplier = 1.0f;
			playerIn.Player.WorldData.NoClip = false;
		}
		
		private void ApplyLogicDebuffRustSickness(EntityPlayer playerIn)
		{
			// On a client the cast to IServerPlayer yields null, so the effect only acts on the
			// server, and never in creative mode.
			IServerPlayer player = playerIn.Api.World.PlayerByUid(playerIn.PlayerUID) as IServerPlayer;
			
			if (player != null && player.WorldData.CurrentGameMode != EnumGameMode.Creative)
			{
				if (playerIn.HasBehavior<EntityBehaviorTemporalStabilityAffected>())
				{
					EntityBehaviorTemporalStabilityAffected instance = playerIn.GetBehavior<EntityBehaviorTemporalStabilityAffected>();
					
					// Lowers the player's own temporal stability by 0.02 per one-second pulse.
					instance.OwnStability -= 0.02;
				}
				
				if (playerIn.HasBehavior<EntityBehaviorHunger>())
				{
					EntityBehaviorHunger instance = playerIn.GetBehavior<EntityBehaviorHunger>();
					
					// Takes 10 saturation per pulse, or whatever is left when less than 10
					// remains, so saturation does not go below 0 here.
					if (instance.Saturation > 10)
					{
						instance.ConsumeSaturation(10);
					}
					else if (instance.Saturation > 0)
					{
						instance.ConsumeSaturation(instance.Saturation);
					}
				}
			}
		}
		
		private void ApplyLogicDebuffSilence(EntityPlayer playerIn) {}
		
		private void ApplyLogicDebuffBlind(EntityPlayer playerIn) {}
		
		private void ApplyLogicDebuffConfusion(EntityPlayer playerIn) {}
		
		private void ApplyLogicDebuffDisarm(EntityPlayer playerIn)
		{
			// Drops the whole active-hand slot at the player's feet on each quarter-second pulse
			// while the timer runs; an empty slot simply has nothing to drop.
			playerIn.ActiveHandItemSlot.Inventory.DropSlots(playerIn.Pos.XYZ, playerIn.ActiveHandItemSlot.Inventory.GetSlotId(playerIn.ActiveHandItemSlot));
		}
		
		private void ApplyLogicDebuffDrift(EntityPlayer playerIn)
		{
			if (playerIn.Alive)
			{
				// Up to four pushes are allowed (charge 0 to 3). Once the charge reaches 4, the
				// next pulse only resets it to 0, giving a pause before pushes resume.
				if (ActiveDebuffDriftCharge <= 3)
				{
					// Rand.Next(1, 101) returns 1–100, so a value of 33 or less gives a 33% chance
					// per pulse.
					int chanceOfOccurrence = playerIn.World.Rand.Next(1, 101);
					
					if (chanceOfOccurrence <= 33)
					{
						// Rand.Next(1, 4) returns 1–3, which maps to an upward push of 0.1, 0.15
						// or 0.2.
						int PlanarMovement = playerIn.World.Rand.Next(1, 4);
						
						double YValToSet = 0.1;
						
						if (PlanarMovement == 1)
						{
							YValToSet = 0.1;
						}
						else if (PlanarMovement == 2)
						{
							YValToSet = 0.15;
						}
						if (PlanarMovement == 3)
						{
							YValToSet = 0.2;
						}
						
						playerIn.Pos.Motion.Add(new Vec3d(0, YValToSet, 0));
						ActiveDebuffDriftCharge++;
					}
				}
				else
				{
					ActiveDebuffDriftCharge = 0;
				}
			}
		}
		
		private void ApplyLogicDebuffFatigue(EntityPlayer playerIn)
		{
			if (playerIn.Alive)
			{
				
			}
		}
		
		private void ApplyLogicDebuffFlickerfire(EntityPlayer playerIn)
		{
			// Damage is only dealt on the server.
			if (playerIn.Alive && playerIn.World.Side.IsServer())
			{
				// Speed here is the absolute value of the sum of the three motion components, not
				// the vector length; it is compared against 0.07 below.
				float Speed = (float)System.Math.Abs(playerIn.Pos.Motion.X + playerIn.Pos.Motion.Y + playerIn.Pos.Motion.Z);
				
				float DamageToDeal = 0.2f;
			
				// Picks 1–3, giving 0.2, 0.3 or 0.5 injury damage this pulse.
				int PlanarMovement = playerIn.World.Rand.Next(1, 4);
					
				if (PlanarMovement == 1)
				{
					DamageToDeal = 0.2f;
				}
				else if (PlanarMovement == 2)
				{
					DamageToDeal = 0.3f;
				}
				if (PlanarMovement == 3)
				{
					DamageToDeal = 0.5f;
				}
				
				if (Speed > 0.07f)
				{
					playerIn.ReceiveDamage(new DamageSource() {Source = EnumDamageSource.Block, Type = EnumDamageType.Injury, SourcePos = playerIn.Pos.XYZ}, DamageToDeal);
				}
			}
		}
		
		private void ApplyLogicDebuffFrozen(EntityPlayer playerIn)
		{
			if (playerIn.HasBehavior<EntityBehaviorBodyTemperature>())
			{
				EntityBehaviorBodyTemperature instance = playerIn.GetBehavior<EntityBehaviorBodyTemperature>();
				
				float playerTemperature = instance.CurBodyTemperature;
				
				// Caps body temperature at 30 once per pulse; a player already below 30 is left
				// alone.
				if (playerTemperature > 30.0f)
				{
					instance.CurBodyTemperature = 30.0f;
				}
			}
		}
		
		private void ApplyLogicDebuffLucentAgony(EntityPlayer playerIn)
		{
			if (playerIn.World.Side.IsServer())
			{
				IServerPlayer player = playerIn.Api.World.PlayerByUid(playerIn.PlayerUID) as IServerPlayer;
				
				if (player != null && player.WorldData.CurrentGameMode != EnumGameMode.Creative)
				{
					// Applies when the max light level at the player's block is 14 or more.
					if (!(playerIn.World.BlockAccessor.GetLightLevel(playerIn.Pos.XYZInt.AsBlockPos, EnumLightLevelType.MaxLight) < 14))
					{
						if (playerIn.HasBehavior<EntityBehaviorHunger>())
						{
							EntityBehaviorHunger instance = playerIn.GetBehavior<EntityBehaviorHunger>();
							
							// Drains up to 25 saturation per pulse, or the remainder; only once
							// saturation is 0 does health drop directly by 0.1, bypassing
							// ReceiveDamage.
							if (instance.Saturation > 25)
							{
								instance.ConsumeSaturation(25);
							}
							else if (instance.Saturation > 0)
							{
								instance.ConsumeSaturation(instance.Saturation);
							}
							else
							{
								if (playerIn.HasBehavior<EntityBehaviorHealth>())
								{
									EntityBehaviorHealth instance2 = playerIn.GetBehavior<EntityBehaviorHealth>();
									
									if (instance2.Health > 0)
									{
										instance2.Health -= 0.1f;
									}
								}
							}
						}
					}
				}
			}
		}

		private void ApplyLogicDebuffManaburn(EntityPlayer playerIn)
		{
			if (playerIn.World.Side.IsServer())
			{
				if (playerIn.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
				{
					int TotalMaxMana = playerIn.WatchedAttributes.GetInt("entitybehavior-resource-totalmaxmana_rm", 0);

					// The cap is 5% of total max mana, floored and at least 1: 300 total gives 15,
					// and 10 total gives 1.
					int MaxManaLoss = Math.Max(1, (int)(TotalMaxMana * 0.05f));

					// Next(0, max + 1) returns 0 through max inclusive, so some pulses burn
					// nothing.
					int ManaLoss = playerIn.World.Rand.Next(0, MaxManaLoss + 1);

					// When the loss exceeds current mana, mana is set to 0 instead of going
					// negative.
					if (playerIn.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) >= ManaLoss)
					{
						playerIn.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", playerIn.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 1) - ManaLoss);
					}
					else
					{
						playerIn.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", 0);
					}

					playerIn.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");
				}
			}
		}
		
		private void AddLogicDebuffOvergrowth(EntityPlayer playerIn)
		{
			if (playerIn.Alive)
			{
				// Checking for zero movement
				float Speed = (float)System.Math.Abs(playerIn.Pos.Motion.X + playerIn.Pos.Motion.Y + playerIn.Pos.Motion.Z);
				
				// Moving lowers the speed multiplier by 0.1 per quarter-second pulse down to 0;
				// standing still raises it by 0.1 back up to 1. From 1.0, four moving pulses leave
				// about 0.6.
				if (Speed > 0.01f)
				{
					if (playerIn.Player.WorldData.MoveSpeedMultiplier > 0)
					{
						playerIn.Player.WorldData.MoveSpeedMultiplier = playerIn.Player.WorldData.MoveSpeedMultiplier - 0.1f;
					}
					
					if (playerIn.Player.WorldData.MoveSpeedMultiplier < 0)
					{
						playerIn.Player.WorldData.MoveSpeedMultiplier = 0.0f;
					}
				}
				else
				{
					if (playerIn.Player.WorldData.MoveSpeedMultiplier < 1)
					{
						playerIn.Player.WorldData.MoveSpeedMultiplier = playerIn.Player.WorldData.MoveSpeedMultiplier + 0.1f;
					}
					
					if (playerIn.Player.WorldData.MoveSpeedMultiplier > 1)
					{
						playerIn.Player.WorldData.MoveSpeedMultiplier = 1.0f;
					}
				}
			}
		}
		
		private void RemoveLogicDebuffOvergrowth(EntityPlayer playerIn)
		{
			// Restores full speed once overgrowth ends.
			playerIn.Player.WorldData.MoveSpeedMultiplier = 1.0f;
		}
		
		private void AddLogicDebuffParalysis(EntityPlayer playerIn)
		{
			// Sets speed to 0 once when paralysis starts; because weighted rewrites the multiplier
			// every tick, a weighted player still moves at 0.5.
			playerIn.Player.WorldData.MoveSpeedMultiplier = 0.0f;
		}
		
		private void RemoveLogicDebuffParalysis(EntityPlayer playerIn)
		{
			playerIn.Player.WorldData.MoveSpeedMultiplier = 1.0f;
		}

		private void ApplyLogicDebuffRecoil(EntityPlayer playerIn)
		{
		}
		
		private void ApplyLogicDebuffSoulrot(EntityPlayer playerIn)
		{
			
		}
		
		protected void ReapplyBuffsOnFirstLogin(EntityPlayer playerIn, string bufflistnameIn, string bufflistdurationIn)
		{
			// Names and durations are paired by index: "fly1;featherfall1" with "30;12.5" gives
			// (fly1, 30) and (featherfall1, 12.5).
			string[] bufflistname = bufflistnameIn.Split(';');
			string[] bufflistduration = bufflistdurationIn.Split(";");
			
			if (bufflistname.Length == 0) return;

			if (bufflistnameIn.Length > 0)
			{
				// Sends the full strings to the server once, before the local entries are
				// replayed, and only when the name string is non-empty.
				RMHelpers.SendPacketToServerApplyAllBuffsForLogin(bufflistnameIn, bufflistdurationIn, playerIn);
			}

			for (int i = 0; i < bufflistname.Length; i++)
			{
				string buffName = bufflistname[i];
				string buffDuration = bufflistduration[i];

				if (float.TryParse(buffDuration, out float duration))
				{
					// Each buff is reapplied through its spell's OnCastStop with the saved
					// duration, and its HUD entry is refreshed with the same value.
					DravoLor.FullSpellDictionary[buffName].OnCastStop(0f, playerIn.RightHandItemSlot, playerIn, null, null, true, false, false, duration);

					StatusEffects effect = new StatusEffects();
					effect.AttemptBuffListRemoveAndAdd(playerIn, buffName, duration);
				}
				else
				{
					// An entry whose duration does not parse is logged and skipped, and the rest
					// are still processed.
					RMReferences.Logger($"Invalid duration value for {buffName}: {buffDuration}");
				}
			}
		}
		
		private void AddLogicDebuffStasis(EntityPlayer playerIn)
		{
			string bufflistnameIn = "";
			string bufflistdurationIn = "";

			// Matches watched attribute keys that contain a spell name of a timed spell (Duration
			// > 0), so one key can match more than one spell name.
			foreach (var buff in playerIn.WatchedAttributes.Keys)
			{
				foreach (var spell in DravoLor.FullSpellDictionary.Keys)
				{
					if (buff.Contains(spell) && DravoLor.FullSpellDictionary[spell].Duration > 0f)
					{
						try
						{
							// Finds this player's remaining HUD duration for the spell;
							// FirstOrDefault yields 0 when there is no entry.
							var maxDuration = HudPlayerBuffListRM.BuffList
								.Where(kvp => kvp.Key == spell && kvp.Value.EffectedPlayerID == playerIn.PlayerUID)
								.Select(kvp => kvp.Value.RemainingDuration)
								.FirstOrDefault();

							long l = playerIn.WatchedAttributes.GetLong(buff);

							// An attribute is stripped, and its HUD entry dropped, only when its
							// stored long is non-zero and the HUD still shows time left.
							if (l != 0 && maxDuration > 0.0f)
							{
								playerIn.WatchedAttributes.RemoveAttribute(buff);
								HudPlayerBuffListRM.BuffList.Remove(spell);
							}
						}
						catch (Exception)
						{

						}
					}
				}
			}

			// The serialized lists are saved to the last-stasis watched strings before the reset
			// below, so they survive it.
			if (serializedBuffListName.Count > 0)
			{
				bufflistnameIn = string.Join(";", serializedBuffListName);
				bufflistdurationIn = string.Join(";", serializedBuffListDuration);

				playerIn.WatchedAttributes.SetString("player-watchedattributes-bufflistname-fromlaststasis_rm", bufflistnameIn);
				playerIn.WatchedAttributes.MarkPathDirty("player-watchedattributes-bufflistname-fromlaststasis_rm");
				playerIn.WatchedAttributes.SetString("player-watchedattributes-bufflistduration-fromlaststasis_rm", bufflistdurationIn);
				playerIn.WatchedAttributes.MarkPathDirty("player-watchedattributes-bufflistduration-fromlaststasis_rm");
			}

			/* RESET ALL */

			StatusEffects effect = new StatusEffects();
			// Clears all temporary stats, buffs and attribute listeners tagged for this mod, then
			// clears the per-spell listeners for every known spell name.
			effect.ResetAllTempStats(playerIn, "dravolor");
			effect.ResetAllTempBuffs(playerIn, "dravolor");
			effect.ResetAllAttrListeners(playerIn, "entity-spelleffects-id_rm", "entity-tickingspell-id_rm");
			effect.ResetAllAttrListenersBuffsApplied(playerIn, "entity-watchedattributes-spelleffect-");

			foreach (var buff in DravoLor.FullSpellDictionary.Keys)
			{
				effect.ResetAllAttrListenersBuffs(playerIn, buff);
			}
		}
		
		private void RemoveLogicDebuffStasis(EntityPlayer playerIn)
		{
			
		}
		
		private void ApplyLogicDebuffUmbralAgony(EntityPlayer playerIn)
		{
			if (playerIn.World.Side.IsServer())
			{
				IServerPlayer player = playerIn.Api.World.PlayerByUid(playerIn.PlayerUID) as IServerPlayer;
				
				if (player != null && player.WorldData.CurrentGameMode != EnumGameMode.Creative)
				{
					// The mirror of lucent agony: applies when the max light level is 12 or less,
					// with the same saturation-then-health drain.
					if (!(playerIn.World.BlockAccessor.GetLightLevel(playerIn.Pos.XYZInt.AsBlockPos, EnumLightLevelType.MaxLight) > 12))
					{
						if (playerIn.HasBehavior<EntityBehaviorHunger>())
						{
							EntityBehaviorHunger instance = playerIn.GetBehavior<EntityBehaviorHunger>();
							
							if (instance.Saturation > 25)
							{
								instance.ConsumeSaturation(25);
							}
							else if (instance.Saturation > 0)
							{
								instance.ConsumeSaturation(instance.Saturation);
							}
							else
							{
								if (playerIn.HasBehavior<EntityBehaviorHealth>())
								{
									EntityBehaviorHealth instance2 = playerIn.GetBehavior<EntityBehaviorHealth>();
									
									if (instance2.Health > 0)
									{
										instance2.Health -= 0.1f;
									}
								}
							}
						}
					}
				}
			}
		}
		
		private void ApplyLogicDebuffWeakness(EntityPlayer playerIn) {}
		
		private void AddLogicDebuffWeighted(EntityPlayer playerIn)
		{
			if (playerIn.Alive)
			{
				// Pins speed to 0.5 on every tick while alive; the guard only skips writing an
				// unchanged value.
				if (playerIn.Player.WorldData.MoveSpeedMultiplier != 0.5f)
				{
					playerIn.Player.WorldData.MoveSpeedMultiplier = 0.5f;
				}
				
				// Adds extra downward motion each tick: -0.01 while swimming, -0.05 while
				// airborne, and none when standing on the ground.
				if (playerIn.Swimming)
				{
					playerIn.Pos.Motion.Add(new Vec3d(0, -0.01, 0));
				}
				else
				{
					if (!playerIn.OnGround)
					{
						playerIn.Pos.Motion.Add(new Vec3d(0, -0.05, 0));
					}
				}
			}
		}
		
		private void RemoveLogicDebuffWeighted(EntityPlayer playerIn)
		{
			playerIn.Player.WorldData.MoveSpeedMultiplier = 1.0f;
		}
		
		private void AddLogicDebuffWither(EntityPlayer playerIn)
		{
			if (playerIn.HasBehavior<EntityBehaviorHealth>())
			{
				EntityBehaviorHealth instance = playerIn.GetBehavior<EntityBehaviorHealth>();
				
				// Adds a max-health modifier under the key "wither" equal to minus half of current
				// max health, truncated: 15 max health gives -7.
				playerIn.Stats.Set(EPlayerStats.maxhealthExtraPoints.ToString(), ESpellNames.wither.ToString(), -(int)(instance.MaxHealth * 0.5f), false);
		
				// Max health must be recomputed and marked dirty for the modifier to take effect
				// and reach the client.
				instance.UpdateMaxHealth();
				instance.MarkDirty();
			}
		}
		
		private void RemoveLogicDebuffWither(EntityPlayer playerIn)
		{
			// Removing the modifier by the same key and recomputing restores the max health that
			// held before wither.
			playerIn.Stats.Remove(EPlayerStats.maxhealthExtraPoints.ToString(), ESpellNames.wither.ToString());

			if (playerIn.HasBehavior<EntityBehaviorHealth>())
			{
				EntityBehaviorHealth instance = playerIn.GetBehavior<EntityBehaviorHealth>();
				instance.UpdateMaxHealth();
				instance.MarkDirty();
			}
		}
		#endregion

		private void RunBuffTickers(EntityPlayer playerIn)
		{
			// Every buff uses the same steps: count down by 1, re-add the HUD entry when it is
			// missing, and at 0 remove the entry only when it belongs to this player.
			StatusEffects effect = new StatusEffects();

			if (BuffStabilityStabilizer > 0)
			{
				BuffStabilityStabilizer -= 1;
				
				// BuffList is a static dictionary keyed by spell name, so one entry is shared
				// across players; the owner check below keeps one player's expiry from removing
				// another's entry.
				if (!HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.stabilize.ToString()))
				{
					// The entry is created with the remaining seconds after the decrement; an
					// existing entry is left unchanged.
					effect.AttemptBuffListRemoveAndAdd(playerIn, ESpellNames.stabilize.ToString(), BuffStabilityStabilizer);
				}
				
				if (!(BuffStabilityStabilizer > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.stabilize.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.stabilize.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.stabilize.ToString());
						}
					}
				}
			}
			
			if (BuffRegeneration1 > 0)
			{
				BuffRegeneration1 -= 1;
				
				if (!HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.regeneration1.ToString()))
				{
					effect.AttemptBuffListRemoveAndAdd(playerIn, ESpellNames.regeneration1.ToString(), BuffRegeneration1);
				}
				
				if (!(BuffRegeneration1 > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.regeneration1.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.regeneration1.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.regeneration1.ToString());
						}
					}
				}
			}
			
			if (BuffRegeneration2 > 0)
			{
				BuffRegeneration2 -= 1;
				
				if (!HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.regeneration2.ToString()))
				{
					effect.AttemptBuffListRemoveAndAdd(playerIn, ESpellNames.regeneration2.ToString(), BuffRegeneration2);
				}
				
				if (!(BuffRegeneration2 > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.regeneration2.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.regeneration2.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.regeneration2.ToString());
						}
					}
				}
			}
		}

		private void RunDebuffTickers(EntityPlayer playerIn)
		{
			// The same count-down and HUD pattern as RunBuffTickers, applied to every debuff
			// timer.
			StatusEffects effect = new StatusEffects();
			
			if (DebuffEssenceExhaustionTimer > 0)
			{
				DebuffEssenceExhaustionTimer -= 1;
				
				// A blended immunity stat above 1 wipes the timer in the same pulse; this check
				// exists only for the two exhaustion debuffs, the pet-spawn cooldown and rust
				// sickness.
				float immunitySet = playerIn.Stats.GetBlended("immunitytoessenceexhaustion");
				
				if (immunitySet > 1)
				{
					// Zeroing here means the HUD re-add below may create an entry with 0, which
					// the following block then removes for this player.
					DebuffEssenceExhaustionTimer = 0;
				}
				
				if (!HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.essenceexhaustion.ToString()))
				{
					effect.AttemptBuffListRemoveAndAdd(playerIn, ESpellNames.essenceexhaustion.ToString(), DebuffEssenceExhaustionTimer);
				}
				
				if (!(DebuffEssenceExhaustionTimer > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.essenceexhaustion.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.essenceexhaustion.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.essenceexhaustion.ToString());
						}
					}
				}
			}
			
			if (DebuffSpellScrollExhaustionTimer > 0)
			{
				DebuffSpellScrollExhaustionTimer -= 1;
				
				float immunitySet = playerIn.Stats.GetBlended("immunitytospellscrollexhaustion");
				
				if (immunitySet > 1)
				{
					DebuffSpellScrollExhaustionTimer = 0;
				}
				
				if (!HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.spellscrollexhaustion.ToString()))
				{
					effect.AttemptBuffListRemoveAndAdd(playerIn, ESpellNames.spellscrollexhaustion.ToString(), DebuffSpellScrollExhaustionTimer);
				}
				
				if (!(DebuffSpellScrollExhaustionTimer > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.spellscrollexhaustion.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.spellscrollexhaustion.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.spellscrollexhaustion.ToString());
						}
					}
				}
			}
			
			if (DebuffCooldownForPetSpawning > 0)
			{
				DebuffCooldownForPetSpawning -= 1;
				
				float immunitySet = playerIn.Stats.GetBlended("immunitytopetspawningexhaustion");
				
				if (immunitySet > 1)
				{
					DebuffCooldownForPetSpawning = 0;
				}
				
				if (!HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.globalcooldownforpetspawning.ToString()))
				{
					effect.AttemptBuffListRemoveAndAdd(playerIn, ESpellNames.globalcooldownforpetspawning.ToString(), DebuffCooldownForPetSpawning);
				}
				
				if (!(DebuffCooldownForPetSpawning > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.globalcooldownforpetspawning.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.globalcooldownforpetspawning.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.globalcooldownforpetspawning.ToString());
						}
					}
				}
			}
			
			if (DebuffRustSickness > 0)
			{
				DebuffRustSickness -= 1;
				
				float immunitySet = playerIn.Stats.GetBlended("immunitytorustsickness");
				
				if (immunitySet > 1)
				{
					DebuffRustSickness = 0;
				}
				
				if (!HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.rustsickness.ToString()))
				{
					effect.AttemptBuffListRemoveAndAdd(playerIn, ESpellNames.rustsickness.ToString(), DebuffRustSickness);
				}
				
				if (!(DebuffRustSickness > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.rustsickness.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.rustsickness.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.rustsickness.ToString());
						}
					}
				}
			}
			
			if (DebuffSilence > 0)
			{
				DebuffSilence -= 1;
				
				if (!HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.silence.ToString()))
				{
					effect.AttemptBuffListRemoveAndAdd(playerIn, ESpellNames.silence.ToString(), DebuffSilence);
				}
				
				if (!(DebuffSilence > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.silence.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.silence.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.silence.ToString());
						}
					}
				}
			}
			
			if (DebuffBlind > 0)
			{
				DebuffBlind -= 1;
				
				if (!HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.blind.ToString()))
				{
					effect.AttemptBuffListRemoveAndAdd(playerIn, ESpellNames.blind.ToString(), DebuffBlind);
				}
				
				if (!(DebuffBlind > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.blind.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.blind.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.blind.ToString());
						}
					}
				}
			}
			
			if (DebuffConfusion > 0)
			{
				DebuffConfusion -= 1;
				
				if (!HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.confusion.ToString()))
				{
					effect.AttemptBuffListRemoveAndAdd(playerIn, ESpellNames.confusion.ToString(), DebuffConfusion);
				}
				
				if (!(DebuffConfusion > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.confusion.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.confusion.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.confusion.ToString());
						}
					}
				}
			}
			
			if (DebuffDisarm > 0)
			{
				DebuffDisarm -= 1;
				
				if (!HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.disarm.ToString()))
				{
					effect.AttemptBuffListRemoveAndAdd(playerIn, ESpellNames.disarm.ToString(), DebuffDisarm);
				}
				
				if (!(DebuffDisarm > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.disarm.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.disarm.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.disarm.ToString());
						}
					}
				}
			}
			
			if (DebuffDrift > 0)
			{
				DebuffDrift -= 1;
				
				if (!HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.drift.ToString()))
				{
					effect.AttemptBuffListRemoveAndAdd(playerIn, ESpellNames.drift.ToString(), DebuffDrift);
				}
				
				if (!(DebuffDrift > 0))
				{
				if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.drift.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.drift.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.drift.ToString());
						}
					}
				}
			}
			
			if (DebuffFatigue > 0)
			{
				DebuffFatigue -= 1;
				
				if (!HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.fatigue.ToString()))
				{
					effect.AttemptBuffListRemoveAndAdd(playerIn, ESpellNames.fatigue.ToString(), DebuffFatigue);
				}
				
				if (!(DebuffFatigue > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.fatigue.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.fatigue.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.fatigue.ToString());
						}
					}
				}
			}
			
			if (DebuffFlickerfire > 0)
			{
				DebuffFlickerfire -= 1;
				
				if (!HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.flickerfire.ToString()))
				{
					effect.AttemptBuffListRemoveAndAdd(playerIn, ESpellNames.flickerfire.ToString(), DebuffFlickerfire);
				}
				
				if (!(DebuffFlickerfire > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.flickerfire.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.flickerfire.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.flickerfire.ToString());
						}
					}
				}
			}
			
			if (DebuffFrozen > 0)
			{
				DebuffFrozen -= 1;
				
				if (!HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.frozen.ToString()))
				{
					effect.AttemptBuffListRemoveAndAdd(playerIn, ESpellNames.frozen.ToString(), DebuffFrozen);
				}
				
				if (!(DebuffFrozen > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.frozen.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.frozen.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.frozen.ToString());
						}
					}
				}
			}
			
			if (DebuffLucentAgony > 0)
			{
				DebuffLucentAgony -= 1;
				
				if (!HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.lucentagony.ToString()))
				{
					effect.AttemptBuffListRemoveAndAdd(playerIn, ESpellNames.lucentagony.ToString(), DebuffLucentAgony);
				}
				
				if (!(DebuffLucentAgony > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.lucentagony.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.lucentagony.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.lucentagony.ToString());
						}
					}
				}
			}
			
			if (DebuffManaburn > 0)
			{
				DebuffManaburn -= 1;
				
				if (!HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.manaburn.ToString()))
				{
					effect.AttemptBuffListRemoveAndAdd(playerIn, ESpellNames.manaburn.ToString(), DebuffManaburn);
				}
				
				if (!(DebuffManaburn > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.manaburn.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.manaburn.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.manaburn.ToString());
						}
					}
				}
			}

			if (DebuffOvergrowth > 0)
			{
				DebuffOvergrowth -= 1;
				
				if (!HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.overgrowth.ToString()))
				{
					effect.AttemptBuffListRemoveAndAdd(playerIn, ESpellNames.overgrowth.ToString(), DebuffOvergrowth);
				}
				
				if (!(DebuffOvergrowth > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.overgrowth.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.overgrowth.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.overgrowth.ToString());
						}
					}
				}
			}
			
			if (DebuffParalysis > 0)
			{
				DebuffParalysis -= 1;
				
				if (!HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.paralysis.ToString()))
				{
					effect.AttemptBuffListRemoveAndAdd(playerIn, ESpellNames.paralysis.ToString(), DebuffParalysis);
				}
				
				if (!(DebuffParalysis > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.paralysis.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.paralysis.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.paralysis.ToString());
						}
					}
				}
			}
			
			if (DebuffRecoil > 0)
			{
				DebuffRecoil -= 1;
				
				if (!HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.recoil.ToString()))
				{
					effect.AttemptBuffListRemoveAndAdd(playerIn, ESpellNames.recoil.ToString(), DebuffRecoil);
				}
				
				if (!(DebuffRecoil > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.recoil.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.recoil.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.recoil.ToString());
						}
					}
				}
			}
			
			if (DebuffSoulrot > 0)
			{
				DebuffSoulrot -= 1;
				
				if (!HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.soulrot.ToString()))
				{
					effect.AttemptBuffListRemoveAndAdd(playerIn, ESpellNames.soulrot.ToString(), DebuffSoulrot);
				}
				
				if (!(DebuffSoulrot > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.soulrot.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.soulrot.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.soulrot.ToString());
						}
					}
				}
			}
			
			if (DebuffStasis > 0)
			{
				DebuffStasis -= 1;
				
				if (!HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.stasis.ToString()))
				{
					effect.AttemptBuffListRemoveAndAdd(playerIn, ESpellNames.stasis.ToString(), DebuffStasis);
				}
				
				if (!(DebuffStasis > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.stasis.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.stasis.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.stasis.ToString());
						}
					}
				}
			}
			
			if (DebuffUmbralAgony > 0)
			{
				DebuffUmbralAgony -= 1;
				
				if (!HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.umbralagony.ToString()))
				{
					effect.AttemptBuffListRemoveAndAdd(playerIn, ESpellNames.umbralagony.ToString(), DebuffUmbralAgony);
				}
				
				if (!(DebuffUmbralAgony > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.umbralagony.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.umbralagony.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.umbralagony.ToString());
						}
					}
				}
			}
			
			if (DebuffWeakness > 0)
			{
				DebuffWeakness -= 1;
				
				if (!HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.weakness.ToString()))
				{
					effect.AttemptBuffListRemoveAndAdd(playerIn, ESpellNames.weakness.ToString(), DebuffWeakness);
				}
				
				if (!(DebuffWeakness > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.weakness.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.weakness.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.weakness.ToString());
						}
					}
				}
			}
			
			if (DebuffWeighted > 0)
			{
				DebuffWeighted -= 1;
				
				if (!HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.weighted.ToString()))
				{
					effect.AttemptBuffListRemoveAndAdd(playerIn, ESpellNames.weighted.ToString(), DebuffWeighted);
				}
				
				if (!(DebuffWeighted > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.weighted.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.weighted.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.weighted.ToString());
						}
					}
				}
			}
			
			if (DebuffWither > 0)
			{
				DebuffWither -= 1;
				
				if (!HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.wither.ToString()))
				{
					effect.AttemptBuffListRemoveAndAdd(playerIn, ESpellNames.wither.ToString(), DebuffWither);
				}
				
				if (!(DebuffWither > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.wither.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.wither.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.wither.ToString());
						}
					}
				}
			}
		}

		private void RunWatchedAttributeDefaultValuesIfNeeded()
		{
			// Covers the stabilizer buff and every debuff key; regeneration is not written here
			// and reads as 0 through GetInt until first set.
			if (!entity.WatchedAttributes.HasAttribute(BuffStabilityStabilizerTimerTextOnly))
			{
				BuffStabilityStabilizer = 0;
			}
			
			if (!entity.WatchedAttributes.HasAttribute(DebuffCooldownForPetSpawningTimerTextOnly))
			{
				DebuffCooldownForPetSpawning = 0;
			}
			
			if (!entity.WatchedAttributes.HasAttribute(DebuffEssenceExhaustionEligibleTextOnly))
			{
				DebuffEssenceExhaustionEligible = false;
			}
			
			if (!entity.WatchedAttributes.HasAttribute(DebuffEssenceExhaustionTimerTextOnly))
			{
				DebuffEssenceExhaustionTimer = 0;
			}
			
			if (!entity.WatchedAttributes.HasAttribute(DebuffSpellScrollExhaustionTimerTextOnly))
			{
				DebuffSpellScrollExhaustionTimer = 0;
			}

			if (!entity.WatchedAttributes.HasAttribute(DebuffRustSicknessTimerTextOnly))
			{
				DebuffRustSickness = 0;
			}

			if (!entity.WatchedAttributes.HasAttribute(DebuffSilenceTimerTextOnly))
			{
				DebuffSilence = 0;
			}
			
			if (!entity.WatchedAttributes.HasAttribute(DebuffBlindTimerTextOnly))
			{
				DebuffBlind = 0;
			}
			
			if (!entity.WatchedAttributes.HasAttribute(DebuffConfusionTimerTextOnly))
			{
				DebuffConfusion = 0;
			}
			
			if (!entity.WatchedAttributes.HasAttribute(DebuffDisarmTimerTextOnly))
			{
				DebuffDisarm = 0;
			}
			
			if (!entity.WatchedAttributes.HasAttribute(DebuffDriftTimerTextOnly))
			{
				DebuffDrift = 0;
			}
			
			if (!entity.WatchedAttributes.HasAttribute(DebuffFatigueTimerTextOnly))
			{
				DebuffFatigue = 0;
			}
			
			if (!entity.WatchedAttributes.HasAttribute(DebuffFlickerfireTimerTextOnly))
			{
				DebuffFlickerfire = 0;
			}
			
			if (!entity.WatchedAttributes.HasAttribute(DebuffFrozenTimerTextOnly))
			{
				DebuffFrozen = 0;
			}
			
			if (!entity.WatchedAttributes.HasAttribute(DebuffLucentAgonyTimerTextOnly))
			{
				DebuffLucentAgony = 0;
			}

			if (!entity.WatchedAttributes.HasAttribute(DebuffManaburnTimerTextOnly))
			{
				DebuffManaburn = 0;
			}

			if (!entity.WatchedAttributes.HasAttribute(DebuffOvergrowthTimerTextOnly))
			{
				DebuffOvergrowth = 0;
			}
			
			if (!entity.WatchedAttributes.HasAttribute(DebuffParalysisTimerTextOnly))
			{
				DebuffParalysis = 0;
			}
			
			if (!entity.WatchedAttributes.HasAttribute(DebuffRecoilTimerTextOnly))
			{
				DebuffRecoil = 0;
			}
			
			if (!entity.WatchedAttributes.HasAttribute(DebuffSoulrotTimerTextOnly))
			{
				DebuffSoulrot = 0;
			}
			
			if (!entity.WatchedAttributes.HasAttribute(DebuffStasisTimerTextOnly))
			{
				DebuffStasis = 0;
			}
			
			if (!entity.WatchedAttributes.HasAttribute(DebuffUmbralAgonyTimerTextOnly))
			{
				DebuffUmbralAgony = 0;
			}
			
			if (!entity.WatchedAttributes.HasAttribute(DebuffWeaknessTimerTextOnly))
			{
				DebuffWeakness = 0;
			}
			
			if (!entity.WatchedAttributes.HasAttribute(DebuffWeightedTimerTextOnly))
			{
				DebuffWeighted = 0;
			}
			
			if (!entity.WatchedAttributes.HasAttribute(DebuffWitherTimerTextOnly))
			{
				DebuffWither = 0;
			}
		}
		
		private void ResetAllBuffsAndDebuffs(EntityPlayer playerIn)
		{
			// Each debuff is zeroed only if positive, and its HUD entry is removed when owned by
			// playerIn; the inner check always holds after the assignment.
			if (DebuffRustSickness > 0)
			{
				DebuffRustSickness = 0;
				
				if (!(DebuffRustSickness > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.rustsickness.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.rustsickness.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.rustsickness.ToString());
						}
					}
				}
			}
			
			if (DebuffSilence > 0)
			{
				DebuffSilence = 0;
				
				if (!(DebuffSilence > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.silence.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.silence.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.silence.ToString());
						}
					}
				}
			}
			
			if (DebuffBlind > 0)
			{
				DebuffBlind = 0;
				
				if (!(DebuffBlind > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.blind.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.blind.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.blind.ToString());
						}
					}
				}
			}
			
			if (DebuffConfusion > 0)
			{
				DebuffConfusion = 0;
				
				if (!(DebuffConfusion > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.confusion.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.confusion.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.confusion.ToString());
						}
					}
				}
			}
			
			if (DebuffDisarm > 0)
			{
				DebuffDisarm = 0;
				
				if (!(DebuffDisarm > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.disarm.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.disarm.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.disarm.ToString());
						}
					}
				}
			}
			
			if (DebuffDrift > 0)
			{
				DebuffDrift = 0;
				
				if (!(DebuffDrift > 0))
				{
				if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.drift.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.drift.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.drift.ToString());
						}
					}
				}
			}
			
			if (DebuffFatigue > 0)
			{
				DebuffFatigue = 0;
				
				if (!(DebuffFatigue > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.fatigue.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.fatigue.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.fatigue.ToString());
						}
					}
				}
			}
			
			if (DebuffFlickerfire > 0)
			{
				DebuffFlickerfire = 0;
				
				if (!(DebuffFlickerfire > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.flickerfire.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.flickerfire.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.flickerfire.ToString());
						}
					}
				}
			}
			
			if (DebuffFrozen > 0)
			{
				DebuffFrozen = 0;
				
				if (!(DebuffFrozen > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.frozen.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.frozen.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.frozen.ToString());
						}
					}
				}
			}
			
			if (DebuffLucentAgony > 0)
			{
				DebuffLucentAgony = 0;
				
				if (!(DebuffLucentAgony > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.lucentagony.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.lucentagony.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.lucentagony.ToString());
						}
					}
				}
			}
			
			if (DebuffManaburn > 0)
			{
				DebuffManaburn = 0;
				
				if (!(DebuffManaburn > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.manaburn.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.manaburn.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.manaburn.ToString());
						}
					}
				}
			}
			
			if (DebuffOvergrowth > 0)
			{
				DebuffOvergrowth = 0;
				
				if (!(DebuffOvergrowth > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.overgrowth.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.overgrowth.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.overgrowth.ToString());
						}
					}
				}
			}
			
			if (DebuffParalysis > 0)
			{
				DebuffParalysis = 0;
				
				if (!(DebuffParalysis > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.paralysis.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.paralysis.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.paralysis.ToString());
						}
					}
				}
			}
			
			if (DebuffRecoil > 0)
			{
				DebuffRecoil = 0;
				
				if (!(DebuffRecoil > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.recoil.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.recoil.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.recoil.ToString());
						}
					}
				}
			}
			
			if (DebuffSoulrot > 0)
			{
				DebuffSoulrot = 0;
				
				if (!(DebuffSoulrot > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.soulrot.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.soulrot.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.soulrot.ToString());
						}
					}
				}
			}
			
			if (DebuffStasis > 0)
			{
				DebuffStasis = 0;
				
				if (!(DebuffStasis > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.stasis.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.stasis.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.stasis.ToString());
						}
					}
				}
			}
			
			if (DebuffUmbralAgony > 0)
			{
				DebuffUmbralAgony = 0;
				
				if (!(DebuffUmbralAgony > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.umbralagony.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.umbralagony.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.umbralagony.ToString());
						}
					}
				}
			}
			
			if (DebuffWeakness > 0)
			{
				DebuffWeakness = 0;
				
				if (!(DebuffWeakness > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.weakness.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.weakness.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.weakness.ToString());
						}
					}
				}
			}
			
			if (DebuffWeighted > 0)
			{
				DebuffWeighted = 0;
				
				if (!(DebuffWeighted > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.weighted.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.weighted.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.weighted.ToString());
						}
					}
				}
			}
			
			if (DebuffWither > 0)
			{
				DebuffWither = 0;
				
				if (!(DebuffWither > 0))
				{
					if (HudPlayerBuffListRM.BuffList.ContainsKey(ESpellNames.wither.ToString()))
					{
						if (HudPlayerBuffListRM.BuffList[ESpellNames.wither.ToString()].EffectedPlayerID.Equals(playerIn.PlayerUID))
						{
							HudPlayerBuffListRM.BuffList.Remove(ESpellNames.wither.ToString());
						}
					}
				}
			}
		}

		/// <summary>
		/// Useful for Guardian Spirit so that non-Stasis or Special "Actual" keyword in their ID debuffs can be taken out of active combat effectiveness
		/// </summary>
		public void ClearRandomActiveDebuff(int amountIn)
		{
			// Works on the runtime type, so public int properties beginning with "Debuff" on
			// derived types are included too.
			Type type = GetType();

			// Only int properties with a positive value are candidates, so the bool
			// DebuffEssenceExhaustionEligible and expired timers are never chosen.
			var debuffProps = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.Name.StartsWith("Debuff") && p.PropertyType == typeof(int))
				.Where(p => (int)p.GetValue(this) > 0)
				.ToList();

			if (debuffProps.Count == 0) return;
			
			var rand = new Random();
			
			// Shuffles by sorting on random keys; the order differs on every call.
			var selected = debuffProps.OrderBy(a => rand.Next()).ToList();

			// Clears min(amountIn, active count): amountIn 2 with 5 active debuffs clears 2, and
			// amountIn 0 or less clears none.
			int itemsToClear = Math.Min(amountIn, selected.Count);

			for (int i = 0; i < itemsToClear; i++)
			{
				var prop = selected[i];
				// Setting through reflection calls the property setter, so the watched attribute
				// is written and marked dirty like a normal assignment.
				prop.SetValue(this, 0);
				
				string debuffName = prop.Name.Substring("Debuff".Length).ToLowerInvariant();
				// Derives the HUD key from the property name: "DebuffEssenceExhaustionTimer"
				// becomes "essenceexhaustiontimer" and then "essenceexhaustion".
				// "DebuffCooldownForPetSpawning" maps to globalcooldownforpetspawning, and
				// "DebuffSilence" stays "silence".
				string hudKey = debuffName == "cooldownforpetspawning" ? ESpellNames.globalcooldownforpetspawning.ToString() : (debuffName.EndsWith("timer") ? debuffName.Substring(0, debuffName.Length - "timer".Length) : debuffName);
				
				RMReferences.Logger($"Cleared debuff: {debuffName} | {prop.Name}");

				if (HudPlayerBuffListRM.BuffList.ContainsKey(hudKey))
				{
					// As in the tickers, the entry is removed only when this player owns it.
					if (HudPlayerBuffListRM.BuffList[hudKey].EffectedPlayerID.Equals((this.entity as EntityPlayer).PlayerUID))
					{
						HudPlayerBuffListRM.BuffList.Remove(hudKey);
					}
				}
				
				// Builds the key from debuffName, which keeps any "timer" suffix; for most debuffs
				// this matches the key the setter already marked.
				entity.WatchedAttributes.MarkPathDirty($"entitybehavior-debuff-{debuffName}-timer_rm");
			}
		}
	}
}
