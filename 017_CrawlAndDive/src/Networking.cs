/*
 * Defines the "crawlanddive:anim" channel and its four protobuf packets. The client sends crawl
 * and dive start/stop packets and a purge request. The server answers them by toggling animations,
 * a walk-speed modifier and halved eye and collision heights through PlayerDims. The server also
 * pushes its config to all online players at init and to each player who joins later. The channel
 * fields are static, so the static Send helpers work anywhere once InitClient has run, and sends
 * before that are dropped. PlayerDims keeps a per-source bitmask and the original dimensions in
 * entity attributes, so crawl and dive can overlap without shrinking the player twice.
 */
using System;
using System.Linq;

using ProtoBuf;

using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;

namespace CrawlAndDive;

internal sealed class Networking {
    public const string Channel = "crawlanddive:anim";

    private const string SpeedStatKey = "walkspeed";
    private const string SpeedSource = "cad_crawl";

    private ICoreClientAPI? capi;
    private ICoreServerAPI? sapi;

    private static IClientNetworkChannel? cch;
    private static IServerNetworkChannel? sch;

    public void InitClient(ICoreClientAPI api) {
        capi = api;
        // The client registers the same four message types as the server but handles only
        // ConfigSyncPacket.
        cch = api.Network.RegisterChannel(Channel)
            .RegisterMessageType<CrawlAnimPacket>()
            .RegisterMessageType<DiveAnimPacket>()
            .RegisterMessageType<PurgeLocomotion>()
            .RegisterMessageType<ConfigSyncPacket>()
            .SetMessageHandler<ConfigSyncPacket>(OnConfigSyncClient);
    }

    public void InitServer(ICoreServerAPI api) {
        sapi = api;
        sch = api.Network.RegisterChannel(Channel)
            .RegisterMessageType<CrawlAnimPacket>()
            .RegisterMessageType<DiveAnimPacket>()
            .RegisterMessageType<PurgeLocomotion>()
            .RegisterMessageType<ConfigSyncPacket>()
            .SetMessageHandler<CrawlAnimPacket>(OnCrawlAnimServer)
            .SetMessageHandler<DiveAnimPacket>(OnDiveAnimServer)
            .SetMessageHandler<PurgeLocomotion>(OnPurgeLocomotionServer);
        api.Event.PlayerNowPlaying += OnPlayerNowPlaying;
        api.Event.PlayerDisconnect += OnPlayerDisconnect;

        SendConfigToAll();
    }

    /// <summary>
    /// The IsAnimationActive checks make repeated start or stop packets harmless. The speed
    /// modifier is always removed first, so repeated starts never stack it.
    /// </summary>
    private static void OnCrawlAnimServer(IServerPlayer fromPlayer, CrawlAnimPacket msg) {
        EntityPlayer? player = fromPlayer?.Entity;
        if (player == null) return;

        if (msg.Start) {
            if (!player.AnimManager.IsAnimationActive("Crawl")) player.StartAnimation("Crawl");
        }
        else {
            if (player.AnimManager.IsAnimationActive("Crawl")) player.StopAnimation("Crawl");
        }

        EntityAgent? agent = player;
        if (agent is null) return;

        EntityStats stats = agent.Stats;
        stats.Remove(SpeedStatKey, SpeedSource);
        if (msg.Start) {
            // cur is read after the removal, so it excludes this mod's modifier. If cur is 0.05 or
            // less, no modifier is added.
            float cur = stats.GetBlended(SpeedStatKey);
            if (cur > 0.05f) {
                float delta = CADServerConfig.CrawlSpeedDelta;
                if (float.IsNaN(delta) || float.IsInfinity(delta)) {
                    delta = 0f;
                }
                // The delta is clamped so cur + delta is at least 0.05. For example, with cur 0.3
                // and delta -0.4 the delta becomes -0.25. A NaN or infinite config value counts as
                // 0.
                if (cur + delta < 0.05f) {
                    delta = 0.05f - cur;
                }
                stats.Set(SpeedStatKey, SpeedSource, delta, false);
            }
        }

        // Dimensions are changed through the shared source mask, so ending crawl during a dive
        // keeps the player small.
        if (msg.Start) PlayerDims.Activate(player, PlayerDims.SourceCrawl);
        else PlayerDims.Deactivate(player, PlayerDims.SourceCrawl);
    }

