/*
 * Mod entry point: it applies the assembly's Harmony patches on both sides, loads the momentum
 * config on the server, and keeps clients' tables in step with the server's over the
 * sprintmomentum:cfgsync channel. The server sends a snapshot when a player starts playing, and
 * again when that client's hello arrives after its level finalizes. A client may therefore receive
 * the snapshot twice, and each receipt simply replaces its table. TableLock keeps the building and
 * applying of snapshots from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using SprintMomentum;           // MaterialMomentumConfig
using SprintMomentum.Config;    // PlayerMomentumConfig
using SprintMomentum.Networking;

namespace SprintMomentum
{
    public class SprintEMomentumModSystem : ModSystem
    {
        private Harmony harmony;
        private const string HarmonyId = "sprint-e-momentum";

        // Network channels (optional)
        private IClientNetworkChannel cfgClient;
        private IServerNetworkChannel cfgServer;
        private ICoreClientAPI capi;
        private ICoreServerAPI sapi;

        // Shared by client and server instances, which run in one process in single-player.
        private static readonly object TableLock = new object();

        public override void Start(ICoreAPI api)
        {
            harmony = new Harmony(HarmonyId);
            // PatchAll finds every HarmonyPatch-attributed class in this assembly, so it applies
            // both GroundMomentumPatch and WalkSprintEaseOverridePatch.
            harmony.PatchAll(Assembly.GetExecutingAssembly());
        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            capi = api;
            cfgClient = api.Network.RegisterChannel("sprintmomentum:cfgsync")
                .RegisterMessageType<ConfigSyncPacket>()
                .RegisterMessageType<ConfigHello>()
                .SetMessageHandler<ConfigSyncPacket>(OnConfigSyncClient);

            // Asks the server for the table once the client's level has finished loading.
            api.Event.LevelFinalize += () =>
            {
                cfgClient?.SendPacket(new ConfigHello());
            };
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            sapi = api;

            // Loading before the channel is registered means snapshots carry the file's values.
            PlayerMomentumConfig.LoadOrCreate(api);

            cfgServer = api.Network.RegisterChannel("sprintmomentum:cfgsync")
                .RegisterMessageType<ConfigSyncPacket>()
                .RegisterMessageType<ConfigHello>()
                .SetMessageHandler<ConfigHello>(OnConfigHelloServer);

            api.Event.PlayerNowPlaying += (IServerPlayer player) =>
            {
                try
                {
                    cfgServer?.SendPacket(BuildSnapshot(), player);
                }
                catch (Exception ex)
                {
                    api.Logger.Error("[SprintMomentum] snapshot send failed: " + ex);
                }
            };
        }

        public override void Dispose()
        {
            // Removes only the patches made under this mod's Harmony id.
            harmony?.UnpatchAll(HarmonyId);
            harmony = null;
        }

        // ---------------- Networking handlers ----------------

        private void OnConfigHelloServer(IServerPlayer fromPlayer, ConfigHello _)
        {
            try { cfgServer?.SendPacket(BuildSnapshot(), fromPlayer); }
            catch { }
        }

        private static ConfigSyncPacket BuildSnapshot()
        {
            lock (TableLock)
            {
                // ExportMap returns a copy, so the packet holds its own entries rather than the
                // live table.
                var pkt = new ConfigSyncPacket { Default = SurfaceTausDto.From(MaterialMomentumConfig.Default), Materials = new Dictionary<int, SurfaceTausDto>() };
                foreach (var kv in MaterialMomentumConfig.ExportMap())
                    pkt.Materials[(int)kv.Key] = SurfaceTausDto.From(kv.Value);
                return pkt;
            }
        }

        private void OnConfigSyncClient(ConfigSyncPacket pkt)
        {
            try
            {
                // The new table is built outside the lock, so only the swap holds it.
                var map = new Dictionary<EnumBlockMaterial, SurfaceTaus>();
                foreach (var kv in pkt.Materials)
                {
                    var key = (EnumBlockMaterial)kv.Key;
                    map[key] = kv.Value.ToStruct();
                }

                lock (TableLock)
                {
                    MaterialMomentumConfig.Default = pkt.Default.ToStruct();
                    // Apply clears before copying, so materials missing from the packet fall back
                    // to the server's Default on this client.
                    MaterialMomentumConfig.Apply(map);
                }
            }
            catch (Exception ex)
            {
                capi?.Logger.Error("[SprintMomentum] apply snapshot failed: " + ex);
            }
        }
    }
}
