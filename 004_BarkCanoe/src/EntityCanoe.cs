using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using BarkCanoe;
namespace BarkCanoe
{
    /// <summary>
	/// Bark canoe boat entity with health, repair, deep water speed handling and wreck spawning
	/// </summary>
	public class EntityCanoe : EntityBoat, IRenderer, IDisposable, ISeatInstSupplier, IMountableListener
    {
        // Configuration constants
        const float HEALTH_DAMAGE_THRESHOLD = 0.7f; // Health fraction used by the damage speed multiplier
        const int DEEP_WATER_THRESHOLD = 19; // Meters of depth threshold 
        const float DEEP_WATER_SPEED_PENALTY = 0.7f; // 30% speed reduction
        const int DEEP_WATER_CHECK_INTERVAL = 20; // Check every N ticks

        public bool DeadNotify;
        const float DAMAGED_THRESHOLD = 70f; // Health percent at or below which the canoe counts as damaged
        const long WRECKED_DELAY_MS = 300000;
        const long ROTTEN_DELAY_MS = 300000;
        const long STATE_CHANGE_GRACE_PERIOD_MS = 2000;
        const long SINKING_DURATION_MS = 60000;
        const float SINK_DEPTH = 2f;

        // idk why BoatType does not work, did it like this to make it work.
        private float configSpeedMultiplier = 1.5f;
        private float configPassengerEffect = 0.67f;
        private bool configDeconstructible = false;
        private bool configDeepWaterSpeedReduction = true;
        private double waterDragFactor = 0.25; // Controls water friction
        private bool canoeMounted = false;
        private long tickCounter = 0;
        private double origX = 0;
        private double origZ = 0;

        public override double FrustumSphereRadius
		{
			get { return base.FrustumSphereRadius * 2; }
		}

		public override bool IsCreature => true;

		public override bool ApplyGravity => true;

		public override bool IsInteractable => true;

		public override float MaterialDensity => 600;

        public bool AllowDespawn = true;

        private string canoeType = "wrecked";
        private bool wreckAlreadySpawned = false;

        #region Setup

        public override bool ShouldDespawn => !this.Alive && AllowDespawn;
        
        public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            base.Initialize(properties, api, InChunkIndex3d);
            
            // Read config from JSON attributes
            if (properties.Attributes != null)
            {
                configSpeedMultiplier = properties.Attributes["speedMultiplier"].AsFloat(1f);
                configPassengerEffect = properties.Attributes["passengerEffect"].AsFloat(0.6f);
                configDeconstructible = properties.Attributes["deconstructible"].AsBool(false);
                configDeepWaterSpeedReduction = properties.Attributes["deepWaterSpeedReduction"].AsBool(true);
                
                // Set Harmony patch for this specific boat instance
                BoatSpeedPatches.SetBoatSpeedMultiplier(EntityId, configSpeedMultiplier);
            }

            // Setup water drag - BLOCK 2: SIDED PROPERTIES FETCH
            // Read water drag factor from passive physics behavior
            var sidedProps = api.Side == EnumAppSide.Client ? properties.Client : properties.Server;
            if (sidedProps?.BehaviorsAsJsonObj != null)
            {
                foreach (var behavior in sidedProps.BehaviorsAsJsonObj)
                {
                    var code = behavior["code"].AsString();
                    if (code != null && code.EndsWith("passivephysicsmultibox"))
                    {
                        // The ground and air factors are locals. The water drag factor is stored
                        // in the field used by the tick.
                        float groundDragFactor = behavior["groundDragFactor"].AsFloat(1f);
                        waterDragFactor = behavior["waterDragFactor"].AsFloat(0.85f);
                        float airDragFactor = behavior["airDragFactor"].AsFloat(1f); // Would have been be used to do passengers slowing down another passenger by reducing air drag factor
                        break;
                    }
                }
            }
            
            // Initialize damage state based on current health
            if (configDeconstructible)
            {
                // Set initial health to maxhealth if not set
                float initialHealth = WatchedAttributes.GetFloat("health", properties.Attributes["health"].AsFloat(100));
                float maxHealth = properties.Attributes["maxhealth"].AsFloat(100);
                WatchedAttributes.SetFloat("health", initialHealth);
                WatchedAttributes.SetFloat("maxhealth", maxHealth);
                
                // STAGE 1: Initialize damage state
                float healthPercent = (initialHealth / maxHealth) * 100f;
                if (healthPercent <= 30) {
                    WatchedAttributes.SetString("damageState", "damaged");
                } else {
                    WatchedAttributes.SetString("damageState", "intact");
                }
            }
            
            // Initialize state change timestamp if not set (prevents sinking on spawn/recall)
            if (!WatchedAttributes.HasAttribute("damageStateChangeTime")) {
                WatchedAttributes.SetLong("damageStateChangeTime", 0);
            }
        }
        #endregion

        #region Info and Display

		public override string GetInfoText()
		{
			string basetext = base.GetInfoText();
			string healthBar = "NA"; // Health bar line, shown for deconstructible canoes
            string stateText = "Invulnerable"; // Text for in-world inspection
            
            // Only show health info for deconstructible canoes
            if (configDeconstructible)
            {
                float health = WatchedAttributes.GetFloat("health", 100);
                float maxHealth = WatchedAttributes.GetFloat("maxhealth", 100);
                string damageState = WatchedAttributes.GetString("damageState", "intact");
                
                healthBar = GetHealthBar(health, maxHealth);
                stateText = GetStateText(damageState, health, maxHealth);
            }
            
            // Add deep water speed indicator if active
            if (configDeepWaterSpeedReduction)
            {
                float deepWaterMult = WatchedAttributes.GetFloat("deepWaterMultiplier", 1.0f);
                // The stored value is exactly 1.0 outside deep water, so any other value means the
                // penalty is active.
                if (deepWaterMult != 1.0f)
                {
                    string outriggerInfo = HasOutriggerEquipped() ? " <font color=\"#90EE90\">[OUTRIGGER]</font>" : "";
                    stateText += $"\n<font color=\"orange\">⚠</font><font color=\"lightblue\"> DEEP WATER SPEED {deepWaterMult*100:F0}%{outriggerInfo}</font><font color=\"orange\">⚠</font>\n";
                }
            }
            
            bool isMounted = WatchedAttributes.GetBool("CanoeMounted", false);
            return $"{healthBar}\n{stateText}\n{basetext}\n";
        }
        
        private string GetHealthBar(float health, float maxHealth)
        {
            // Check for negative health
            health = Math.Max(0, health);
            
			var percentage = (health / maxHealth) * 100f;
            
            // Create visual health bar
            int bars = 20;
            // Truncates toward zero, so 69/100 fills 13 of the 20 cells and anything under 5%
            // fills none.
            int healthBars = (int)((health / maxHealth) * bars);
            string healthBar = "[";
            for (int i = 0; i < bars; i++)
            {
                healthBar += i < healthBars ? "■" : "□";
            }
            healthBar += $"] {health:F0}/{maxHealth:F0} HP ({percentage:F0}%)";
            
            // STAGE 1: Update damage state based on health percentage
            if (percentage <= 70) {
                WatchedAttributes.SetString("damageState", "damaged");
            } else {
                WatchedAttributes.SetString("damageState", "intact");
            }
            
            return healthBar;
        }
        
