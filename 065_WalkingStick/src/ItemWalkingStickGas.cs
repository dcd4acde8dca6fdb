/*
 * Runs a held gas-light walking stick on the client. Holding it places a base point light at 85%
 * of the player's eye height. Right-clicking with it in the right hand amplifies the light until
 * up to 20 seconds of charge run out, and the stick must then refill completely before it can be
 * amplified again. Charge, cooldown, light and sound are fields on this Item object rather than on
 * the ItemStack, and a 50 ms tick listener drains or refills the charge. OnBeforeRender moves the
 * light each frame and picks one of four preloaded meshes by charge tier. On the server, the
 * interact events only relay start and stop packets, which other clients turn into entries in a
 * static table of lights that follow the user.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace WalkingStick;

/// <summary>
/// Sent by the server to other clients when a player starts amplifying; EntityId is the entity
/// whose light they should show.
/// </summary>
[ProtoContract]
public class GasLightStartPacket
{
    [ProtoMember(1)] public long EntityId;
}

/// <summary>
/// Tells other clients to remove the light they hold for EntityId.
/// </summary>
[ProtoContract]
public class GasLightStopPacket
{
    [ProtoMember(1)] public long EntityId;
}

public class ItemWalkingStickGas : Item
{
    // -------------------------------------------------------------------------
    // Mesh tier loading
    // -------------------------------------------------------------------------

    private static readonly string[] ShapePaths = new string[]
    {
        "walkingstick:shapes/tool/walkingsticks/walkingstick-gas-0-3", // [0] empty
        "walkingstick:shapes/tool/walkingsticks/walkingstick-gas-1-3", // [1] low
        "walkingstick:shapes/tool/walkingsticks/walkingstick-gas-2-3", // [2] medium
        "walkingstick:shapes/tool/walkingsticks/walkingstick-gas-3-3", // [3] full
    };

    private ICoreClientAPI capi;
    /// <summary>
    /// One uploaded mesh per ShapePaths entry, at the same index as the charge tier; a slot stays
    /// null when its shape fails to load, and rendering then keeps the default model.
    /// </summary>
    private MultiTextureMeshRef[] tierMeshRefs = null;
    /// <summary>
    /// -1 means no tier has been chosen; it is reset whenever the stick leaves both hands.
    /// </summary>
    private int currentShapeTier = -1;
    /// <summary>
    /// Set after the first load attempt even if some shapes failed, so LoadTierMeshes does not
    /// retry them until OnUnloaded clears it.
    /// </summary>
    private bool meshesLoaded = false;

    // True = amplified (button held, charge draining)
    // Charge lasts 20 seconds total, then goes on 20 second cooldown
    private float chargeRemaining = 20f; // seconds of light remaining this activation
    /// <summary>
    /// Set only when charge hits zero while amplified, and cleared only once charge is back at
    /// MaxChargeSeconds, so a partly refilled stick still cannot be amplified.
    /// </summary>
    private bool isRecharging = false;   // true = on cooldown, draining disabled
    /// <summary>
    /// Only the local player's right-click sets this; the tick drains charge only while it is true.
    /// </summary>
    private bool isAmplified = false;
    private long tickListenerId;
    /// <summary>
    /// Guards EnsureTick so at most one listener is registered at a time; tickListenerId is
    /// meaningful only while this is true.
    /// </summary>
    private bool tickRegistered = false;
    private float lightBroadcastRange = 64f;

    /// <summary>
    /// Handle of the current activation sound; StopSound clears it, including before a fade, so a
    /// fading sound is no longer referenced here.
    /// </summary>
    private ILoadedSound activeSound = null;
    private const float SoundFadeOutSeconds = 0.45f;

    private static readonly Vec3f BaseLightColor = new Vec3f(0.55f, 0.85f, 1.0f);
    private static readonly Vec3f AmplifiedLightColor = new Vec3f(19.5f, 26f, 32.5f);
    /// <summary>
    /// The local player's own light, or null when none is shown; lights for other players live in
    /// otherPlayerLights instead.
    /// </summary>
    private IPointLight activeLight;

    /// <summary>
    /// Pos is get-only but its Vec3d is mutable, so the light is moved in place with Pos.Set; Color
    /// cannot change, so UpdateLightColor replaces the whole light object.
    /// </summary>
    private sealed class PlayerPointLight : IPointLight
    {
        public Vec3f Color { get; }
        public Vec3d Pos { get; }

        public PlayerPointLight(Vec3d pos, Vec3f color)
        {
            Pos = pos;
            Color = color;
        }
    }

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        if (api.Side == EnumAppSide.Client)
        {
            capi = api as ICoreClientAPI;
            LoadTierMeshes();

            // Packet handlers are static and registered only once per client channel, so a world
            // joined after leaving another gets them on its new channel; if the channel is not
            // available yet, this is tried again on the next load.
            if (handlersChannel != WalkingStick.GasClientChannel)
            {
                // The static packet handlers cannot reach the instance capi, so they use this
                // copy.
                staticCapi = capi;
                var channel = WalkingStick.GasClientChannel;
                if (channel != null)
                {
                    channel.SetMessageHandler<GasLightStartPacket>(OnGasLightStartReceived);
                    channel.SetMessageHandler<GasLightStopPacket>(OnGasLightStopReceived);
                    handlersChannel = channel;
                }
            }
        }
    }

    /// <summary>
    /// Releases what the client created: its own light, the sound (stopped at once), the tick
    /// listener, the uploaded meshes and every other player's light. Clearing meshesLoaded lets a
    /// later OnLoaded upload the meshes again.
    /// </summary>
    public override void OnUnloaded(ICoreAPI api)
    {
        base.OnUnloaded(api);
        RemoveLight();
        StopSound(immediate: true);
        UnregisterTick();
        if (tierMeshRefs != null)
        {
            for (int idx = 0; idx < tierMeshRefs.Length; idx++)
            {
                tierMeshRefs[idx]?.Dispose();
                tierMeshRefs[idx] = null;
            }
            meshesLoaded = false;
        }

        if (staticCapi != null)
        {
            // Each follow listener finds its entry gone on its next tick and unregisters itself.
            foreach (var kvp in otherPlayerLights)
            {
                staticCapi.Render.RemovePointLight(kvp.Value);
            }
            otherPlayerLights.Clear();
        }
    }

    // -------------------------------------------------------------------------
    // Multiplayer light sync
    // -------------------------------------------------------------------------

    private static Dictionary<long, IPointLight> otherPlayerLights = new Dictionary<long, IPointLight>();
    /// <summary>
    /// The channel the handlers were last bound to; OnLoaded compares it with the current channel
    /// to decide whether to bind them again.
    /// </summary>
    private static IClientNetworkChannel handlersChannel;

    private static ICoreClientAPI staticCapi;

    /// <summary>
    /// Adds an amplified light for another player and starts a 50 ms listener that keeps the light
    /// at that player's position. Ids this client has no entity for are ignored.
    /// </summary>
    private static void OnGasLightStartReceived(GasLightStartPacket packet)
    {
        if (staticCapi == null) return;
        var entity = staticCapi.World.GetEntityById(packet.EntityId);
        if (entity == null) return;

        // A repeated start packet for the same entity replaces its light instead of leaving the
        // old one in the renderer.
        RemoveOtherPlayerLight(packet.EntityId);

        // Same height rule as GetLightYOffset, written out here because that helper takes an
        // EntityAgent.
        double yOffset = entity.Pos.Y + entity.LocalEyePos.Y * 0.85;
        IPointLight light = new PointLight
        {
            Color = AmplifiedLightColor,
            Pos = new Vec3d(entity.Pos.X, yOffset, entity.Pos.Z)
        };
        staticCapi.Render.AddPointLight(light);
        otherPlayerLights[packet.EntityId] = light;

        // The follow listener unregisters itself once its light is removed or replaced.
        long followListenerId = 0;
        followListenerId = staticCapi.Event.RegisterGameTickListener((dt) =>
        {
            // Compared by reference: a newer light for the same entity, or removal by a stop
            // packet, ends this older listener.
            if (!otherPlayerLights.TryGetValue(packet.EntityId, out var current) || current != light)
            {
                staticCapi.Event.UnregisterGameTickListener(followListenerId);
                return;
            }
            var e = staticCapi.World.GetEntityById(packet.EntityId);
            if (e == null)
            {
                // With the entity gone, the light is removed; on the next tick the lookup fails
                // and the listener unregisters.
                RemoveOtherPlayerLight(packet.EntityId);
                return;
            }
            var ppl = otherPlayerLights[packet.EntityId];
            double offset = e.Pos.Y + e.LocalEyePos.Y * 0.85;
            ((PointLight)ppl).UpdatePosition(new Vec3d(e.Pos.X, offset, e.Pos.Z));
        }, 50);
    }

    private static void OnGasLightStopReceived(GasLightStopPacket packet)
    {
        RemoveOtherPlayerLight(packet.EntityId);
    }

    /// <summary>
    /// Has no effect for ids without a light, so a stop packet for a player whose start never
    /// arrived changes nothing.
    /// </summary>
    private static void RemoveOtherPlayerLight(long entityId)
    {
        if (otherPlayerLights.TryGetValue(entityId, out var light))
        {
            staticCapi?.Render.RemovePointLight(light);
            otherPlayerLights.Remove(entityId);
        }
    }

    /// <summary>
    /// Server side only: if the server API or the channel is null, nothing is sent.
    /// </summary>
    private void BroadcastToOtherPlayers<T>(EntityAgent byEntity, T packet)
    {
        var sapi = api as ICoreServerAPI;
        if (sapi == null) return;
        var channel = WalkingStick.GasServerChannel;
        if (channel == null) return;

        // Start packets go only to other players within lightBroadcastRange (64 blocks) of the
        // user, stop packets go to all of them; the user is skipped, since their own light is
        // handled locally.
        var sender = (byEntity as EntityPlayer)?.Player as IServerPlayer;
        foreach (var p in sapi.World.AllOnlinePlayers)
        {
            var sp = p as IServerPlayer;
            if (sp == null) continue;
            if (sender != null && sp.PlayerUID == sender.PlayerUID) continue;
            if (sp.Entity == null) continue;
            // Measured from the receiving player's entity to the user's position.
            double dist = sp.Entity.Pos.DistanceTo(byEntity.Pos.XYZ);
            if (packet is GasLightStartPacket && dist > lightBroadcastRange) continue;
            channel.SendPacket(packet, sp);
        }
    }

    /// <summary>
    /// Tesselates each shape path against this item and uploads the result; a shape that cannot be
    /// found is logged and leaves its slot null.
    /// </summary>
    private void LoadTierMeshes()
    {
        if (meshesLoaded || capi == null) return;
        tierMeshRefs = new MultiTextureMeshRef[ShapePaths.Length];
        for (int i = 0; i < ShapePaths.Length; i++)
        {
            var loc = new AssetLocation(ShapePaths[i]);
            var shape = Vintagestory.API.Common.Shape.TryGet(capi, loc.WithPathAppendixOnce(".json"));
            if (shape == null)
            {
                capi.Logger.Warning("[WalkingStick] Could not load shape: " + ShapePaths[i]);
                continue;
            }
            capi.Tesselator.TesselateShape(this, shape, out var meshData);
            if (meshData != null)
                tierMeshRefs[i] = capi.Render.UploadMultiTextureMesh(meshData);
        }
        meshesLoaded = true;
    }

    /// <summary>
    /// Maps charge to a ShapePaths index in thirds. Example: 20 s gives 1.0 and tier 3, 7 s gives
    /// 0.35 and tier 2, 6 s gives 0.3 and tier 1, and 0 s gives tier 0.
    /// </summary>
    private int GetChargeTier()
    {
        float fraction = chargeRemaining / MaxChargeSeconds;
        if (fraction <= 0f) return 0;
        if (fraction <= 0.333f) return 1;
        if (fraction <= 0.666f) return 2;
        return 3;
    }

    /// <summary>
    /// OnGameTick refills at MaxChargeSeconds / CooldownSeconds, which is one charge-second per
    /// second with these values, so an empty stick takes 20 s to refill.
    /// </summary>
    private const float MaxChargeSeconds = 20f;
    private const float CooldownSeconds = 20f;
    /// <summary>
    /// Blinking starts once amplified charge is at or below BlinkStartSeconds, and the mesh
    /// alternates every BlinkIntervalSeconds.
    /// </summary>
    private const float BlinkStartSeconds = 5f;
    private const float BlinkIntervalSeconds = 0.35f;

    // -------------------------------------------------------------------------
    // Held events — client only
    // -------------------------------------------------------------------------

    public override void OnHeldIdle(ItemSlot slot, EntityAgent byEntity)
    {
        // Acts only for the local player: it keeps the base light while the stick is in either
        // hand and restarts the tick when charge is below full. OnGameTick stops again at once
        // unless the stick is in the right hand.
        base.OnHeldIdle(slot, byEntity);
        if (capi == null) return;
        if (byEntity != capi.World.Player.Entity) return;
        if (!IsInEitherHand(byEntity)) return;
        EnsureLight(byEntity, false);
        if (chargeRemaining < MaxChargeSeconds) EnsureTick();
    }

    public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity,
        BlockSelection blockSel, EntitySelection entitySel,
        bool firstEvent, ref EnumHandHandling handling)
    {
        // Ctrl+right-click falls through to the default item behaviour on both sides.
        if (byEntity.Controls.CtrlKey)
        {
            base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
            return;
        }

        // A client whose capi was never set in OnLoaded does nothing.
        if (capi == null && api.Side == EnumAppSide.Client) return;

        // The server only relays the start to other clients and checks no charge, because charge
        // and cooldown change only on the client.
        if (api.Side == EnumAppSide.Server)
        {
            BroadcastToOtherPlayers(byEntity, new GasLightStartPacket
            {
                EntityId = byEntity.EntityId
            });
            handling = EnumHandHandling.PreventDefault;
            return;
        }

        // Amplifying needs the local player's entity and the right hand; in the left hand the
        // stick only gives the base light.
        if (byEntity != capi.World.Player.Entity) return;
        if (!IsInRightHand(byEntity)) return;

        // While recharging or empty, the use is swallowed without lighting up.
        if (isRecharging || chargeRemaining <= 0f)
        {
            handling = EnumHandHandling.PreventDefault;
            return;
        }

        // isAmplified makes the tick drain charge; EnsureLight creates the light in the amplified
        // color or switches an existing base light to it.
        isAmplified = true;
        EnsureLight(byEntity, true);
        EnsureTick();
        StartSound();
        handling = EnumHandHandling.PreventDefault;
    }

    public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot,
        EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
    {
        // The server returns true so the use continues there; every charge check happens on the
        // client.
        if (api.Side == EnumAppSide.Server) return true;
        if (capi == null) return false;
        if (byEntity != capi.World.Player.Entity) return false;

        // This is where a charge that ran out in OnGameTick, or an active cooldown, ends the held
        // use by returning false.
        if (isRecharging || chargeRemaining <= 0f)
        {
            DeactivateAmplified(byEntity);
            return false;
        }

        // Re-applied on every step so the light tracks the player and keeps the amplified color.
        EnsureLight(byEntity, true);
        capi.World.SetCameraShake(0.02f);
        return true;
    }

    public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot,
        EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
    {
        // The server only relays the stop; the client branch below ends the boost but keeps
        // whatever charge is left.
        if (api.Side == EnumAppSide.Server)
        {
            BroadcastToOtherPlayers(byEntity, new GasLightStopPacket
            {
                EntityId = byEntity.EntityId
            });
            return;
        }
        if (capi == null) return;
        if (byEntity != capi.World.Player.Entity) return;
        DeactivateAmplified(byEntity);
    }

    public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot,
        EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel,
        EnumItemUseCancelReason cancelReason)
    {
        // Unlike stop, this does not return after broadcasting; the capi check keeps the client
        // part from running on the server, and the base call gives the result.
        if (api.Side == EnumAppSide.Server)
        {
            BroadcastToOtherPlayers(byEntity, new GasLightStopPacket
            {
                EntityId = byEntity.EntityId
            });
        }
        if (capi != null && byEntity == capi.World.Player.Entity)
        {
            DeactivateAmplified(byEntity);
        }
        return base.OnHeldInteractCancel(secondsUsed, slot, byEntity, blockSel, entitySel, cancelReason);
    }

    // -------------------------------------------------------------------------
    // Render — client only
    // -------------------------------------------------------------------------

    public override void OnBeforeRender(ICoreClientAPI capi,
        ItemStack itemstack,
        EnumItemRenderTarget target, ref ItemRenderInfo renderinfo)
    {
        base.OnBeforeRender(capi, itemstack, target, ref renderinfo);
        // Runs for every rendered stack of this item, but reads only the local player's hands and
        // this instance's charge, so every stack shows the same tier.
        if (this.capi == null) return;

        var player = this.capi.World.Player;
        if (player == null) return;

        bool inEitherHand = IsInEitherHand(player.Entity);
        // Putting the stick away removes the light and ends the boost, but it keeps the current
        // charge and the cooldown flag.
        if (!inEitherHand)
        {
            RemoveLight();
            if (isAmplified) DeactivateAmplified(player.Entity);
            currentShapeTier = -1;
        }
        else if (!IsInRightHand(player.Entity) && isAmplified)
        {
            // The stick moved to the left hand while amplified: the boost ends but the base light
            // stays.
            DeactivateAmplified(player.Entity);
        }
        else if (activeLight != null)
        {
            // Otherwise the light follows the player on every rendered frame, between tick
            // updates.
            var pos = player.Entity.Pos;
            activeLight.Pos.Set(pos.X, pos.Y + GetLightYOffset(player.Entity), pos.Z);
        }

        if (meshesLoaded && tierMeshRefs != null)
        {
            int tier = GetChargeTier();

            // Low-power warning: when <= 5s remaining, blink between low and empty
            if (isAmplified && chargeRemaining > 0f && chargeRemaining <= BlinkStartSeconds)
            {
                // Example: 1.2 s elapsed gives slot 3 (1.2 / 0.35 = 3.43) and tier 0, while 1.4 s
                // gives slot 4 and tier 1.
                double blinkNow = this.capi.ElapsedMilliseconds / 1000.0;
                int blinkSlot = (int)(blinkNow / BlinkIntervalSeconds);
                tier = (blinkSlot % 2 == 0) ? 1 : 0;
            }

            currentShapeTier = tier;
            // A tier whose shape failed to load keeps the ModelRef set by the base call.
            if (tierMeshRefs[currentShapeTier] != null)
            {
                renderinfo.ModelRef = tierMeshRefs[currentShapeTier];
            }
        }
    }

    // -------------------------------------------------------------------------
    // Game tick — drains charge, manages cooldown, client only
    // -------------------------------------------------------------------------

    private void EnsureTick()
    {
        if (tickRegistered) return;
        tickListenerId = capi.Event.RegisterGameTickListener(OnGameTick, 50);
        tickRegistered = true;
    }

    private void UnregisterTick()
    {
        // Also does nothing without capi, so OnUnloaded on the server skips it.
        if (!tickRegistered || capi == null) return;
        capi.Event.UnregisterGameTickListener(tickListenerId);
        tickRegistered = false;
    }

    private void OnGameTick(float dt)
    {
        // Runs every 50 ms. The listener stops itself when capi is gone or the right hand no
        // longer holds this item, so charge only changes while the stick is in the right hand.
        if (capi == null) { UnregisterTick(); return; }
        var player = capi.World.Player;
        if (player == null) return;
        var rightHandItem = player.Entity.RightHandItemSlot?.Itemstack?.Collectible;
        if (rightHandItem != this) { UnregisterTick(); return; }

        if (isAmplified && !isRecharging)
        {
            // Drain charge
            chargeRemaining -= dt;
            // Reaching zero starts the cooldown and ends the boost; the held use itself ends at
            // the next OnHeldInteractStep.
            if (chargeRemaining <= 0f)
            {
                chargeRemaining = 0f;
                isRecharging = true;
                DeactivateAmplified(player.Entity);
            }
        }
        else if (!isAmplified)
        {
            // Passive recharge while unlit — 20s for full charge
            if (chargeRemaining < MaxChargeSeconds)
            {
                // Example: a 50 ms tick (dt 0.05) adds 0.05 s of charge.
                float rechargeRate = MaxChargeSeconds / CooldownSeconds;
                chargeRemaining += dt * rechargeRate;
                if (chargeRemaining >= MaxChargeSeconds)
                {
                    chargeRemaining = MaxChargeSeconds;
                    isRecharging = false;
                }
            }
            else
            {
                // Fully charged and idle — stop ticking
                isRecharging = false;
                UnregisterTick();
            }
        }
    }

    // -------------------------------------------------------------------------
    // Sound
    // -------------------------------------------------------------------------

    private void StartSound()
    {
        if (capi == null) return;
        // Any earlier sound is cut off so that activeSound holds at most one sound.
        StopSound(immediate: true);

        // RelativePosition with a zero offset keeps the sound at the listener; DisposeOnFinish is
        // off so the handle stays valid for StopSound after playback ends.
        activeSound = capi.World.LoadSound(new SoundParams
        {
            Location = new AssetLocation("walkingstick", "sounds/shine-light"),
            ShouldLoop = false,
            Position = new Vec3f(0f, 0f, 0f),
            RelativePosition = true,
            DisposeOnFinish = false,
            Volume = 1f,
            Range = 32f
        });
        if (activeSound != null)
        {
            activeSound.Start();
        }
    }

    /// <summary>
    /// Immediate requests and already finished sounds are stopped and disposed now; a sound still
    /// playing fades over SoundFadeOutSeconds and is disposed in the fade callback.
    /// </summary>
    private void StopSound(bool immediate = false)
    {
        if (activeSound == null) return;
        if (immediate || !activeSound.IsPlaying)
        {
            activeSound.Stop();
            activeSound.Dispose();
            activeSound = null;
        }
        else
        {
            // activeSound is cleared before the fade, so a StartSound during the fade leaves the
            // fading sound alone.
            var soundToStop = activeSound;
            activeSound = null;
            soundToStop.FadeOut(SoundFadeOutSeconds, s =>
            {
                if (s == null) return;
                s.Dispose();
            });
        }
    }

    // -------------------------------------------------------------------------
    // Light
    // -------------------------------------------------------------------------

    private void EnsureLight(EntityAgent byEntity, bool amplified)
    {
        // The first call creates the light in the color for the amplified flag; later calls move
        // it and change the color only when the state differs.
        var pos = byEntity.Pos;
        double yOffset = pos.Y + GetLightYOffset(byEntity);
        if (activeLight == null)
        {
            Vec3f color = amplified ? AmplifiedLightColor : BaseLightColor;
            activeLight = new PlayerPointLight(new Vec3d(pos.X, yOffset, pos.Z), color);
            capi.Render.AddPointLight(activeLight);
        }
        else
        {
            activeLight.Pos.Set(pos.X, yOffset, pos.Z);
            UpdateLightColor(amplified);
        }
    }

    /// <summary>
    /// Colors are compared with a 0.001 tolerance; only a real change removes the old light and
    /// adds a new one that shares the same Pos vector.
    /// </summary>
    private void UpdateLightColor(bool amplified)
    {
        if (activeLight == null) return;
        var targetColor = amplified ? AmplifiedLightColor : BaseLightColor;
        var currentColor = activeLight.Color;
        if (Math.Abs(currentColor.X - targetColor.X) > 0.001f ||
            Math.Abs(currentColor.Y - targetColor.Y) > 0.001f ||
            Math.Abs(currentColor.Z - targetColor.Z) > 0.001f)
        {
            capi.Render.RemovePointLight(activeLight);
            var pos = activeLight.Pos;
            activeLight = new PlayerPointLight(pos, targetColor);
            capi.Render.AddPointLight(activeLight);
        }
    }

    private void RemoveLight()
    {
        if (activeLight != null && capi != null)
        {
            capi.Render.RemovePointLight(activeLight);
            activeLight = null;
        }
    }

    /// <summary>
    /// Example: an eye height of 1.7 blocks puts the light 1.445 blocks above the entity's
    /// position.
    /// </summary>
    private static double GetLightYOffset(EntityAgent entity)
    {
        return entity.LocalEyePos.Y * 0.85;
    }

    private bool IsInRightHand(EntityAgent byEntity)
    {
        return byEntity.RightHandItemSlot?.Itemstack?.Collectible == this;
    }

    private bool IsInEitherHand(EntityAgent byEntity)
    {
        return byEntity.RightHandItemSlot?.Itemstack?.Collectible == this
            || byEntity.LeftHandItemSlot?.Itemstack?.Collectible == this;
    }

    /// <summary>
    /// Does nothing unless amplified; it returns the light to the base color and fades the sound,
    /// and leaves charge and cooldown untouched.
    /// </summary>
    private void DeactivateAmplified(EntityAgent byEntity = null)
    {
        if (!isAmplified) return;
        isAmplified = false;
        UpdateLightColor(false);
        StopSound(immediate: false);
    }
}