    /// <summary>
    /// Mirrors the crawl handler for the "diving" animation, with no speed change.
    /// </summary>
    private static void OnDiveAnimServer(IServerPlayer fromPlayer, DiveAnimPacket msg) {
        EntityPlayer? player = fromPlayer?.Entity;
        if (player == null) return;

        if (msg.Start) {
            if (!player.AnimManager.IsAnimationActive("diving")) player.StartAnimation("diving");
        }
        else {
            if (player.AnimManager.IsAnimationActive("diving")) player.StopAnimation("diving");
        }

        if (msg.Start) PlayerDims.Activate(player, PlayerDims.SourceDive);
        else PlayerDims.Deactivate(player, PlayerDims.SourceDive);
    }

    /// <summary>
    /// Stops every active animation whose lowercased code is in the exact list or contains a listed
    /// fragment. For example, "sneakwalk" matches, while "crawl" and "diving" match neither. The
    /// keys are copied first because StopAnimation changes the dictionary being read. The packet's
    /// EntityId is not read.
    /// </summary>
    private static void OnPurgeLocomotionServer(IServerPlayer fromPlayer, PurgeLocomotion _) {
        IAnimationManager? animManager = fromPlayer?.Entity?.AnimManager;
        if (animManager == null) return;

        string[] exact = {
            "walk", "sprint", "sneakwalk", "sneakidle", "idle"
        };
        string[] contains = {
            "walk", "idle", "look", "sprint", "sneak", "fly", "creative"
        };

        System.Collections.Generic.List<string> currentlyActive = System.Linq.Enumerable.ToList(animManager.ActiveAnimationsByAnimCode.Keys);
        foreach (string code in currentlyActive) {
            string lower = code.ToLowerInvariant();
            bool killExact = exact.Contains(lower);
            bool killContains = contains.Any(t => lower.Contains(t));
            if (killExact || killContains) animManager.StopAnimation(code);
        }
    }

    private static void OnConfigSyncClient(ConfigSyncPacket pkt) {
        Configs.ApplyFromServer(pkt.CrawlSpeedDelta, pkt.UpwardImpulse, pkt.SlideSpeed, pkt.DisableDive);
    }

    /// <summary>
    /// Sending on join lets late joiners receive the current server values.
    /// </summary>
    private void OnPlayerNowPlaying(IServerPlayer player) {
        SendConfigTo(player);
    }

    /// <summary>
    /// Clears both sources, so the dimensions and stored attributes revert once the player leaves.
    /// </summary>
    private static void OnPlayerDisconnect(IServerPlayer player) {
        EntityPlayer? entity = player?.Entity;
        if (entity == null) return;
        PlayerDims.Deactivate(entity, PlayerDims.SourceCrawl);
        PlayerDims.Deactivate(entity, PlayerDims.SourceDive);
    }

    private static void SendConfigTo(IServerPlayer? player) {
        var pkt = new ConfigSyncPacket {
            CrawlSpeedDelta = CADServerConfig.CrawlSpeedDelta,
            UpwardImpulse = CADServerConfig.UpwardImpulse,
            SlideSpeed = CADServerConfig.SlideSpeed,
            DisableDive = CADServerConfig.DisableDive
        };
        sch?.SendPacket(pkt, player!);
    }

    private void SendConfigToAll() {
        ConfigSyncPacket pkt = new() {
            CrawlSpeedDelta = CADServerConfig.CrawlSpeedDelta,
            UpwardImpulse = CADServerConfig.UpwardImpulse,
            SlideSpeed = CADServerConfig.SlideSpeed,
            DisableDive = CADServerConfig.DisableDive
        };
        // Each online player is cast to IServerPlayer before sending.
        foreach (IPlayer? p in sapi?.World.AllOnlinePlayers!) {
            sch?.SendPacket(pkt, (IServerPlayer)p);
        }
    }

    public static void SendCrawlStart() => cch?.SendPacket(new CrawlAnimPacket { Start = true });

    public static void SendCrawlStop() => cch?.SendPacket(new CrawlAnimPacket { Start = false });

    public static void SendDiveStart() => cch?.SendPacket(new DiveAnimPacket { Start = true });

    public static void SendDiveStop() => cch?.SendPacket(new DiveAnimPacket { Start = false });