        private string GetStateText(string damageState, float health, float maxHealth)
        {
            long stateChangeTime = WatchedAttributes.GetLong("damageStateChangeTime", 0);
            string stateText = damageState switch
            {
                ("intact") =>
                    "Condition: Intact"
                    ,
                ("damaged") =>
                    stateChangeTime > 0
                    ? "Condition: Damaged (Repairable)\n<font color=\"orange\">⚠</font>WATER SPEED REDUCED<font color=\"orange\">⚠</font>\n"
                    : "Condition: Damaged (Repairable)\n<font color=\"orange\">⚠</font>WATER SPEED REDUCED<font color=\"orange\">⚠</font>"
                    ,
                _ => "Condition: Unknown"
            };
            
            return stateText;
        }
        #endregion
        #region Tick and Movement
        public override float SpeedMultiplier
		{
			get {
                // Use config values instead of BoatType
                float baseMultiplier = configSpeedMultiplier;
                // This can be negative when more passengers hinder than help. For example 0
                // helping and 2 hindering with an effect of 0.6 gives 1.5 - 1.2 = 0.3.
                float passengerBonus = GetPassengerEffect();
                
                return baseMultiplier + passengerBonus;
            }
		}

		public override void OnGameTick(float dt)
		{
			base.OnGameTick(dt);

			if (World.Side == EnumAppSide.Server)
			{
                // Check for burning state - turn into burnt canoe after 10 seconds of burning
                var currentTime = this.World.ElapsedMilliseconds;
                // Ten seconds after the fire started, the canoe dies as "burnt". That value is
                // read by SpawnWreckBlock and by the barrel code when building block codes.
                if (IsOnFire && (World.ElapsedMilliseconds - OnFireBeginTotalMs) > 10000)
				{
					canoeType = "burnt";
					Die(EnumDespawnReason.Death);
				}
                
				bool mounted = WatchedAttributes.GetBool("CanoeMounted", false);
                
                tickCounter++;

                // Get position from entity
                EntityPos posInMainThread = Pos;
                // Check current motion and stop if extremely slow
                double horizSpeed = Math.Sqrt(posInMainThread.Motion.X * posInMainThread.Motion.X + 
                                             posInMainThread.Motion.Z * posInMainThread.Motion.Z);

                // STAGE 1: Apply water drag if not mounted (via rope/anchor or abandoned)
                if (!mounted)
                {
                    // The mounted flag is false inside this block, so the stop branch runs only
                    // when the tracked canoeMounted is still true, which is the first slow tick
                    // after riders leave.
                    if (horizSpeed < 0.01 && mounted != canoeMounted)
                    {
                        // Force stop - clear motion
                        Pos.Motion.Set(0, 0, 0);
                        Pos.Motion.Set(0, 0, 0);
                        WatchedAttributes.MarkAllDirty();
                        
                        // Update tracking state
                        canoeMounted = mounted;
                    }
                    else
                    {
                        // Apply water drag to slow down boat
                        posInMainThread.Motion.X *= waterDragFactor;
                        posInMainThread.Motion.Z *= waterDragFactor;
                        
                        // Sync motion to clients
                        WatchedAttributes.MarkPathDirty("sidedPos");
                    }
                }
			}
        }

        private float GetDamageSpeedMultiplier()
        {
            var damageState = WatchedAttributes.GetString("damageState", "intact");
            float health = WatchedAttributes.GetFloat("health", 100f);
            float maxhealth = WatchedAttributes.GetFloat("maxhealth", 100f);
            
            // Clamped to 0..1 so a health above maxhealth, or a negative health, cannot push speed
            // outside that range.
            float healthPercent = Math.Max(0f, Math.Min(1f, health / maxhealth));
            
            // At or below the threshold speed scales with health
            if (healthPercent <= HEALTH_DAMAGE_THRESHOLD) {
                return healthPercent;
            }
            return 1.0f; // No health scaling above the threshold
        }
        
        private float GetDeepWaterSpeedMultiplier()
        {
			if (!configDeepWaterSpeedReduction) { return 1; }

			// Only calculate on server
            if (World.Side != EnumAppSide.Server) return 1.0f;

			float deepWaterMultiplier;
			BlockPos dwsBlockPos = new BlockPos((int)Pos.X,(int)Pos.Y,(int)Pos.Z);

			// Find the actual water surface
			// shoot a ray up while the block above is water
			BlockPos dwsWaterPos = dwsBlockPos.Copy();
			// Climbs at most 10 blocks while the block above is liquid, so the surface found is
			// capped at 10 above the entity.
			for (int i = 0; i < 10; i++)
			{
				// AddCopy returns a new position, so dwsWaterPos itself moves only through the Y++
				// below.
				Block block = World.BlockAccessor.GetBlock(dwsWaterPos.AddCopy(0, 1, 0));
				if (!block.IsLiquid()) break;
				dwsWaterPos.Y++;
			}
			
			// Shoot a ray from surface going DOWN to find bottom and count water blocks (below feet)
			int waterBlocksBelow = 0;
			BlockPos checkPos = dwsWaterPos.Copy();  // This is the WATER SURFACE level
			// Air and other non-solid blocks are stepped through without being counted. Only
			// liquid adds depth, and a solid block ends the scan, with a hard stop after 100
			// steps.
			for (int i = 0; i < 100; i++) // Check up to 100m down
			{
				Block block = World.BlockAccessor.GetBlock(checkPos);
				if (block.IsLiquid()) {
					waterBlocksBelow++;
					checkPos.Y--;
				} else if (block.MatterState == EnumMatterState.Solid) {
					break; // Found bottom
				} else {
					checkPos.Y--; // Other block (air etc)
				}
			}
			
			// Calculate speed multiplier - deep water reduces speed, drops by 1% every meter
			float speedReduction = Math.Max(0.1f, Math.Min(1.0f, waterBlocksBelow / 100f));
			// Only depths over this threshold store a reduced value. At or under it the multiplier
			// is 1.0, which the mover turns into its 0.85 fallback.
			if (waterBlocksBelow > DEEP_WATER_THRESHOLD)
			{
				if (HasOutriggerEquipped()) {
					// Halving the stored value makes the inverted factor larger, so 40 blocks
					// gives 0.2 and a factor of 0.8 instead of 0.6.
					deepWaterMultiplier = (speedReduction/2); // Outrigger halves deep water penalty
				} else {
					deepWaterMultiplier = speedReduction;
				}
				// Store the multiplier so UI can access it
				WatchedAttributes.SetFloat("deepWaterMultiplier", deepWaterMultiplier);
				return deepWaterMultiplier;
			} else {
				// Store 1.0 when deep water speed reduction is inactive
				WatchedAttributes.SetFloat("deepWaterMultiplier", 1.0f);
				return 1.0f;
			}
        }
        private bool HasOutriggerEquipped()
        {
            // Get outrigger keel item from accessory inventory
            var accessoryBehavior = this.GetBehavior<EntityBehaviorRideableAccessories>();
            if (accessoryBehavior?.Inventory == null) return false;
            
            foreach (var slot in accessoryBehavior.Inventory)
            {
                if (slot.Empty || slot.Itemstack == null)
                    continue;
                    
                string itemPath = slot.Itemstack.Collectible.Code.Path;
                if (itemPath.Contains("outrigger"))
                {
                    return true;
                }
            }
            
            return false;
        }

        
        protected override void updateBoatAngleAndMotion(float dt)
        {
            // Call base to apply velocity changes first
            base.updateBoatAngleAndMotion(dt);
            
            // Store position for later use
            var position = Pos;
            bool mounted = WatchedAttributes.GetBool("CanoeMounted", false);
            
            // STAGE 1: Current horizontal speed
            double motionSpeed = Math.Sqrt(position.Motion.X * position.Motion.X + position.Motion.Z * position.Motion.Z);
            double motionThreshold = 0.1; // Target scale for runaway speeds
            
            // STAGE 2: Mount state synchronization
            if (tickCounter % 80 == 0) // Every 80 ticks - Only sync if mounted (prevents unmounting stuck players)
            {
                if (mounted)
                {
                    canoeMounted = mounted;
                }
            }

            // Apply configurable speed multiplier based on passenger effects and damage
            float configuredMultiplier = GetPassengerSpeedMultiplier();
            
            // DAMAGE STATE PENALTY
            float damageStatePenalty = GetDamageSpeedMultiplier();
            configuredMultiplier *= damageStatePenalty;
            
            // DEEP WATER PENALTY - Reduce speed in deep water
            float deepWaterPenalty = GetDeepWaterSpeedMultiplier();
            // Read from attributes to ensure consistency between server/client
            deepWaterPenalty = WatchedAttributes.GetFloat("deepWaterMultiplier", deepWaterPenalty);
            // Invert so speed reducer works in correct direction
            deepWaterPenalty = 1-deepWaterPenalty;
            // A stored 1.0, meaning shallow water or the feature switched off, inverts to 0.
            // Without this line every motion scale would be multiplied by zero, so 0.85 is used
            // instead.
            if (deepWaterPenalty == 0)
                deepWaterPenalty = 0.85f;
            
            double ConfigSpeedMultiplier = configSpeedMultiplier;
            float finalMultiplier = (float)(configuredMultiplier * deepWaterPenalty);

			float maxSpeed = 1.5f; // max speed
			if (finalMultiplier > maxSpeed)
			{
				finalMultiplier = maxSpeed;
			}
            
			// If multiplier is effectively default, do nothing to save performance
            if (Math.Abs(finalMultiplier-configSpeedMultiplier) < 0.01f)
            {
                return;
            }
			
			// STAGE 3: Handle stopped boats (prevents division by zero)
            if (motionSpeed < 0.0001) {
                return;
            }
            
            origX = position.Motion.X;
            origZ = position.Motion.Z;
            
            // Simple direct speed cap approach - no ratio scaling

            if (motionSpeed > configSpeedMultiplier) {
                // Calculate multiplier to scale down to target speed (always smaller than 1.0 when reducing)
                var capMul = ConfigSpeedMultiplier / motionSpeed;

                // Runaway speeds get scaled down much harder
                if (motionSpeed > maxSpeed) {
                    // Above maxSpeed + 2 (3.5) the target becomes motionThreshold, so speed is
                    // forced down to 0.1 instead of to the config value.
                    if (motionSpeed >  maxSpeed+2)
					{
                        capMul = motionThreshold / motionSpeed;
                        position.Motion.X = origX;
                        position.Motion.Z = origZ;
                        motionSpeed = Math.Sqrt(position.Motion.X * position.Motion.X + position.Motion.Z * position.Motion.Z);
                    }
                    // Apply cap
                    position.Motion.X *= capMul;
                    position.Motion.Z *= capMul;
                    double speedAfter = Math.Sqrt(position.Motion.X * position.Motion.X + position.Motion.Z * position.Motion.Z);
                }
            } else {
                // The normal path multiplies motion by the full final multiplier every tick, so
                // values above 1 compound speed while values below 1 act as drag.
                position.Motion.X *= finalMultiplier;
                position.Motion.Z *= finalMultiplier;
            }
        }
        
