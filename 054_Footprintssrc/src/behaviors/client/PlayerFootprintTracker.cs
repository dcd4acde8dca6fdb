/*
 * Makes player entities leave footprints on the client. After a two-second delay it subscribes to
 * entity spawn, load and despawn events, hooks footstep and impact handlers onto each player
 * entity once per PlayerUID, and starts the LOD processing and a stats-logging tick. A footstep
 * event places one print, and a landing impact places one or two depending on fall speed and
 * motion. Each placed print flips the one leftNext flag, which every tracked player shares, so
 * left and right alternate. Dispose undoes the subscriptions and stops processing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Footprints.src.managers;
using Footprints.src.managers.rendering;
using Footprints.src.utils;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Footprints.src.behaviors.client;

public class PlayerFootprintTracker {
    private readonly ICoreClientAPI capi;

    private readonly FootprintRenderer renderer;
    private bool leftNext;
    public bool AffectPlayer = true;
    public PlayerFootprintTracker(ICoreClientAPI capi, FootprintRenderer renderer) {
        this.capi = capi;
        this.renderer = renderer;
        if (capi.Side.IsClient()) {
            // The subscriptions, the first attachments and the LOD start all run inside this
            // delayed callback. Until it fires, no player is tracked and tickListenerId stays 0.
            capi.Event.RegisterCallback(dt => {        
                // 1) Catch every entity spawn (initial login & respawn)
                capi.Event.OnEntitySpawn              += OnEntitySpawn;

                // 2) Catch entities coming into your client’s view/load
                capi.Event.OnEntityLoaded             += OnEntityLoaded;

                // 3) When an entity truly despawns (e.g. death, disconnect)
                capi.Event.OnEntityDespawn            += OnEntityDespawn;

                // The local player may also be listed in AllPlayers. The PlayerUID set makes the
                // second attach return early.
                TryAttachToPlayer(capi.World.Player?.Entity);

                foreach (var player in capi.World.AllPlayers) {
                    TryAttachToPlayer(player.Entity);
                }
                lodManager.StartFootprintProcessing(capi.World.Player?.Entity, renderer);
                // Logs LOD statistics about once a second. The id is kept so Dispose can
                // unregister the listener.
                tickListenerId = capi.Event.RegisterGameTickListener((float dt) => {
                    lodManager.statsLogger.TryLog();
                }, 1010);

            }, 2000); // Two second delay
        }

    }
    // Every spawn (new or respawn)
    private void OnEntitySpawn(Vintagestory.API.Common.Entities.Entity entity)
    {
        // Non-player entities become null through the cast and are ignored by the null check.
        TryAttachToPlayer(entity as EntityPlayer);
    }

    // Client only — entity arrives in the client’s load distance
    private void OnEntityLoaded(Vintagestory.API.Common.Entities.Entity entity)
    {
        TryAttachToPlayer(entity as EntityPlayer);
    }

    // Client only — entity has now truly been removed
    private void OnEntityDespawn(
        Vintagestory.API.Common.Entities.Entity entity,
        EntityDespawnData reasonData)
    {
        // Every despawn reason detaches, so the entity is attached again when it spawns or loads anew.
        if (entity is EntityPlayer ep)
            TryDetachFromPlayer(ep);
    }

    // Keeps track of which UIDs you’ve already attached to
    private readonly HashSet<string> attachedPlayers = new();
    /// <summary>
    /// Keeps the exact delegate instances that were subscribed. A fresh lambda is a different
    /// delegate, so only these stored instances can be unsubscribed with -=.
    /// </summary>
    private readonly Dictionary<string, (EntityPlayer Entity, Action Step, Action<double> Impact)> attachedHandlers = new();
    /// <summary>
    /// Stays 0 until the delayed callback registers the tick listener, and Dispose checks for that.
    /// </summary>
    private long tickListenerId;
    private readonly LODManager lodManager = new LODManager();
    private void TryAttachToPlayer(EntityPlayer ep)
    {
        if (ep == null) return;
        // HashSet.Add returns false if it was already there
        if (!attachedPlayers.Add(ep.PlayerUID)) return;

        Action step = () => OnFootStep(ep);
        Action<double> impact = (velocity) => _OnImpact(velocity, ep);
        attachedHandlers[ep.PlayerUID] = (ep, step, impact);

        // 1) footstep handler
        ep.OnFootStep += step;

        // 2) impact handler
        ep.OnImpact += impact;
    }

    private void TryDetachFromPlayer(EntityPlayer ep)
    {
        if (ep == null) return;
        // HashSet.Remove returns false if wasn’t tracked
        if (!attachedPlayers.Remove(ep.PlayerUID)) return;

        // The delegates stored in TryAttachToPlayer are removed from the entity they were added to.
        if (!attachedHandlers.Remove(ep.PlayerUID, out var handlers)) return;
        handlers.Entity.OnFootStep -= handlers.Step;
        handlers.Entity.OnImpact   -= handlers.Impact;
    }


    /// <summary>
    /// Only negative velocities are handled, and they are flipped to a positive speed. For example,
    /// -0.13 becomes 0.13, which is in the middle band. There a player moving with both Motion.X
    /// and Motion.Z above 0.0002 leaves a single print, and any other player leaves a pair. Speeds
    /// of 0.111 or less leave nothing, and speeds above 0.15 always leave a pair.
    /// </summary>
    private void _OnImpact(double velocity, EntityPlayer player) {
        if (velocity >= 0) return;
        velocity *= -1;
        if (velocity > 0.15) {
            OnFootStep(player, true);
        } else if (velocity > 0.111) {
            if (player.Pos.Motion.X > 0.0002 && player.Pos.Motion.Z > 0.0002) {
                OnFootStep(player, false);
            } else {
                OnFootStep(player, true);
            }
        }
    }

    const float StepOffset = 0.15f;
    /// <summary>
    /// Handle footstep logic and returns the <see cref="Vec3f"/> of the last added footprint
    /// </summary>
    private Vec3f OnFootStep(EntityPlayer eplr, bool dual = false) {
        // ---------------- ADD FOOTPRINT --------
        EntityPlayer player = eplr!;
        // Returns null without touching leftNext when effects are off, the player is dead or
        // airborne, or the player is sneaking while sneaking prints are disabled.
        if (!AffectPlayer || !Core.ConfigClient.FootprintEffect || !Core.ConfigClient.TogglePlayers || player == null ||
            !player.Alive || renderer == null || !player.OnGround ||
            (player.Controls.Sneak && !Core.ConfigClient.ToggleWhenSneaking)) {
            return null;
        }

        const float stepOffset = StepOffset;
        Vec3d currentPosition = player.Pos.XYZ.Clone();
        float yaw = player.Pos.Yaw;
        // The renderer receives the heading in degrees, while the yaw in radians is still used for
        // the sideways offset.
        float yawDeg = yaw * GameMath.RAD2DEG;
        Vec3f last = null;

        // 2) Handle both logic for dual (accounting for running and etc...)
        int iterations = dual ? 2 : 1;
        // Snapshot taken before the loop toggles leftNext. The second print of a pair then takes
        // the opposite side of the first.
        var currentLeftNext = leftNext;
        Vec3f? prevPos = null;
        Vec3f currPos = null;
        var texture = Footprints.src.managers.rendering.TexturesManager.GetPlayerTexture();
        
        for (int i = 0; i < iterations; i++) {

            bool currStepLeft = i == 0 ? currentLeftNext : !currentLeftNext;
            var stepOffset2 = stepOffset;
            if (i == 1) {
                var textureVariationIndex = Footprints.src.managers.rendering.UVCoordStorage.GetInitTextureIndex(texture,Core.ConfigClient.LowResolution);
                currPos = components.Footprints.Footprint.GetGroundedPos(currentPosition, yaw, stepOffset, leftNext, texture, textureVariationIndex);
                // If the second grounded position lies within about 0.14 blocks of the first
                // (squared distance 0.02), the two prints would overlap. The side is flipped and
                // the position is pushed sideways along yaw + π/2. At yaw 0 that angle is π/2, so
                // X grows by 0.15 and Z barely changes.
                if (prevPos != null && currPos != null && prevPos!.DistanceSq(currPos.X, currPos.Y, currPos.Z) < 0.02) {
                    stepOffset2 = stepOffset * 1;
                    currStepLeft = !currStepLeft;
                    var angle = yaw + (float)(Math.PI / 2);
                    // Cloned so currentPosition stays the unshifted base.
                    Vec3d offsetPosition = currentPosition.Clone();
                    offsetPosition.X += stepOffset2 * (float)Math.Sin(angle);
                    offsetPosition.Z += stepOffset2 * (float)Math.Cos(angle);
                    currPos = components.Footprints.Footprint.GetGroundedPos(offsetPosition, yaw, stepOffset, leftNext, texture, textureVariationIndex);
                }
                last = renderer.AddFootprint(player, currPos, yawDeg, true, currStepLeft, 1f, texture, textureVariationIndex);
            }
            else {
                var textureVariationIndex = Footprints.src.managers.rendering.UVCoordStorage.GetInitTextureIndex(texture,Core.ConfigClient.LowResolution);
                prevPos = components.Footprints.Footprint.GetGroundedPos(currentPosition, yaw, stepOffset, leftNext, texture, textureVariationIndex);
                last = renderer.AddFootprint(player, prevPos, yawDeg, true, currStepLeft, 1f, texture, textureVariationIndex);
            }
            // Sides alternate only when the renderer actually placed a footprint.
            if (last != null) { leftNext = !leftNext; }
        }
        return last;
        // ---------------- END -----------------
    }
    
    public void Dispose() {
        // Exceptions while unhooking one player are swallowed, so the remaining players and the
        // event unsubscriptions below still run.
        foreach (var uid in attachedPlayers)
        {
            try
            {
                if (attachedHandlers.TryGetValue(uid, out var handlers))
                {
                    handlers.Entity.OnFootStep -= handlers.Step;
                    handlers.Entity.OnImpact   -= handlers.Impact;
                }
            }
            catch (Exception)
            {
                // Ignore exceptions during dispose
            }
        }
        capi.Event.OnEntitySpawn   -= OnEntitySpawn;
        capi.Event.OnEntityLoaded  -= OnEntityLoaded;
        capi.Event.OnEntityDespawn -= OnEntityDespawn;
        if (tickListenerId != 0) capi.Event.UnregisterGameTickListener(tickListenerId);
        lodManager.StopFootprintProcessing();
    }
}