    /// <summary>
    /// EntityId is always 0 here.
    /// </summary>
    public static void SendPurgeLocomotion() => cch?.SendPacket(new PurgeLocomotion { EntityId = 0 });
}

/// <summary>
/// Reference-counts dimension changes per source bit. The first active source saves the base values
/// and applies the reductions, and clearing the last bit restores them.
/// </summary>
internal static class PlayerDims {
    public const int SourceCrawl = 1 << 0;
    public const int SourceDive = 1 << 1;

    /// <summary>
    /// These keys live in the entity's synced attribute tree.
    /// </summary>
    private const string MaskKey = "crawlanddive:dimMask";
    private const string BaseEyeKey = "crawlanddive:baseEye";
    private const string BaseColKey = "crawlanddive:baseCol";
    private const string MulEyeKey = "crawlanddive:mulEye";
    private const string MulColKey = "crawlanddive:mulCol";

    private const double EyeFactor = 0.50;
    private const float ColFactor = 0.50f;
    private const float MinColHeight = 0.25f;

    /// <summary>
    /// A source that is already set returns early. When the mask is 0, the base values are saved,
    /// then eye height is halved and collision height is halved with a floor of 0.25. For example,
    /// eye 1.7 becomes 0.85, and collision 0.4 would give 0.2, which is raised to 0.25.
    /// </summary>
    public static void Activate(Entity entity, int source) {
        SyncedTreeAttribute attrs = entity.Attributes;
        int mask = attrs.GetInt(MaskKey, 0);
        if ((mask & source) != 0) return;

        if (mask == 0) {
            double baseEye = entity.Properties.EyeHeight;
            float baseCol = entity.Properties.CollisionBoxSize.Y;

            attrs.SetDouble(BaseEyeKey, baseEye);
            attrs.SetFloat(BaseColKey, baseCol);

            attrs.SetDouble(MulEyeKey, EyeFactor);
            attrs.SetFloat(MulColKey, ColFactor);

            entity.Properties.EyeHeight = baseEye * EyeFactor;
            entity.Properties.CollisionBoxSize.Y = Math.Max(MinColHeight, baseCol * ColFactor);
        }

        mask |= source;
        attrs.SetInt(MaskKey, mask);
    }

    /// <summary>
    /// Clearing a source that is not set does nothing. Restore runs only when no source remains.
    /// </summary>
    public static void Deactivate(Entity entity, int source) {
        SyncedTreeAttribute attrs = entity.Attributes;
        int mask = attrs.GetInt(MaskKey, 0);
        if ((mask & source) == 0) return;

        mask &= ~source;
        attrs.SetInt(MaskKey, mask);

        if (mask == 0) {
            Restore(entity);
        }
    }

    private static void Restore(Entity entity) {
        SyncedTreeAttribute attrs = entity.Attributes;
        // If a saved key is missing, the current value is kept.
        if (attrs.HasAttribute(BaseEyeKey)) entity.Properties.EyeHeight = attrs.GetDouble(BaseEyeKey, entity.Properties.EyeHeight);
        if (attrs.HasAttribute(BaseColKey)) entity.Properties.CollisionBoxSize.Y = attrs.GetFloat(BaseColKey, entity.Properties.CollisionBoxSize.Y);

        attrs.RemoveAttribute(BaseEyeKey);
        attrs.RemoveAttribute(BaseColKey);
        attrs.RemoveAttribute(MulEyeKey);
        attrs.RemoveAttribute(MulColKey);
        attrs.RemoveAttribute(MaskKey);
    }
}

/// <summary>
/// The ProtoMember numbers are the wire ids, so client and server must agree on them.
/// </summary>
[ProtoContract]
internal struct ConfigSyncPacket {
    [ProtoMember(1)] public float CrawlSpeedDelta;
    [ProtoMember(2)] public double UpwardImpulse;
    [ProtoMember(3)] public double SlideSpeed;
    [ProtoMember(4)] public bool DisableDive;
}

[ProtoContract]
internal struct CrawlAnimPacket {
    [ProtoMember(1)] public bool Start;
}

[ProtoContract]
internal struct DiveAnimPacket {
    [ProtoMember(1)] public bool Start;
}

[ProtoContract]
internal struct PurgeLocomotion {
    [ProtoMember(1)] public long EntityId;
}