        private float GetPassengerEffect()
        {
            // Read passenger attributes from WatchedAttributes (safe for ANY context)
            int helpingPassengers = WatchedAttributes.GetInt("helpingPassengers", 0);
            int hinderingPassengers = WatchedAttributes.GetInt("hinderingPassengers", 0);
            
            // Calculate passenger multiplier
            int passengerBalance = helpingPassengers - hinderingPassengers;
            // Net passengers times the per-passenger effect. For example 3 helping and 1 hindering
            // at 0.6 gives +1.2.
            float passengerEffect = passengerBalance * configPassengerEffect;
            
            return passengerEffect;
        }

        #endregion

        #region Movement and Control
        private float GetPassengerSpeedMultiplier()
        {
            // Read passenger attributes from WatchedAttributes (safe for one-thread context)
            // helpingPassengers = passengers adding to boat's powerCapBonus
            // hinderingPassengers = passengers reducing boat's powerCapBonus
            int helpingPassengers = WatchedAttributes.GetInt("helpingPassengers", 0);
            int hinderingPassengers = WatchedAttributes.GetInt("hinderingPassengers", 0);
            
            // Calculate passenger effect on powerCapBonus
            // Example: 2 helping -1 hindering = +1 net powerCapBonus for boat
            int passengerBalance = helpingPassengers - hinderingPassengers;
            
            // Convert passenger balance to powerCapBonus
            float passengerEffect = passengerBalance * configPassengerEffect;
            
            // Calculate final configured speed
            float finalSpeed = configSpeedMultiplier + passengerEffect;
            
            return finalSpeed;
        }
        
        public override void OnAsyncParticleTick(float dt, IAsyncParticleManager manager)
		{
			base.OnAsyncParticleTick(dt, manager);

			double speed = Math.Abs(ForwardSpeed) + Math.Abs(AngularVelocity);

			if (speed > 0.01)
			{
				float minV = -3f;
				float maxV = +3f;
				float minX = -0.75f;
				float maxX = +0.75f;

				EntityPos pos = Pos;

				Random rand = Api.World.Rand;

				SplashParticleProps.AddVelocity.Set((float)pos.Motion.X * 20, (float)pos.Motion.Y, (float)pos.Motion.Z * 20);


				// Bubbles // Foam (water disturbance.)
				SplashParticleProps.AddPos.Set(0.1f, 0, 0.1f);
				SplashParticleProps.QuantityMul = 0.5f * (float)speed;

				double y = pos.Y - 0.15;
				for (int i = 0; i < 10; i++)
				{
					float velocity = minV + (float)rand.NextDouble() * (maxV - minV);
					float distance = minX + (float)rand.NextDouble() * (maxX - minX);

					double angle = Pos.Yaw + GameMath.PIHALF + Math.Atan2(velocity, distance);

					double langle = Math.Sqrt(distance * distance + velocity * velocity);

					SplashParticleProps.BasePos.Set(pos.X + Math.Sin(angle) * langle, y, pos.Z + Math.Cos(angle) * langle);
					manager.Spawn(SplashParticleProps);
				}
				
			}
			
			

			if (Api.Side != EnumAppSide.Client) return;

			// Try to get the oil lamp from riding inventory
			var rideableAccessoryBehavior = this.GetBehavior<EntityBehaviorRideableAccessories>();
			if (rideableAccessoryBehavior?.Inventory == null) return;
			
			ItemStack lampStack = null;
			foreach (var slot in rideableAccessoryBehavior.Inventory)
			{
				if (slot.Empty || slot.Itemstack == null)
					continue;
					
				string itemPath = slot.Itemstack.Collectible.Code.Path;
				if (itemPath.Contains("oillamp"))
				{
					lampStack = slot.Itemstack;
					break;
				}
			}
			
			BlockOilLamp blockOilLamp = lampStack?.Collectible as BlockOilLamp;
			if (blockOilLamp == null) return;
			if (blockOilLamp.ParticleProperties == null || blockOilLamp.ParticleProperties.Length == 0) return;

			// Calculate light position relative to boat rotation
			double boatYaw = Pos.Yaw;
			double rightX = Math.Cos(boatYaw);
			double rightZ = Math.Sin(boatYaw);
			
			// Offset along the boat
			double forwardOffset = 2.6f;
			// Offset across the boat
			double sideOffset = -0.15f;
			// Y offset: raised above boat
			double yOffset = 0.7075f;
			
			double lampX = Pos.X + (rightZ * forwardOffset) + (rightX * sideOffset);
			double lampY = Pos.Y + yOffset;
			double lampZ = Pos.Z + (rightX * forwardOffset) - (rightZ * sideOffset);
			
			foreach (AdvancedParticleProperties props in blockOilLamp.ParticleProperties)
			{
				props.WindAffectednesAtPos = 0;
				props.basePos.X = lampX;
				props.basePos.Y = lampY;
				props.basePos.Z = lampZ;
				manager.Spawn(props);
			}
		}

