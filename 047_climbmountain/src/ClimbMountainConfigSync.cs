/*
 * Makes the server's config the one every client uses. On the server, InitServer loads and
 * sanitizes the config and copies it into static fields. It then sends a ClimbConfigPacket to
 * players already online and to each player who reaches playing state later. On a client, the
 * packet handler overwrites the same static fields, so JumpStaminaCost, ClimbStaminaPerSecond,
 * ClimbSpeedPerTick and IsClimbableMaterial read the same way on both sides. Materials travel as
 * enum names and are parsed with the same rules used for the file.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace climbmountain
{
    [ProtoContract]
    sealed class ClimbConfigPacket
    {
        [ProtoMember(1)]
        public float JumpStaminaCost { get; set; }

        [ProtoMember(2)]
        public float ClimbStaminaPerSecond { get; set; }

        [ProtoMember(3)]
        public string[] ClimbableMaterials { get; set; }

        [ProtoMember(4)]
        public float ClimbSpeedPerTick { get; set; }
    }

    internal static class ClimbMountainConfigSync
    {
        const string ConfigChannelName = "climbmountain_config";

        /// <summary>
        /// Starts as Stone and Ore, matching the config default; ApplyMaterialConfig replaces the
        /// whole set rather than editing it.
        /// </summary>
        static HashSet<EnumBlockMaterial> climbableMaterials = new HashSet<EnumBlockMaterial>()
        {
            EnumBlockMaterial.Stone,
            EnumBlockMaterial.Ore,
        };
        static ICoreServerAPI sapi;
        static IServerNetworkChannel serverChannel;
        static IClientNetworkChannel clientChannel;

        // Authoritative current values (synced from server)
        internal static float JumpStaminaCost { get; private set; } = 20f;
        /// <summary>
        /// These start at the same defaults as ClimbMountainConfig, so a client uses 20, 5 and
        /// 0.015 until the server's packet arrives; inside the class only ApplyConfig writes them.
        /// </summary>
        internal static float ClimbStaminaPerSecond { get; private set; } = 5f;
        internal static float ClimbSpeedPerTick { get; private set; } = 0.015f;

        internal static bool IsClimbableMaterial(EnumBlockMaterial material)
        {
            return climbableMaterials.Contains(material);
        }

        static void ApplyConfig(float jumpCost, float climbPerSecond, float climbSpeedPerTick)
        {
            JumpStaminaCost = jumpCost;
            ClimbStaminaPerSecond = climbPerSecond;
            ClimbSpeedPerTick = climbSpeedPerTick;
        }

        static void ApplyMaterialConfig(string[] materialNames)
        {
            // Null restores the Stone and Ore default. Only the server path can pass null, because
            // the client handler turns null into an empty array.
            if (materialNames == null)
            {
                climbableMaterials = new HashSet<EnumBlockMaterial>()
                {
                    EnumBlockMaterial.Stone,
                    EnumBlockMaterial.Ore,
                };
                return;
            }

            HashSet<EnumBlockMaterial> parsed = new HashSet<EnumBlockMaterial>();
            for (int i = 0; i < materialNames.Length; i++)
            {
                string name = materialNames[i];
                // Blank entries are skipped, and so are names that match no EnumBlockMaterial
                // member; matching ignores case. Example: { "stone", " ", "Ore", "stone" } gives {
                // Stone, Ore }.
                if (string.IsNullOrWhiteSpace(name)) continue;

                EnumBlockMaterial material;
                if (Enum.TryParse<EnumBlockMaterial>(name, true, out material))
                {
                    parsed.Add(material);
                }
            }

            // If every name is invalid the set ends up empty, and no material is climbable.
            climbableMaterials = parsed;
        }

        public static void InitServer(ICoreServerAPI api)
        {
            sapi = api;

            // Load config on server and broadcast it to clients.
            ClimbMountainConfig cfg = ClimbMountainConfig.LoadOrCreate(api);
            // Values are applied before the channel is registered, so the first packet sent
            // already carries them.
            ApplyConfig(cfg.JumpStaminaCost, cfg.ClimbStaminaPerSecond, cfg.ClimbSpeedPerTick);
            ApplyMaterialConfig(cfg.ClimbableMaterials);

            serverChannel = api.Network.RegisterChannel(ConfigChannelName)
                .RegisterMessageType<ClimbConfigPacket>();

            // Send to any player that connects later.
            api.Event.PlayerNowPlaying += OnPlayerNowPlaying;

            // Send once to players that are already online.
            IPlayer[] players = api.World.AllOnlinePlayers;
            // Covers players who were already connected when this ran and so will not raise
            // PlayerNowPlaying again.
            if (players != null)
            {
                for (int i = 0; i < players.Length; i++)
                {
                    IServerPlayer sp = players[i] as IServerPlayer;
                    if (sp != null)
                    {
                        SendConfigTo(sp);
                    }
                }
            }
        }

        public static void InitClient(ICoreClientAPI capi)
        {
            // With a null API no handler is registered, and the client keeps its default values.
            if (capi == null) return;

            clientChannel = capi.Network.RegisterChannel(ConfigChannelName)
                .RegisterMessageType<ClimbConfigPacket>()
                .SetMessageHandler<ClimbConfigPacket>(OnConfigSyncClient);
        }

        static void OnConfigSyncClient(ClimbConfigPacket msg)
        {
            if (msg == null) return;
            ApplyConfig(msg.JumpStaminaCost, msg.ClimbStaminaPerSecond, msg.ClimbSpeedPerTick);
            // The server always sends its full set, and an empty array arrives as null on the wire.
            ApplyMaterialConfig(msg.ClimbableMaterials ?? Array.Empty<string>());
        }

        static void SendConfigTo(IServerPlayer player)
        {
            if (serverChannel == null || player == null) return;

            string[] materialNames;
            // Names come from the enum's ToString, so ApplyMaterialConfig on the client parses
            // them back to the same members; their order follows the HashSet and carries no
            // meaning.
            if (climbableMaterials == null || climbableMaterials.Count == 0)
            {
                materialNames = Array.Empty<string>();
            }
            else
            {
                materialNames = new string[climbableMaterials.Count];
                int idx = 0;
                foreach (EnumBlockMaterial material in climbableMaterials)
                {
                    materialNames[idx++] = material.ToString();
                }
            }

            serverChannel.SendPacket(new ClimbConfigPacket()
            {
                JumpStaminaCost = JumpStaminaCost,
                ClimbStaminaPerSecond = ClimbStaminaPerSecond,
                ClimbableMaterials = materialNames,
                ClimbSpeedPerTick = ClimbSpeedPerTick
            }, player);
        }

        static void OnPlayerNowPlaying(IServerPlayer player)
        {
            SendConfigTo(player);
        }

        public static void Shutdown()
        {
            if (sapi != null)
            {
                // Errors from unsubscribing are swallowed so the references below are still
                // cleared.
                try { sapi.Event.PlayerNowPlaying -= OnPlayerNowPlaying; } catch { }
            }

            // Intentionally keep last known values; clients can keep defaults.
            sapi = null;
            serverChannel = null;
            clientChannel = null;
        }
    }
}
