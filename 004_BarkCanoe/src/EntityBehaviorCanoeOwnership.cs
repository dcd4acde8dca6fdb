using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace BarkCanoe
{
    /// <summary>
    /// Server + client synchronized entity behavior for Bark Canoe ownership tracking.
    /// Server stores attributes, client reads them for tooltips.
    /// Also remaps the left plaque's text faces to this canoe's writing surface texture.
    /// Also applies paddling speed effects of mounted passengers.
    ///
    /// CLIENT-SIDE BEHAVIOR (mounted):
    /// - Detects the local player's paddling direction
    /// - Network communicates it to server
    /// - Plays passenger paddling animations from server sync
    /// </summary>
    public class EntityBehaviorCanoeOwnership : EntityBehavior
    {
        // Client-side
        private ICoreClientAPI capi;
        private IClientNetworkChannel clientChannel;
        
        // Config (loaded once)
        private float baseSpeedMultiplier;
        private float passengerEffectMultiplier;
        protected string SurfaceName = "leftplaque";
        
        // Paddling detection
        private long tickCounter = 0;
        private long[] lastPassengerIds = new long[4]; // Track seat changes
        
        // Server attribute cache
        private string canoeOwnerUid = "";
        
        // Ownership assignment
        private long spawnTick = 0;
        private bool ownershipChecked = false;

        // Forward animation state
        private bool CanoeMounted = false;
        
        // Config options - loaded from JSON
        private bool configDeepWaterSpeedReduction = true;

        // Server-side: track paddling state changes
        private int lastPaddlingCount = 0;
        private float currentSpeedRatio = 1.0f;
        
        // Server-side: track per-passenger paddling directions (playerId -> direction)
        private Dictionary<long, string> passengerPaddlingStates = new Dictionary<long, string>();
        
        // Client-side cache for passenger paddling states
        private Dictionary<long, string> clientPaddlingStates = new Dictionary<long, string>();
        
        public EntityBehaviorCanoeOwnership(Entity entity) : base(entity)
        {
            // Initialize all seats to -1 (empty)
            for (int i = 0; i < lastPassengerIds.Length; i++)
            {
                lastPassengerIds[i] = -1;
            }

            // Read from entity properties at construction
            if (entity.WatchedAttributes != null)
            {
                // These are defaults before Initialize. The entity's properties override them
                // there when attributes exist.
                baseSpeedMultiplier = entity.WatchedAttributes.GetFloat("speedMultiplier", 1.0f);
                passengerEffectMultiplier = entity.WatchedAttributes.GetFloat("passengerEffect", 0.6f);
                CanoeMounted = entity.WatchedAttributes.GetBool("CanoeMounted", false);
            }
        }
        
        public override string PropertyName()
        {
            return "canoeownership";
        }

        public override void Initialize(EntityProperties properties, JsonObject attributes)
        {
            base.Initialize(properties, attributes);

            if (properties.Attributes != null)
            {
                baseSpeedMultiplier = properties.Attributes["speedMultiplier"].AsFloat(1.0f);
                passengerEffectMultiplier = properties.Attributes["passengerEffect"].AsFloat(0.6f);
                // CanoeMounted is read here but later only changed by mount state. Nothing else in
                // this file reads it.
                CanoeMounted = properties.Attributes["CanoeMounted"].AsBool(false);
                configDeepWaterSpeedReduction = properties.Attributes["deepWaterSpeedReduction"].AsBool(true);
            }
            
            // Client-side: keep the API and the paddling channel
            if (entity.Api.Side == Vintagestory.API.Common.EnumAppSide.Client)
            {
                capi = entity.Api as ICoreClientAPI;
                // The channel must already be registered on the client under this name, or sending
                // is skipped because the channel is null.
                clientChannel = capi.Network.GetChannel("barkcanoe_paddling");
            }
            
            LoadOwnership();
        }

        
        public void SetPassengerPaddling(long playerId, string direction)
        {
            if (direction == null)
            {
                passengerPaddlingStates.Remove(playerId);
            }
            else
            {
                // One entry per player id. A new direction replaces the old one, and null removes
                // the player.
                passengerPaddlingStates[playerId] = direction;
            }
        }
        
        private string? GetPassengerPaddling(long playerId)
        {
            if (passengerPaddlingStates.TryGetValue(playerId, out string direction))
            {
                return direction;
            }
            return null;
        }
        
        private void SendPaddlingToServer(string direction)
        {
            if (clientChannel == null) return;
            
            var player = capi.World.Player;
            if (player?.Entity == null) return;
            
            var msg = new PassengerPaddlingPacket
            {
                EntityId = entity.EntityId,
                PlayerId = player.Entity.EntityId,
                Direction = direction
            };
            clientChannel.SendPacket(msg);
        }
        
        public override void OnEntitySpawn()
        {
            base.OnEntitySpawn();
            
            if (entity.Api.Side == EnumAppSide.Server)
            {
                // Track spawn time for ownership timeout
                spawnTick = entity.World.ElapsedMilliseconds;
                
                string existingOwner = entity.WatchedAttributes.GetString("canoeOwnerUid", "");
                
                if (string.IsNullOrEmpty(existingOwner))
                {
                    ownershipChecked = false;
                }
                else
                {
                    ownershipChecked = true;
                }
            }
        }

        private void LoadOwnership()
        {
            if (entity.WatchedAttributes != null)
            {
                canoeOwnerUid = entity.WatchedAttributes.GetString("canoeOwnerUid", "");
            }
        }

        private void SetOwner(string ownerUid, string ownerName)
        {
            canoeOwnerUid = ownerUid;

            entity.WatchedAttributes.SetString("canoeOwnerUid", ownerUid);
            entity.WatchedAttributes.SetString("canoeOwnerName", ownerName);
            // MarkAllDirty resends every watched attribute, not just the two owner keys, so
            // clients receive the full attribute set.
            entity.WatchedAttributes.MarkAllDirty();
            
            // Update seat controls based on new owner
            UpdateSeatControls();
        }

        private bool IsOwner(EntityPlayer player)
        {
            // Server calls this with actual EntityPlayer, so PlayerUID is available
            string playerUid = player.PlayerUID;
            // An empty owner uid never matches, so an unowned canoe has no owner for this check.
            bool isOwner = !string.IsNullOrEmpty(canoeOwnerUid) && canoeOwnerUid == playerUid;
            return isOwner;
        }

        public override void OnGameTick(float deltaTime)
        {
            base.OnGameTick(deltaTime);
            
            // ─── CLIENT SIDE ───────────────────────────────────────────────────
            if (entity.Api.Side == EnumAppSide.Client)
            {
                HandleClientSidePassengerAnimation();
                return;
            }
            
            if (entity.Api.Side != EnumAppSide.Server) return;

            // ─── SERVER: OWNERSHIP INHERITANCE ────────────────────────────────
            long timeSinceSpawn = entity.World.ElapsedMilliseconds - spawnTick;
            // The 100 ms delay lets attributes loaded from save land before the check runs. If no
            // owner is found, ownershipChecked stays false and the check repeats every tick until
            // an owner exists.
            if (!ownershipChecked && timeSinceSpawn > 100)
            {
                if (!string.IsNullOrEmpty(canoeOwnerUid))
                {
                    // Re-read attributes
                    string attrUid = entity.WatchedAttributes.GetString("canoeOwnerUid", "");
                    // Nearest-player inheritance only runs when the cached uid is set but the
                    // attribute is empty. A canoe that was never owned waits for OnInteract or a
                    // seated player instead.
                    if (string.IsNullOrEmpty(attrUid))
                    {
                        // Cached ownership but no attribute — find nearest player
                        IPlayer[] nearbyPlayers = entity.World.GetPlayersAround(entity.Pos.XYZ, 10f, 10f);
                        if (nearbyPlayers != null && nearbyPlayers.Length > 0)
                        {
                            EntityPlayer closestPlayer = null;
                            double closestDist = double.MaxValue;
                            foreach (var p in nearbyPlayers)
                            {
                                var ep = p.Entity;
                                if (ep != null)
                                {
                                    double dist = ep.Pos.DistanceTo(entity.Pos);
                                    if (dist < closestDist)
                                    {
                                        closestDist = dist;
                                        closestPlayer = ep;
                                    }
                                }
                            }
                            
                            if (closestPlayer != null)
                            {
                                string uid = closestPlayer.PlayerUID;
                                string name = closestPlayer.GetName();
                                
                                SetOwner(uid, name);
                            }
                        }
                    }
                    // else: server already has ownership, nothing to do
                }
                // Only mark as checked if we actually have ownership or assigned it
                if (!string.IsNullOrEmpty(canoeOwnerUid))
                {
                    ownershipChecked = true;
                }
            }

            // ─── SERVER-SIDE SPEED MODIFICATION ──────────────────────────────
            tickCounter++;
            
            // Detect mount changes periodically
            if (tickCounter % 30 == 0)
            {
                CheckForMountChanges();
            }
            
            // ─── PER-PASSENGER PADDLING UPDATE ───────────────────────────────
            // Check if passengers are holding paddles and update the speed effect
            if (tickCounter % 15 == 0) // Check every 15 ticks
            {
                var carrier = entity.GetBehavior<EntityBehaviorCreatureCarrier>();
                if (carrier != null)
                {
                    // The controller is read by reflection on the name "Controller". If that
                    // property is missing or empty, UpdatePassengerPaddling never runs and the old
                    // counts are kept.
                    var controllerProperty = carrier.GetType().GetProperty("Controller");
                    var controllingEntity = controllerProperty?.GetValue(carrier) as Entity;
                    // Update per-passenger effects based on their own paddling state
                    if (controllingEntity != null)
                    {
                        UpdatePassengerPaddling();
                    }
                }
            }
            
            // Apply speed modification per-tick to horizontal motion
            ApplySpeedModification(deltaTime);
        }
        
        private void ApplySpeedModification(float deltaTime)
        {
            if (entity.Api.Side != EnumAppSide.Server) return;
            
            // Get the actual boat entity
            var boat = entity as EntityBoat;
            if (boat == null) return;

            // Get speed multiplier for normal motion override
            float speedMultiplier = GetCurrentSpeedMultiplier();

            // Always override VS built-in motion with speedMultiplier for ALL boats
            // regardless of whether deep water reduction is enabled.
            var pos = boat.Pos;
            double horizontalSpeed = Math.Sqrt(pos.Motion.X * pos.Motion.X + pos.Motion.Z * pos.Motion.Z);

            // The threshold skips scaling near-zero motion, so a canoe at rest is left untouched.
            if (horizontalSpeed < 0.0001) return; // No motion, nothing to override

            // Apply our speed multiplier to horizontal motion
            pos.Motion.X *= speedMultiplier;
            pos.Motion.Z *= speedMultiplier;
        }
        
        /// <summary>
        /// Get current speed multiplier including passenger effects
        /// </summary>
        private float GetCurrentSpeedMultiplier()
        {
            // Read passenger effect from entity attributes
            int helpingPassengers = entity.WatchedAttributes.GetInt("helpingPassengers", 0);
            int hinderingPassengers = entity.WatchedAttributes.GetInt("hinderingPassengers", 0);
            int netPassengerEffect = helpingPassengers - hinderingPassengers;
            
            // Speed = base + passengers * multiplier
            float baseSpeed = baseSpeedMultiplier;
            // This recomputes the same base plus effect sum as ApplySpeedBoost, with the same 30%
            // floor, so hindering passengers slow the canoe but never stop or reverse it.
            float passengerBoost = netPassengerEffect * passengerEffectMultiplier;
            float finalSpeed = Math.Max(baseSpeed + passengerBoost, baseSpeed * 0.3f);

            return finalSpeed;
        }

        private void CheckForMountChanges()
        {
            // Look for changes in mounted entities
            var carrier = entity.GetBehavior<EntityBehaviorCreatureCarrier>();
            if (carrier == null) return;
            
            // Get Seats array via reflection
            var seatsProperty = carrier.GetType().GetProperty("Seats");
            if (seatsProperty == null) return;
            
            var seatsArray = seatsProperty.GetValue(carrier) as Array;
            if (seatsArray == null) {
                return;
            }
            
            // Check each seat
            bool seatsChanged = false;
            // Only the first four seats are tracked, the size of lastPassengerIds, so a change in
            // a fifth seat or later never triggers UpdateSeatControls.
            for (int i = 0; i < seatsArray.Length && i < lastPassengerIds.Length; i++)
            {
                var seat = seatsArray.GetValue(i);
                if (seat == null) continue;
                
                // Get Passenger property from seat using reflection
                var passengerProperty = seat.GetType().GetProperty("Passenger");
                if (passengerProperty == null) continue;
                
                var passenger = passengerProperty.GetValue(seat) as Entity;
                // An empty seat is recorded as -1, matching the constructor's initial value, so at
                // start an empty seat is not counted as a change.
                long currentPassengerId = passenger?.EntityId ?? -1;
                
                if (currentPassengerId != lastPassengerIds[i])
                {
                    seatsChanged = true;
                    lastPassengerIds[i] = currentPassengerId;
                }
            }
            
            // If seats changed, update control permissions
            if (seatsChanged)
            {
                UpdateSeatControls();
            }
        }
        
        private void UpdateSeatControls()
        {
            var carrier = entity.GetBehavior<EntityBehaviorCreatureCarrier>();
            if (carrier == null) return;
            
            // Get Seats array via reflection
            var seatsProperty = carrier.GetType().GetProperty("Seats");
            if (seatsProperty == null) return;
            
            var seatsArray = seatsProperty.GetValue(carrier) as Array;
            if (seatsArray == null) return;
            
            // Clear mounted flag initially
            entity.WatchedAttributes.SetBool("CanoeMounted", false);
            CanoeMounted = false;
            

            // Read ownership from attributes
            string ownerUid = entity.WatchedAttributes.GetString("canoeOwnerUid", "");
            
            // Find the seated owner
            Entity ownerInSeat0 = null;
            EntityPlayer firstPlayer = null;
            
            // First pass: check if we have a specific owner set
            bool hasSpecificOwner = !string.IsNullOrEmpty(ownerUid);
            
            for (int i = 0; i < seatsArray.Length; i++)
            {
                var seat = seatsArray.GetValue(i);
                if (seat == null) continue;
                
                var passengerProperty = seat.GetType().GetProperty("Passenger");
                if (passengerProperty == null) continue;
                
                var passenger = passengerProperty.GetValue(seat) as Entity;
                if (passenger is EntityPlayer p)
                {
                    // Track first player for fallback
                    if (firstPlayer == null)
                    {
                        firstPlayer = p;
                    }
                    
                    // Only look for owner when we actually have owner data
                    if (hasSpecificOwner && p.PlayerUID == ownerUid)
                    {
                        ownerInSeat0 = passenger;
                        break;
                    }
                }
            }
            
            // If no owner data, assign first player as owner (server only!)
            if (!hasSpecificOwner && firstPlayer != null && entity.Api.Side == EnumAppSide.Server)
            {
                SetOwner(firstPlayer.PlayerUID, firstPlayer.GetName());
                ownerInSeat0 = firstPlayer;
                hasSpecificOwner = true;
            }
            
            // Modify seat properties to control who can control
            for (int i = 0; i < seatsArray.Length; i++)
            {
                var seat = seatsArray.GetValue(i);
                if (seat == null) continue;
                
                var seatType = seat.GetType();
                
                // Get Config property
                var configProperty = seatType.GetProperty("Config");
                if (configProperty != null)
                {
                    var config = configProperty.GetValue(seat);
                    if (config != null)
                    {
                        var configType = config.GetType();
                        var controllableField = configType.GetField("Controllable");
                        
                        if (controllableField != null)
                        {
                            // Check if this seat has the owner
                            var passengerProperty = seatType.GetProperty("Passenger");
                            var passenger = passengerProperty?.GetValue(seat) as Entity;
                            
                            // If we don't have a specific owner set, allow anyone
                            bool isOwner;
                            // Every branch assigns true, so every seat's Controllable is set to
                            // true whatever the owner state.
                            if (!hasSpecificOwner)
                            {
                                isOwner = true; // Allow any passenger to control
                            }
                            else if (passenger is EntityPlayer p)
                            {
                                isOwner = true;
                            }
                            else
                            {
                                isOwner = true; // Non-player passengers get control
                            }
                            
                            // Set controllable based on ownership
                            controllableField.SetValue(config, isOwner);
                        }
                    }
                }
            }
            
            // Set the controller to the owner
            var controllerProperty = carrier.GetType().GetProperty("Controller");
            if (controllerProperty != null && controllerProperty.CanWrite)
            {
                // The controller is only written when the property has a setter. A null value
                // clears control when the owner is not seated.
                controllerProperty.SetValue(carrier, ownerInSeat0);
            }
        }

        // ─── CLIENT-SIDE PASSENGER ANIMATION ──────────────────────────────────
        private void HandleClientSidePassengerAnimation()
        {
            if (capi == null) return;

            // Check if local player is mounted
            var player = capi.World.Player;

            if (player?.Entity == null) return;

            if (player.Entity.MountedOn == null)
            {

                return;
            }

            Entity mountVehicle = null;
            var bhMount = player.Entity.MountedOn.MountSupplier as EntityBehaviorCreatureCarrier;

            if (bhMount != null)
            {
                mountVehicle = bhMount.entity;
            }

            if (mountVehicle == null || mountVehicle.EntityId != entity.EntityId)
            {
                // Local player is mounted on a different entity - clear state
                entity.WatchedAttributes.SetBool("CanoeMounted", false);
                CanoeMounted = false;

                return;
            }

            // Get the carrier properly - access through entity's behaviors
            var carrier = entity.GetBehavior<EntityBehaviorCreatureCarrier>();
            if (carrier == null) return;

            // Set flag on watched attributes
            entity.WatchedAttributes.SetBool("CanoeMounted", true);
            CanoeMounted = true;

            // Check if local player is holding paddle
            var rightHandSlot = player.Entity.RightHandItemSlot;
            bool hasPaddlingTool = false;
            
            if (rightHandSlot != null && rightHandSlot.Itemstack != null)
            {
                string itemCode = rightHandSlot.Itemstack.Item?.Code?.Path ?? "";
                // "carvedoar" already contains "oar", so the third test never changes the result.
                // Any item path containing "oar" or "paddle" counts.
                if (itemCode.Contains("oar") || itemCode.Contains("paddle") || itemCode.Contains("carvedoar"))
                {
                    hasPaddlingTool = true;
                }
            }

            // If not holding paddle, clear server sync
            if (!hasPaddlingTool)
            {
                // Not holding a paddle sends null every tick, and holding one sends a packet every
                // tick. Nothing suppresses repeated values.
                SendPaddlingToServer(null);
            }
            else
            {
                // Get player controls (arrow key detection)
                var controls = player.Entity.Controls;
                string paddleDirection = null;

                // Simple paddle detection: check arrow keys and forward/backward controls
                float boatYaw = entity.Pos.Yaw;
                Vec3d paddleForward = new Vec3d();
                bool hasValidInput = false;

                // Check paddle direction from controls
                if (controls.Forward && !controls.Backward)
                {
                    hasValidInput = true;
                    paddleForward.X = -GameMath.Sin(player.Entity.Pos.Yaw);
                    paddleForward.Z = GameMath.Cos(player.Entity.Pos.Yaw);
                }
                else if (controls.Backward && !controls.Forward)
                {
                    hasValidInput = true;
                    paddleForward.X = GameMath.Sin(player.Entity.Pos.Yaw);
                    paddleForward.Z = -GameMath.Cos(player.Entity.Pos.Yaw);
                }
                else
                {
                    // Check arrow keys directly
                    var input = capi.Input;
                    // These are raw key-state indices into KeyboardKeyStateRaw. The code reads the
                    // first one as the left key and the second as the right key.
                    bool leftArrow = input.KeyboardKeyStateRaw[105];
                    bool rightArrow = input.KeyboardKeyStateRaw[101];

                    // The left key counts like forward and the right key like backward, both
                    // measured along the player's view yaw.
                    if (leftArrow && !rightArrow)
                    {
                        hasValidInput = true;
                        paddleForward.X = -GameMath.Sin(player.Entity.Pos.Yaw);
                        paddleForward.Z = GameMath.Cos(player.Entity.Pos.Yaw);
                    }
                    else if (rightArrow && !leftArrow)
                    {
                        hasValidInput = true;
                        paddleForward.X = GameMath.Sin(player.Entity.Pos.Yaw);
                        paddleForward.Z = -GameMath.Cos(player.Entity.Pos.Yaw);
                    }
                }

                // Simple direction calculation
                if (hasValidInput)
                {
                    Vec3d boatForward = new Vec3d(-GameMath.Sin(boatYaw), 0, GameMath.Cos(boatYaw));
                    double projection = paddleForward.X * boatForward.X + paddleForward.Z * boatForward.Z;

                    // The dead zone of ±0.1 on the dot product means that looking more than about
                    // 84° off the bow sends a null direction, which clears the server entry.
                    if (projection > 0.1)
                    {
                        paddleDirection = "forward";
                    }
                    else if (projection < -0.1)
                    {
                        paddleDirection = "backward";
                    }
                }

                // Send to server for sync
                SendPaddlingToServer(paddleDirection);
            }

            // Note: Other passengers update based on server sync, not hardcoded logic
        }
        
        /// <summary>
        /// Server-side: Update speed effects based on passengers' paddling states
        /// </summary>
        private void UpdatePassengerPaddling()
        {
            var carrier = entity.GetBehavior<EntityBehaviorCreatureCarrier>();
            if (carrier == null) return;
            
            var seatsProperty = carrier.GetType().GetProperty("Seats");
            if (seatsProperty == null) return;
            
            var seatsArray = seatsProperty.GetValue(carrier) as Array;
            if (seatsArray == null) return;

            // Get the current controller
            var controllerProperty = carrier.GetType().GetProperty("Controller");
            var currentController = controllerProperty?.GetValue(carrier) as Entity;
            
            if (currentController == null)
            {

                // Clear flag when no controller
                entity.WatchedAttributes.SetBool("CanoeMounted", false);
                CanoeMounted = false;

                // Apply default speed when no controller
                ApplySpeedBoost(0);
            }
            else
            {
                // Check each passenger's paddling state
                // RULE: Positive passenger paddling speeds UP, negative passenger paddling SLOWS DOWN
                var owner = (currentController as EntityPlayer);
                
                // First get the owner's paddling direction - this sets the movement direction
                int ownerPaddlingEffect = 0;
                if (owner != null)
                {
                    string ownerDirection = GetPassengerPaddling(owner.EntityId);
                    if (ownerDirection == "forward") ownerPaddlingEffect = 1;
                    else if (ownerDirection == "backward") ownerPaddlingEffect = -1;
                }
                
                // Now check passenger paddling
                int passengerNetDirection = 0; // Net effect of all passengers

                for (int i = 0; i < seatsArray.Length; i++)
                {
                    var seat = seatsArray.GetValue(i);
                    if (seat == null) continue;

                    var passengerProperty = seat.GetType().GetProperty("Passenger");
                    if (passengerProperty == null) continue;

                    var passenger = passengerProperty.GetValue(seat) as Entity;
                    var player = passenger as EntityPlayer;
                    
                    // The controller is skipped, so the owner's paddling only sets the sign
                    // through ownerPaddlingEffect and is never counted twice.
                    if (player != null)
                    {
                        // Skip the owner
                        if (player.EntityId == currentController.EntityId)
                            continue;
                        
                        // Check if this passenger is holding a paddle
                        bool hasPaddle = PlayerHasOarInHand(player);
                        if (!hasPaddle)
                            continue;
                        
                        // This passenger is holding a paddle - get their direction
                        string passengerDirection = GetPassengerPaddling(player.EntityId);
                        // A paddle holder with no synced direction has no effect, just like one
                        // not holding a paddle.
                        if (passengerDirection == null)
                            continue;
                        
                        if (passengerDirection == "forward")
                            passengerNetDirection++;
                        else if (passengerDirection == "backward")
                            passengerNetDirection--;
                    }
                }
                
                // Passenger direction relative to the owner's direction:
                // same direction helps, opposite direction hinders
                int combinedDirection = passengerNetDirection * ownerPaddlingEffect;
                
                // Only one of helping or hindering is ever non-zero, because both come from the
                // same signed value.
                int helping = Math.Max(0, combinedDirection);
                int hindering = Math.Max(0, -combinedDirection);
                int final = combinedDirection;

                entity.WatchedAttributes.SetInt("helpingPassengers", helping);
                entity.WatchedAttributes.SetInt("hinderingPassengers", hindering);
                // passengerEffect is written back so that the constructor's read of watched
                // attributes finds the configured value when the entity is rebuilt.
                entity.WatchedAttributes.SetFloat("passengerEffect", passengerEffectMultiplier);
                
                // Apply speed effect based on passengers
                ApplySpeedBoost(final);
                
                // Sync paddling states to all players
                BroadcastPaddlingStates();
            }
        }
        
        /// <summary>
        /// Check if a player has an oar/paddle in their hand
        /// </summary>
        private bool PlayerHasOarInHand(EntityPlayer player)
        {
            if (player?.RightHandItemSlot == null || player.RightHandItemSlot.Itemstack == null)
                return false;
            
            string itemCode = player.RightHandItemSlot.Itemstack.Item?.Code?.Path ?? "";
            bool hasOar = itemCode.Contains("oar") || itemCode.Contains("paddle") || itemCode.Contains("carvedoar");
            return hasOar;
        }
        
        /// <summary>
        /// Apply speed boost based on net passenger paddling effect
        /// </summary>
        private void ApplySpeedBoost(int netPaddlingEffect)
        {
            // Calculate new speed using the passenger effect multiplier
            float baseRatio = baseSpeedMultiplier;
            float passengerBoost = netPaddlingEffect * passengerEffectMultiplier;
            float newRatio = baseRatio + passengerBoost;
            
            // Cap the minimum speed at 30% of base to prevent complete stop
            float minSpeed = baseRatio * 0.3f;
            if (newRatio < minSpeed)
            {
                newRatio = minSpeed;
            }
            
            // Only a change in the net paddling count reaches the speed patch, so a change to
            // baseSpeedMultiplier or passengerEffectMultiplier alone is not pushed until the count
            // next changes. lastPaddlingCount starts at 0, so a first call with 0 sends nothing.
            if (Math.Abs(netPaddlingEffect - lastPaddlingCount) > 0)
            {
                // Speed changed - update multiplier
                float targetMultiplier = newRatio / baseSpeedMultiplier;
                BoatSpeedPatches.SetBoatSpeedMultiplier(entity.EntityId, targetMultiplier);
                lastPaddlingCount = netPaddlingEffect;
                currentSpeedRatio = targetMultiplier;
            }
        }

        /// <summary>
        /// Remaps the left plaque's text element faces to this canoe's writing surface texture.
        /// </summary>
        public override void OnTesselation(ref Shape entityShape, string shapePathForLogging, ref bool shapeIsCloned, ref string[] willDeleteElements)
        {
            base.OnTesselation(ref entityShape, shapePathForLogging, ref shapeIsCloned, ref willDeleteElements);

            if (entity.Api.Side == EnumAppSide.Client && capi != null)
            {
                // Clone the shape so we don't mutate the cached shared version
                if (!shapeIsCloned)
                {
                    entityShape = entityShape.Clone();
                }

                // The texture id includes the entity id, so each canoe points at its own writing
                // surface texture.
                string textureId = "writingsurface-" + SurfaceName + "-" + entity.EntityId;

                var element = entityShape.GetElementByName("PlaqueLeftFrontText", System.StringComparison.OrdinalIgnoreCase);
                if (element == null) return;

                var faces = element.FacesResolved;
                if (faces == null) return;

                foreach (var face in faces)
                {
                    if (face == null) continue;
                    face.Texture = textureId;
                }
            }

            // This is set on both sides, so later behaviors treat the shape as already cloned even
            // on the server, where no clone happened.
            shapeIsCloned = true;
        }

        // Server-side: claim unowned canoes when a player interacts
        public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode, ref EnumHandling handled)
        {
            base.OnInteract(byEntity, itemslot, hitPosition, mode, ref handled);

            if (entity.Api.Side == EnumAppSide.Client) return;
            if (mode != EnumInteractMode.Interact) return;

            var player = byEntity as EntityPlayer;
            if (player == null) return;

            // Interacting claims the canoe only while no owner is cached. An existing owner is
            // never replaced here.
            if (string.IsNullOrEmpty(canoeOwnerUid))
            {
                SetOwner(player.PlayerUID, player.GetName());
            }
        }

        private string GetOwnerName()
        {
            return entity.WatchedAttributes.GetString("canoeOwnerName", "");
        }

        public override void GetInfoText(StringBuilder infotext)
        {
            base.GetInfoText(infotext);
            
            // Show owner name if registered
            string ownerName = GetOwnerName();
            if (!string.IsNullOrEmpty(ownerName))
            {
                infotext.AppendLine($"Placed By: {ownerName}");
            }

            // Only show speed info to players mounted in this canoe
            var player = capi.World.Player;
            if (player?.Entity == null) return;
            
            bool amIDriver = false;
            var playerCarrier = player.Entity.MountedOn?.MountSupplier as EntityBehaviorCreatureCarrier;
            if (playerCarrier != null)
            {
                // Despite its name, this is true for any rider of this canoe, driver or passenger.
                amIDriver = playerCarrier.entity.EntityId == entity.EntityId;
            }
            
            // Show info for the driver OR if they're a passenger in the canoe
            if (!amIDriver)
            {
                // Not in this canoe at all - just show ownership (already shown above)
                return;
            }

            // Show speed info
            int helpingPassengers = entity.WatchedAttributes.GetInt("helpingPassengers", 0);
            int hinderingPassengers = entity.WatchedAttributes.GetInt("hinderingPassengers", 0);
            int netEffect = helpingPassengers - hinderingPassengers;
            
            // Calculate actual speed - single multiplier from paddle effect
            float totalSpeed = baseSpeedMultiplier + (netEffect * passengerEffectMultiplier);
            
            // ═══ Show actual boat velocity ═══
            double currentVelocity = (entity.Pos?.Motion?.Length() ?? 0);
            infotext.AppendLine($"Current Speed: {currentVelocity:F4} blocks/tick");
            
            // Color code based on final speed effect
            string speedColor = "white";
            string speedLabel = "Normal";
            
            // The checks run in order and later ones overwrite earlier ones. Example: base 1.0,
            // total 1.6 becomes "Fast>>", and total 0.4 becomes "Very Slow<<".
            if (totalSpeed > baseSpeedMultiplier)
            {
                speedColor = "lime";
                speedLabel = "Faster>";
            }
            if (totalSpeed >= (baseSpeedMultiplier + 0.5f))
            {
                speedColor = "lightgreen"; // Strong positive boost
                speedLabel = "Fast>>";
            }
            if (totalSpeed < baseSpeedMultiplier)
            {
                speedColor = "orange";
                speedLabel = "Slower<";
            }
            if (totalSpeed < (baseSpeedMultiplier - 0.5f))
            {
                speedColor = "red"; // Strong negative reduction
                speedLabel = "Very Slow<<";
            }
            
            string speedInfo = $"<font color=\"{speedColor}\">Multiplier: {totalSpeed:F1}x ({speedLabel})</font>";
            infotext.AppendLine($"{speedInfo}");
        }

        /// <summary>
        /// Send all player paddling directions to all clients
        /// Called by server whenever paddling state changes
        /// </summary>
        private void BroadcastPaddlingStates()
        {
            if (entity.Api.Side != EnumAppSide.Server) return;
            
            var serverApi = entity.Api as ICoreServerAPI;
            if (serverApi == null) return;
            
            var msg = new PassengerPaddlingSyncPacket();
            msg.EntityId = entity.EntityId;
            
            // Convert Dictionary to arrays
            var playerIds = new List<long>();
            var directions = new List<string>();
            
            // Entries are only removed when a client sends null, so a player who left the canoe
            // stays in the map and is still broadcast.
            foreach (var kvp in passengerPaddlingStates)
            {
                playerIds.Add(kvp.Key);
                directions.Add(kvp.Value ?? "");
            }
            
            // Empty arrays are sent instead of null, because protobuf-net may otherwise drop the
            // field. The receiver also treats null as empty.
            msg.PlayerIds = playerIds.Count > 0 ? playerIds.ToArray() : new long[0];
            msg.Directions = directions.Count > 0 ? directions.ToArray() : new string[0];
            
            // Broadcast to ALL clients
            var channel = serverApi.Network.GetChannel("barkcanoe_paddling");
            // The packet goes to every connected client, not just the riders. Each client matches
            // it by EntityId.
            channel.BroadcastPacket(msg);
        }
        
        /// <summary>
        /// Receive paddling states from server (called by server packet handler)
        /// </summary>
        public void ReceivePaddlingSyncFromServer(PassengerPaddlingSyncPacket packet)
        {
            if (capi == null) return;
            
            // Clear and update with received states
            clientPaddlingStates.Clear();
            
            if (packet.PlayerIds == null || packet.Directions == null)
            {
                // Handle null arrays as empty - trigger animation update to stop all
                UpdatePassengerAnimations();
                return;
            }
            
            // Only index pairs present in both arrays are read, so a length mismatch drops the
            // extra entries. Empty directions are skipped, so those players stop animating.
            for (int i = 0; i < packet.PlayerIds.Length && i < packet.Directions.Length; i++)
            {
                if (!string.IsNullOrEmpty(packet.Directions[i]))
                {
                    clientPaddlingStates[packet.PlayerIds[i]] = packet.Directions[i];
                }
            }
            // Update animations based on new states
            UpdatePassengerAnimations();
        }
        
        /// <summary>
        /// Update passenger animations based on current paddling states
        /// </summary>
        private void UpdatePassengerAnimations()
        {
            if (capi == null) return;
            
            var carrier = entity.GetBehavior<EntityBehaviorCreatureCarrier>();
            if (carrier == null) return;
            
            var seatsProperty = carrier.GetType().GetProperty("Seats");
            if (seatsProperty == null) return;
            
            var seatsArray = seatsProperty.GetValue(carrier) as Array;
            if (seatsArray == null) return;
            
            for (int i = 0; i < seatsArray.Length; i++)
            {
                var seat = seatsArray.GetValue(i);
                if (seat == null) continue;
                
                var passengerProperty = seat.GetType().GetProperty("Passenger");
                if (passengerProperty == null) continue;
                
                var passenger = passengerProperty.GetValue(seat) as EntityPlayer;
                if (passenger == null) continue;
                
                // Apply animation based on client-side cached paddling state
                if (clientPaddlingStates.TryGetValue(passenger.EntityId, out string paddleDirection))
                {
                    if (paddleDirection == "forward")
                    {
                        passenger.AnimManager?.StopAnimation("barkcanoeBackward");
                        passenger.AnimManager?.StartAnimation("barkcanoeForward");
                    }
                    else if (paddleDirection == "backward")
                    {
                        passenger.AnimManager?.StopAnimation("barkcanoeForward");
                        passenger.AnimManager?.StartAnimation("barkcanoeBackward");
                    }
                }
                else
                {
                    // No data - stop all animations
                    passenger.AnimManager?.StopAnimation("barkcanoeForward");
                    passenger.AnimManager?.StopAnimation("barkcanoeBackward");
                }
            }
        }
    }
}