		public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode)
		{
			
			// Sneak with an empty hand on an empty canoe returns it as an item before any behavior
			// sees the click.
			if (mode == EnumInteractMode.Interact && IsEmpty() && itemslot.Empty && byEntity.Controls.Sneak) {
				if (tryPickup(byEntity, mode)){
					return;
				}
			}

			// Behaviors get the click first unless this is an empty-handed interact on an empty
			// canoe. A behavior that returns PreventSubsequent stops the saw, attack and repair
			// logic below.
			bool behaviorsHandled = !(mode == EnumInteractMode.Interact && IsEmpty() && itemslot.Empty);
			if (behaviorsHandled)
			{
				var handled = EnumHandling.PassThrough;
				foreach (EntityBehavior behavior in SidedProperties.Behaviors)
				{
					var behaviorType = behavior.GetType().Name;
					behavior.OnInteract(byEntity, itemslot, hitPosition, mode, ref handled);
					if (handled == EnumHandling.PreventSubsequent) { return; }
				}
			}

			
            string damageState = WatchedAttributes.GetString("damageState", "intact");

			// DECONSTRUCTION LOGIC (Click with a saw)
			// Only deconstructible canoes can be deconstructed with saws
			if (itemslot.Itemstack?.Collectible?.Tool == EnumTool.Saw && configDeconstructible)
			{
				// Check if player is a mounted rider - saw should only damage empty boats
				var mountBehavior = this.GetBehavior<EntityBehaviorCreatureCarrier>();
				if (mountBehavior?.Seats != null)
				{
					foreach (var seat in mountBehavior.Seats)
					{
						if (seat.Passenger == byEntity)
						{
							Api.Logger.Notification($"[DEBUG SAW] Mounted rider - blocking saw damage!");
							return; // Mounted rider cannot damage boat with saw
						}
					}
				}
				
				// Play saw sound
				Api.World.PlaySoundAt(
					new AssetLocation("barkcanoe:sounds/block/saw"),
					this,
					null,
					true,
					32
				);
				
				// Server handles deconstruction
				if (Api.Side == EnumAppSide.Server)
				{
					// Get current health
					float currentHealth = WatchedAttributes.GetFloat("health", 100f);
					
					// Each saw use removes 9 health
					float newHealth = Math.Max(0f, currentHealth - 9);
					
					// Store new health and force sync
					WatchedAttributes.SetFloat("health", newHealth);
					WatchedAttributes.MarkAllDirty(); // Force immediate sync
					
						// Apply tool damage
						itemslot.Itemstack.Collectible.DamageItem(
							Api.World, byEntity, itemslot, 1, true
						);
						
						// Health-based destruction
						if (newHealth <= 0)
						{
							// Drop deconstructDrops immediately - DON'T WAIT FOR DESPAWN!
							var deconstructDrops = Properties.Attributes["deconstructDrops"];
							if (deconstructDrops != null && deconstructDrops.Exists)
							{
								foreach (var dropToken in deconstructDrops.AsArray())
								{
									string type = dropToken["type"].AsString("item");
									string code = dropToken["code"].AsString();
									int quantity = dropToken["quantity"].AsInt(1);
									
									// Replace {wood} with entity variant
									if (Variant.ContainsKey("wood"))
									{
										code = code.Replace("{wood}", Variant["wood"]);
									}
									
									var assetLocation = new AssetLocation(
										code.Contains(":") ? code : "game:" + code
									);
									
									ItemStack dropStack = null;
									if (type == "block") {
										var block = Api.World.GetBlock(assetLocation);
										if (block != null) dropStack = new ItemStack(block, quantity);
									} else {
										var item = Api.World.GetItem(assetLocation);
										if (item != null) dropStack = new ItemStack(item, quantity);
									}
									
									if (dropStack != null) {
										Api.World.SpawnItemEntity(dropStack, Pos.XYZ.AddCopy(0, 0.5, 0));
									}
								}
							}
							
							Die(EnumDespawnReason.Death);
						}
				}
				return;
			}
			
			// ATTACK DAMAGE LOGIC (Left-click with an item)
			if (mode == EnumInteractMode.Attack && World.Side == EnumAppSide.Server && configDeconstructible)
			{
				// Mounted riders cannot damage the boat
				var mountBehavior = this.GetBehavior<EntityBehaviorCreatureCarrier>();
				if (mountBehavior?.Seats != null)
				{
					foreach (var seat in mountBehavior.Seats)
					{
						if (seat.Passenger == byEntity)
						{
							return; // Mounted - no damage during ride
						}
					}
				}
				
				// Apply damage if an item is held
				if (itemslot?.Itemstack?.Collectible != null) {
					var collectible = itemslot.Itemstack.Collectible;
					
					// Calculate damage based on weapon tier and player ownership
					float damage = 0f;
					
					// Get player UID to check if owner
					string ownerUid = WatchedAttributes.GetString("canoeOwnerUid", "");
					string playerUid = (byEntity as EntityPlayer)?.PlayerUID ?? "";
					// An empty stored owner never matches, so every attacker counts as a non-owner
					// until canoeOwnerUid is set.
					bool isOwner = !string.IsNullOrEmpty(ownerUid) && ownerUid == playerUid;
					
					// All weapons deal (10+tier) for owners, (5+tier) for non-owners
					// Unarmed deals 5 damage to everyone
					if (collectible.Tool.HasValue && collectible.ToolTier > 0) {
						int baseDamage = isOwner ? 10 : 5;
						int tierBonus = collectible.ToolTier;
						damage = baseDamage + tierBonus;
					} else {
						// Unarmed or no tier
						damage = 5;
					}
					
					// Apply damage
					float currentHealth = WatchedAttributes.GetFloat("health", 100f);
					float newHealth = currentHealth - damage;
					newHealth = Math.Max(0, newHealth);
					WatchedAttributes.SetFloat("health", newHealth);
					WatchedAttributes.MarkAllDirty();
					
					// Play destruction sound
					World.PlaySoundAt(
						new AssetLocation("game:sounds/block/chop1"),
						Pos.X, Pos.Y, Pos.Z, null,
						false, 16f
					);
					
					// When health reaches 0, trigger complete destruction - CANOE DESTROY
					damageState = WatchedAttributes.GetString("damageState", "intact");
					// Death here is skipped when the state is "wrecked". Health at 0
					// then stays at 0 until some other path kills the canoe.
					if (newHealth <= 0 && damageState != "wrecked")
					{
						Die(EnumDespawnReason.Death, new DamageSource() { 
							Source = EnumDamageSource.Entity, 
							SourceEntity = byEntity, 
							Type = EnumDamageType.BluntAttack 
						});
					}
					
					return; // Don't process further interactions when damaging
				}
			}
			

			// REPAIR LOGIC (Right-click on damaged boat with repair material)
			if (mode == EnumInteractMode.Interact && !itemslot.Empty)
			{	
				// && binds tighter than ||, so an "intact" state enters even when the held
				// collectible is null.
				if (damageState == "intact" || damageState == "damaged" && itemslot?.Itemstack?.Collectible != null) {
					var collectible = itemslot.Itemstack.Collectible;
                    // Dynamic repair values based on material type
                    string path = collectible.Code.Path.ToLower();
                    // "board" is not in this gate, so board items never reach the plank branch
                    // unless their path also contains one of these words.
                    bool isRepairMaterial = path.Contains("pitch") ||
											path.Contains("resin") ||
											path.Contains("plank") ||
											path.Contains("linen") ||
											path.Contains("cloth");
                    if (isRepairMaterial)
                    {
                        // Server validates and syncs
                        if (World.Side == EnumAppSide.Server)
                        {
                            float health = WatchedAttributes.GetFloat("health", 100f);
                            float maxHealth = WatchedAttributes.GetFloat("maxhealth", 100f);
                            
                            // Determine heal amount and sound based on material 
                            float healAmount = 0f;
                            string repairSound = "game:sounds/effect/squish2";
                            
                            if (path.Contains("pitch") || path.Contains("resin")) {
                                healAmount = 20f;
                                repairSound = "game:sounds/effect/squish2";
                            } else if (path.Contains("plank") || path.Contains("board")) {
                                healAmount = 10f;
                                repairSound = "barkcanoe:sounds/block/saw";
                            } else if (path.Contains("linen") || path.Contains("cloth")) {
                                healAmount = 10f;
                                repairSound = "barkcanoe:sounds/effect/clothrip";
                            }
                            
                            // Healing is capped at maxHealth. A material is used up only when some
                            // health was actually missing.
                            if (health < maxHealth)
                            {
                                // Apply heal
                                float newHealth = Math.Min(health + healAmount, maxHealth);
                                WatchedAttributes.SetFloat("health", newHealth);
                                WatchedAttributes.MarkAllDirty();
                                
                                Api.World.SpawnCubeParticles(Pos.XYZ, itemslot.Itemstack, 0.5f, 20, 1.0f);
                                itemslot.TakeOut(1);
                                itemslot.MarkDirty();
                                World.PlaySoundAt(
                                    new AssetLocation(repairSound),
                                    Pos.X, Pos.Y, Pos.Z, null,
                                    false, 16f
                                );
                                World.PlaySoundAt(
                                    new AssetLocation("game:sounds/player/messycraft"),
                                    Pos.X, Pos.Y, Pos.Z, null,
                                    false, 16f
                                );
                            
                                    var player = (byEntity as EntityPlayer)?.Player;
                                    if (player != null)
                                    {
                                        (Api as ICoreServerAPI)?.SendMessage(
                                            player, 0,
                                            $"Repaired canoe! Health: {health:F0} → {newHealth:F0}",
                                            EnumChatType.CommandSuccess
                                        );
                                    }
                            }
                            else
                            {
                                // Show message instead
                                    var player = (byEntity as EntityPlayer)?.Player;
                                    if (player != null)
                                    {
                                        (Api as ICoreServerAPI)?.SendMessage(
                                            player, 0,
                                            $"Canoe is already at full health!",
                                            EnumChatType.CommandSuccess
                                        );
                                    }
                            }
                        }
                        return;
                    }
				}
			} 
			// PASS TO BEHAVIOR
			if (Api.Side == EnumAppSide.Server && !behaviorsHandled){
				var handled = EnumHandling.PassThrough;
				foreach (EntityBehavior behavior in SidedProperties.Behaviors) {
					behavior.OnInteract(byEntity, itemslot, hitPosition, mode, ref handled);
					if (handled == EnumHandling.PreventSubsequent) { break; }
				}
			}
		}

		public override WorldInteraction[] GetInteractionHelp(IClientWorldAccessor world, EntitySelection es, IClientPlayer player)
		{
			var ints = base.GetInteractionHelp(world, es, player);
        
            // Only show deconstruction options for deconstructible canoes
            if (configDeconstructible)
            {
                ItemSlot activehotbarslot = player.InventoryManager.ActiveHotbarSlot;
                bool heldIsTool = activehotbarslot?.Itemstack?.Collectible?.Tool == EnumTool.Saw;
                
                WorldInteraction[] deconstructInteraction = null;
                
                if (heldIsTool)
                {
                    deconstructInteraction = new WorldInteraction[1];
                    deconstructInteraction[0] = new WorldInteraction
                    {
                        ActionLangCode = "deconstruct",
                        MouseButton = EnumMouseButton.Left,
                        Itemstacks = new ItemStack[] { activehotbarslot.Itemstack.Clone() }
                    };
                }
                else
                {
                    Item sawItem = world.GetItem(new AssetLocation("game:saw-copper"));
                    deconstructInteraction = new WorldInteraction[1];
                    deconstructInteraction[0] = new WorldInteraction
                    {
                        ActionLangCode = "requires-saw",
                        MouseButton = EnumMouseButton.Left,
                        Itemstacks = sawItem != null ? new ItemStack[] { new ItemStack(sawItem, 1) } : null
                    };
                }
                
                // The saw hint goes first so it appears ahead of the base interaction hints.
                return ints == null ? deconstructInteraction : deconstructInteraction.Concat(ints).ToArray();
            }
            
            return ints;
        }

        public override bool ReceiveDamage(DamageSource damageSource, float damage)
        {
            if (World.Side == EnumAppSide.Server && configDeconstructible)
            {
                string damageState = WatchedAttributes.GetString("damageState", "intact");
                float health = WatchedAttributes.GetFloat("health", 100f);
                float maxHealth = WatchedAttributes.GetFloat("maxhealth", 100f);

                // Apply damage
                float newHealth = health - damage;
                newHealth = Math.Max(0f, newHealth);
                float healthPercent = newHealth / maxHealth * 100f;

                WatchedAttributes.SetFloat("health", newHealth);
                WatchedAttributes.MarkAllDirty();

                // Update damage state based on health percentage
                if (healthPercent <= DAMAGED_THRESHOLD && damageState == "intact") {
                    damageState = "damaged";
                } else if (healthPercent > DAMAGED_THRESHOLD && damageState == "damaged") {
                    damageState = "intact";
                }
                WatchedAttributes.SetString("damageState", damageState);

                World.PlaySoundAt(
                    new AssetLocation("game:sounds/block/chop1"),
                    Pos.X, Pos.Y, Pos.Z, null,
                    false, 16f
                );

                // Fire turns the canoe into a burnt wreck
                if (damageSource.Type == EnumDamageType.Fire)
                {
                    Api.Logger.Notification($"[BarkCanoe] Canoe @ {Pos.X},{Pos.Y},{Pos.Z} is being burned by fire!");
                    canoeType = "burnt";
                }

                if (newHealth <= 0f)
                {
                    Die(EnumDespawnReason.Death, damageSource);
                }

                base.ReceiveDamage(damageSource, damage);
            }
            // Always reports the damage as handled, even on the client or for canoes that are not
            // deconstructible, where health is untouched.
            return true;
        }
        #endregion
        
        #region Pickup and Inventory
        bool tryPickup(EntityAgent byEntity, EnumInteractMode mode)
		{
			if (byEntity.Controls.Sneak)
			{
				ItemStack stack = new ItemStack(World.GetItem(Code), 1);
				if (!byEntity.TryGiveItemStack(stack))
				{
					World.SpawnItemEntity(stack, Pos.XYZ, null);
				}

				Api.World.Logger.Audit("{0} Picked up 1x{1} at {2}.",
					byEntity.GetName(),
					stack.Collectible.Code,
					Pos
				);

				// Marks a pickup. Die() then skips container extraction, but SpawnWreckBlock still
				// looks up an "intact" block variant.
				canoeType = "intact";
                
				Die(EnumDespawnReason.Death);
				return true;
			} else {
				return false;
			}
		}
		bool IsEmpty()
		{
            EntityBehaviorSeatable seatsBh = this.GetBehavior<EntityBehaviorSeatable>();

            var rideableAccessoryBh = this.GetBehavior<EntityBehaviorRideableAccessories>();
            // Empty means no seated passenger and no accessory items. A canoe with no rideable
            // accessories behavior counts as empty.
            return !seatsBh.AnyMounted() && (rideableAccessoryBh == null || rideableAccessoryBh.Inventory.Empty);
		}

        private void NotifyPassengers(string message)
        {
            var carrierBehavior = this.GetBehavior<EntityBehaviorCreatureCarrier>();
            if (carrierBehavior != null && World.Side == EnumAppSide.Server)
            {
                foreach (var seat in carrierBehavior.Seats)
                {
                    var passenger = seat.Passenger as EntityPlayer;
                    if (passenger != null)
                    {
                        var player = passenger.Player;
                        if (player != null)
                        {
                            (Api as ICoreServerAPI)?.SendMessage(
                                player, 0,
                                message,
                                EnumChatType.CommandSuccess
                            );
                        }
                    }
                }
            }
        }
        #endregion
        
        #region Destruction and Block Spawning

        public void SpawnWreckBlock()
        {
            
            // Extract variant from entity code
            string canoeVariant = "oak"; // default
            if (this.Code != null && this.Code.Path != null)
            {
                var parts = this.Code.Path.Split('-');
                if (parts.Length > 1)
                {
                    // Takes the last dash-separated segment, so "barkcanoe-oak" gives "oak". A
                    // path with no dash keeps the "oak" default.
                    canoeVariant = parts[parts.Length - 1]; // last element is the wood type
                }
            }
            
            // Calculate direction based on entity Yaw
            var randomYaw = this.Pos.Yaw;

            string direction = "north";
            // Yaw in radians is converted to degrees and wrapped into 0..360. For example -π/2
            // gives -90, which wraps to 270 and maps to "west".
            var yawDegrees = randomYaw * (180.0 / Math.PI) % 360.0;
            if (yawDegrees < 0) yawDegrees += 360.0;
            if (yawDegrees >= 45.0 && yawDegrees < 135.0) direction = "east";
            else if (yawDegrees >= 135.0 && yawDegrees < 225.0) direction = "south";
            else if (yawDegrees >= 225.0 && yawDegrees < 315.0) direction = "west";
            // north is the default

            // Build the block code based on damageState and variant and direction
            var blockCode = new AssetLocation(
                "barkcanoe",
                $"barkcanoe-{canoeType}-{canoeVariant}-{direction}"
            );
            
            Block? wreckBlock = Api.World.GetBlock(blockCode);
            if (wreckBlock == null) {
				Api.Logger.Warning($"[BarkCanoe] Could not find {blockCode}, trying generic fallback...");
                // Falls back to the oak, north-facing variant of the same state, so a missing wood
                // or direction still places a wreck.
                var fallback = new AssetLocation("barkcanoe", $"barkcanoe-{canoeType}-oak-north");
                wreckBlock = Api.World.GetBlock(fallback);
            }
			if (wreckBlock != null)
            {
                var blockPos = this.Pos.AsBlockPos;
                Api.World.BlockAccessor.SetBlock(wreckBlock.BlockId, blockPos);
                
                // Initialize block entity so it's ready to accept items immediately
                var blockEntity = Api.World.BlockAccessor.GetBlockEntity(blockPos);
                if (blockEntity != null)
                {
                    // Initialized straight away so containers placed next to it in the same tick
                    // find a working block entity.
                    blockEntity.Initialize(Api);
                }
                
                Api.World.BlockAccessor.MarkBlockDirty(blockPos);
            }
            else
            {
                Api.Logger.Warning($"[BarkCanoe] Could not find {wreckBlock}, unable to spawn.");
            }
        }

        private bool PlaceContainerAsBlockFromItemstack(ItemStack containerStack)
        {
            Api.Logger.Warning("[BarkCanoe] PlaceContainerAsBlockFromItemstack - start");
            if (containerStack == null || World.Side != EnumAppSide.Server) return false;

            try
            {
                // Convert item to block
                Block containerBlock = null;
                
                // Try to resolve as block directly
                if (containerStack.Collectible is Block blockForm)
                {
                    containerBlock = blockForm;
                }
                // Try to find block form by adding a side suffix to the code
                else if (containerStack.Collectible is Item)
                {
                    string path = containerStack.Collectible.Code.Path;
                    string[] possibleSuffixes = { "-north", "-east", "-south", "-west", "" };
                    
                    foreach (string suffix in possibleSuffixes)
                    {
                        containerBlock = World.GetBlock(new AssetLocation(containerStack.Collectible.Code.Domain, path + suffix));
                        if (containerBlock != null && containerBlock.Code.Path != "unknown") break;
                    }
                }

                if (containerBlock == null)
                {
                    Api.Logger.Warning("[BarkCanoe] Could not find block form for " + containerStack.GetName());
                    return false;
                }

                // Find nearby empty position
                BlockPos pos = Pos.AsBlockPos;
                BlockPos spawnPos = null; 

                // Check up to 3 blocks away for empty space
                for (int range = 1; range <= 3 && spawnPos == null; range++)
                {
                    for (int x = -range; x <= range && spawnPos == null; x++)
                    {
                        for (int z = -range; z <= range && spawnPos == null; z++)
                        {
                            // Skips the inner cells, so each range visits only the square ring at
                            // that distance. Range 1 tests 8 cells, range 2 tests 16.
                            if (Math.Abs(x) < range && Math.Abs(z) < range) continue;
                            
                            for (int y = -1; y <= 1; y++)
                            {
                                BlockPos testPos = pos.AddCopy(x, y, z);
                                Block block = World.BlockAccessor.GetBlock(testPos);
                                
                                // Can place on air or water, and must have solid block below
                                if (block.IsReplacableBy(containerBlock) || block.BlockMaterial == EnumBlockMaterial.Liquid)
                                {
                                    Block belowBlock = World.BlockAccessor.GetBlock(testPos.DownCopy());
                                    if (belowBlock != null && belowBlock.SideSolid[BlockFacing.UP.Index])
                                    {
                                        spawnPos = testPos;
                                        // This break leaves only the y loop. The outer loops stop
                                        // through their spawnPos == null conditions.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                if (spawnPos == null)
                {
                    // Fallback: place at boat position + offset
                    spawnPos = pos.AddCopy(1, 0, 0);
                }

                // Place the container block
                World.BlockAccessor.SetBlock(containerBlock.BlockId, spawnPos);
                
                // Get the placed block entity
                BlockEntity placedBE = World.BlockAccessor.GetBlockEntity(spawnPos);
                if (placedBE is BlockEntityContainer placedContainerBE && containerBlock is BlockContainer placedContainerBlock)
                {
                    // Get items from the container stack
                    ItemStack[] contents = placedContainerBlock.GetContents(World, containerStack);
                    
                    if (contents != null && contents.Length > 0)
                    {
                        // Restore all items to the new container's inventory
                        for (int i = 0; i < Math.Min(contents.Length, placedContainerBE.Inventory.Count); i++)
                        {
                            if (contents[i] != null)
                            {
                                placedContainerBE.Inventory[i].Itemstack = contents[i].Clone();
                            }
                        }
                        placedContainerBE.MarkDirty(true);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Api.Logger.Warning("[BarkCanoe] Error placing container: " + ex.Message);
                return false;
            }
        }

        protected virtual void SpawnFloatingSediment(IAsyncParticleManager manager)
		{
			var capi = Api as ICoreClientAPI;
			// Both branches of this conditional pick Pos.
			EntityPos epos = (capi.World.Player.Entity).EntityId == EntityId ? Pos : Pos;

			double netVelLength = SelectionBox.XSize * 0.75f;
			SplashParticleProps.BasePos.Set(epos.X - netVelLength / 2, epos.InternalY + 0, epos.Z - netVelLength / 2);
			SplashParticleProps.AddPos.Set(netVelLength, 0.5d, netVelLength);

			float speed = (float)epos.Motion.Length();

			SplashParticleProps.AddVelocity.Set((float)epos.Motion.X * 20, 0, (float)epos.Motion.Z * 20);
			float extraSplashParticlesMul = Properties.Attributes?["extraSplashParticlesMul"].AsFloat(1) ?? 1;
			// Works out to 1.5 × speed × the JSON multiplier. For example a speed of 0.2 with no
			// attribute gives a quantity of 0.3.
			SplashParticleProps.QuantityMul = 0.15f * speed * 5 * 2 * extraSplashParticlesMul;

			World.SpawnParticles(SplashParticleProps, null);

			SpawnWaterMovementParticles(Math.Max(Swimming? 0.04f : 0, speed * 5), 0, 0, 0);


			FloatingSedimentParticles sedimentProps = new FloatingSedimentParticles();
			sedimentProps.SedimentPos.Set((int)epos.X, (int)epos.InternalY - 1, (int)epos.Z);
			
			Block InBlock = World.BlockAccessor.GetBlock(Pos.AsBlockPos, BlockLayersAccess.Fluid);
			Block sedimentBlock = sedimentProps.SedimentBlock = World.BlockAccessor.GetBlock(sedimentProps.SedimentPos);
			if ((InBlock != null) && 
				(sedimentBlock.BlockMaterial == EnumBlockMaterial.Sand || 
				sedimentBlock.BlockMaterial == EnumBlockMaterial.Soil || 
				sedimentBlock.BlockMaterial == EnumBlockMaterial.Gravel))
			{
				sedimentProps.BasePos.Set(SplashParticleProps.BasePos);
				sedimentProps.AddPos.Set(SplashParticleProps.AddPos);
				sedimentProps.quantity = speed * 150f;
				sedimentProps.waterColor = InBlock.GetColor(capi, sedimentProps.SedimentPos);

				manager.Spawn(sedimentProps);

			}
		}

		public override void OnEntityDespawn(EntityDespawnData despawn)
		{
            if (Api.Side == EnumAppSide.Server) {
				// Spawn the wreck on death unless Die() already did
				if (!wreckAlreadySpawned && despawn?.Reason == EnumDespawnReason.Death)
				{
					SpawnWreckBlock(); // Spawn "wrecked" shell.
				}
			}
			
			base.OnEntityDespawn(despawn);
		}

		public override void Die(EnumDespawnReason reason = EnumDespawnReason.Death, DamageSource damageSource = null)
		{
			// Collect all container data before extraction
			var containersData = new List<ContainerData>();

			// EXTRACT CONTAINER CONTENTS BEFORE DROPPING BOAT ITEM
			if (Api.Side == EnumAppSide.Server && reason == EnumDespawnReason.Death && canoeType != "intact")
			{
				var accessoryBehavior = this.GetBehavior<EntityBehaviorRideableAccessories>();
				if (accessoryBehavior?.Inventory != null)
				{
					foreach (var slot in accessoryBehavior.Inventory)
					{
						if (slot.Empty || slot.Itemstack == null)
							continue;
							
						ItemStack stack = slot.Itemstack;
						string itemPath = stack.Collectible.Code.Path;
						
						// Check if this is a container with storage attributes
						bool isStorageContainer =
							itemPath.Contains("chest") ||
							itemPath.Contains("basket") ||
							itemPath.Contains("crate") ||
							itemPath.Contains("barrel") ||
							itemPath.Contains("storagevessel");

						string attributesKeys = string.Join(", ", stack.Attributes.Select(a => a.Key));
						var containerAttributes = stack.Attributes.GetTreeAttribute("inventory")
						                         ?? stack.Attributes.GetTreeAttribute("slots")
						                         ?? stack.Attributes.GetTreeAttribute("backpack");
						if (isStorageContainer)
						{
							var containerData = new ContainerData();
							
							// Determine variant from container code
							AssetLocation? containerCode = null;
							string variant = "north"; // faced default
							if (itemPath.Contains("-east")) variant = "east";
							else if (itemPath.Contains("-south")) variant = "south";
							else if (itemPath.Contains("-west")) variant = "west";
							
							// Map to proper block codes (use canoe type for barrels to match canoe state)
							if (itemPath.Contains("stationarybasket")) {
								containerCode = new AssetLocation("barkcanoe", $"stationarybasket-{variant}");
							} if (itemPath.Contains("chest")) {
								containerCode = new AssetLocation("barkcanoe", $"chest-{variant}");
							} if (itemPath.Contains("storagevessel")) {
								containerCode = new AssetLocation("barkcanoe", "storagevessel");
							} if (itemPath.Contains("crate")) {
								containerCode = new AssetLocation("barkcanoe", $"{itemPath}");
							}  if (itemPath.Contains("barrel")) {
								// Barrels take the canoe's state, such as barrel-burnt, so they
								// match the wreck.
								containerCode = new AssetLocation("barkcanoe", $"barrel-{canoeType}");
							}

							// Try to get variant block, fall back to stored block if not found
							var containerBlock = Api.World.GetBlock(containerCode);
							if (containerBlock == null) {
								Api.Logger.Warning($"[BarkCanoe] Canoe variant {containerCode} not found, using original");
								// A missing variant block falls back to the container's own code.
								// An item-only container then becomes a dropped item in the else
								// branch.
								containerBlock = Api.World.GetBlock(stack.Block?.Code ?? stack.Collectible.Code);
							}
							if (containerBlock != null) {
								containerData.ContainerBlock = containerBlock;
							
								if (containerAttributes != null)
								{
									var slotsAttr = containerAttributes.GetTreeAttribute("slots") ?? containerAttributes;
									
									foreach (var attr in slotsAttr)
									{
										var itemStack = slotsAttr.GetItemstack(attr.Key);
										// CRITICAL: Resolve item/block references after deserialization
										if (itemStack != null && itemStack.ResolveBlockOrItem(Api.World)) {
											containerData.Contents.Add(itemStack.Clone());
										}
									}
									containersData.Add(containerData);
									// Clear the container from boat's inventory to prevent double-drop
									slot.Itemstack = null;
									slot.MarkDirty();
								} else {
									containersData.Add(containerData);
									// Clear even empty containers
									slot.Itemstack = null;
									slot.MarkDirty();
								}
							}
							else
							{
								// No block form found - drop the container item instead
								Api.World.SpawnItemEntity(stack, Pos.XYZ.AddCopy(0, 1.0, 0));
							}
						}
						else
						{
							// Non-storage item (food, tools, etc.) - safe to drop in water
							Api.World.SpawnItemEntity(stack, Pos.XYZ.AddCopy(0, 1.0, 0));
						}
					}
				}
			}
			
			// Play death sound
			this.PlayEntitySound("death", null);
			
			// AUDIT LOGGING FOR DESTRUCTION
			var byPlayer = damageSource?.GetCauseEntity() as EntityPlayer;
			if (byPlayer != null)
			{
				Api.Logger.Audit("Player {0} Destroyed {1} at {2}",
					byPlayer.GetName(),
					this.Code,
					Pos.AsBlockPos);
			}
			
			// Manage the despawn state for expected mechanics and game save compatibility
			if (reason != EnumDespawnReason.Death) AllowDespawn = true;
			
			// CRITICAL: Spawn wreck block BEFORE calling base.Die() which sets Alive=false and dies the entity
			// After base.Die(), the entity is despawned and no longer accessible
			if (Api.Side == EnumAppSide.Server && reason == EnumDespawnReason.Death)
			{
				SpawnWreckBlock();
				
				// Spawn containers AFTER wreck block (so they're on top)
				if (containersData.Count > 0) {
					SpawnWreckBlockWithContainers(containersData);
				}
				
				wreckAlreadySpawned = true;
			}
			
			base.Die(reason, damageSource);
		}
		
		// Container data collected from the canoe's accessory inventory
		private class ContainerData
		{
			public Block ContainerBlock { get; set; }
			public List<ItemStack> Contents { get; set; } = new List<ItemStack>();
		}
		
		// Spawn multiple containers around the wreck block
		private void SpawnWreckBlockWithContainers(List<ContainerData> containers)
		{
			
			var wreckPos = Pos.AsBlockPos;
			
			// Define offsets for container placement (up, and around the canoe)
			var offsets = new[] {
				new Vec3i(0, 1, 0),    // Up
				new Vec3i(1, 0, 0),    // East
				new Vec3i(-1, 0, 0),   // West
				new Vec3i(0, 0, 1),    // South
				new Vec3i(0, 0, -1),   // North
				new Vec3i(1, 0, 1),    // SE
				new Vec3i(-1, 0, 1),   // SW
				new Vec3i(1, 0, -1),   // NE
				new Vec3i(-1, 0, -1)   // NW
			};
			
			// At most 9 containers get a position. Any further containers are skipped, and their
			// contents are neither placed nor dropped.
			for (int i = 0; i < containers.Count && i < offsets.Length; i++)
			{
				var containerData = containers[i];
				var pos = wreckPos.AddCopy(offsets[i]);
				
				var wreckBlock = Api.World.BlockAccessor.GetBlock(pos);
				
				// Only place if position is empty (Air or replaceable)
				if (wreckBlock.Id == 0 || wreckBlock.IsReplacableBy(containerData.ContainerBlock))
				{
					Api.Logger.Notification($"[DEBUG] Placing container block: {containerData.ContainerBlock.Code} at {pos}");
					Api.World.BlockAccessor.SetBlock(containerData.ContainerBlock.BlockId, pos);
					Api.World.BlockAccessor.MarkBlockDirty(pos);
					
					// Get the block entity at this position
					var blockEntity = Api.World.BlockAccessor.GetBlockEntity(pos);
					var containerBlockEntity = blockEntity as BlockEntityContainer;
					
					// ALWAYS set type attribute before attempting to populate
					if (containerBlockEntity != null)
					{
						int filled = 0;
						
						var tree = new TreeAttribute();
						blockEntity.ToTreeAttributes(tree);
						
						var oldType = tree.GetString("type", "normal");
						// Sets the type attribute of the block entity to the canoe state, such as
						// "burnt", through a save-and-load round trip of its tree.
						tree.SetString("type", canoeType); // Override type to match canoe state
						if (!tree.HasAttribute("lidState")) {
							tree.SetString("lidState", "open");
						}
						if (!tree.HasAttribute("side")) {
							tree.SetString("side", "east");
						}
						// Random rotation if none is set
						if (!tree.HasAttribute("rotateY"))
						{
							// Next(0, 361) gives 0..360 inclusive. Values under 45 and those of
							// 315 and up stay "north".
							var rnd = Api.World.Rand.Next(0, 361);
							var direction = "north";

							if (rnd >= 45 && rnd < 135) direction = "east";
							else if (rnd >= 135 && rnd < 225) direction = "south";
							else if (rnd >= 225 && rnd < 315) direction = "west";

							tree.SetString("side", direction);
							tree.SetInt("rotateY", rnd);
						}
						blockEntity.FromTreeAttributes(tree,Api.World);  
						blockEntity.MarkDirty(true , null);
						
						Api.World.BlockAccessor.MarkBlockDirty(pos);
						Api.World.BlockAccessor.TriggerNeighbourBlockUpdate(pos);
						// The block is exchanged with itself, which rebuilds the block entity. The
						// tree is therefore applied again to the new instance fetched below.
						Block exchangeBlock = Api.World.BlockAccessor.GetBlock(pos);
						Api.World.BlockAccessor.ExchangeBlock(exchangeBlock.Id, pos);
						blockEntity = Api.World.BlockAccessor.GetBlockEntity(pos);
						
						if (blockEntity != null)
						{
							blockEntity.FromTreeAttributes(tree, Api.World);
							blockEntity.MarkDirty(true); 
							
							Api.World.BlockAccessor.MarkBlockEntityDirty(pos);
							
							// Verify the block entity state after FromTreeAttributes
							var verifyTree = new TreeAttribute();
							blockEntity.ToTreeAttributes(verifyTree);
							var verifyType = verifyTree.GetString("type", "NONE");
						}

						// Now add the items
						foreach (var stack in containerData.Contents)
						{
							// Find first empty slot
							ItemSlot targetSlot = null;
							// Fills the first empty slot for each stack. When no slot is left, the
							// stack is dropped above the container instead.
							for (int slotIdx = 0; slotIdx < containerBlockEntity.Inventory.Count; slotIdx++)
							{
								var slot = containerBlockEntity.Inventory[slotIdx];
								if (slot.Empty)
								{
									targetSlot = slot;
									break;
								}
							}
							
							if (targetSlot != null)
							{
								targetSlot.Itemstack = stack;
								targetSlot.MarkDirty();
								filled++;
							}
							else
							{
								// Container full, drop the item so it's not lost
								Api.World.SpawnItemEntity(stack, pos.ToVec3d().AddCopy(0.5, 1, 0.5));
							}
						}
						
						containerBlockEntity.MarkDirty(true);
					}
					else
					{
						Api.Logger.Error("[BarkCanoe] Block entity is not a container! Type: " + (blockEntity?.GetType().Name ?? "null"));
						// Just drop the items directly
						foreach (var stack in containerData.Contents)
						{
							Api.World.SpawnItemEntity(stack, pos.ToVec3d().AddCopy(0.5, 1, 0.5));
						}
					}
				}
				else
				{
					Api.Logger.Warning($"[BarkCanoe] Position blocked by {wreckBlock.Code}, dropping container contents");
					// Drop the items anyway so they're not lost
					foreach (var stack in containerData.Contents)
					{
						Api.World.SpawnItemEntity(stack, wreckPos.ToVec3d().AddCopy(0.5, 1, 0.5));
					}
				}
			}
		}

        #endregion
    }
}
