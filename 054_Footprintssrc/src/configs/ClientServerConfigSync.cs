/*
 * Carries the server configuration as a JSON string between client and server over one named
 * network channel. A client that receives it replaces both its live and original server configs. A
 * server that receives it first checks the sender's controlserver privilege. It then saves the
 * config to disk, rebroadcasts the same packet to every client and pushes selected fields on the
 * player-footprint and server-config channels.
 */
using Footprints.src.Config;
using Footprints.src.configs;
using Newtonsoft.Json;
using ProtoBuf;
using Footprints.src.behaviors.server;
using Footprints.src.behaviors.client;
using Vintagestory.API.Client;
using Vintagestory.API.Server;
using Vintagestory.API.Config;
using Vintagestory.API.Common;
using Footprints.src;

namespace Footprints.src.configs;

class ClientServerConfigSync
{
    
    public static readonly string Channel = "footprints_config";
    public static IServerNetworkChannel? serverChannel;
    public static IClientNetworkChannel? clientChannel;

    /// <summary>
    /// Only public fields are serialized, so ConfigData is the whole payload.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class NetworkApiConfigClientServerSync
    {
        public string ConfigData;
    }

    public static void OnClientReceivedConfig(NetworkApiConfigClientServerSync packet)
    {
        if (string.IsNullOrEmpty(packet.ConfigData)) return;

        ConfigServer? received =
            JsonConvert.DeserializeObject<ConfigServer>(packet.ConfigData);

        if (received == null) return;

        Core.ConfigServer = received;
        // Deserializing a second time gives OriginalConfigServer its own instance, so later edits
        // to ConfigServer do not change it; it falls back to the shared object only if that second
        // parse yields null.
        Core.OriginalConfigServer = JsonConvert.DeserializeObject<ConfigServer>(packet.ConfigData) ?? received;
    }


    public static void OnServerReceivedConfig(IServerPlayer player, NetworkApiConfigClientServerSync packet)
    {
        if (string.IsNullOrEmpty(packet.ConfigData)) return;

        if (!player.HasPrivilege(Privilege.controlserver))
        {
            player.SendLocalisedMessage(GlobalConstants.CurrentChatGroup, "footprints:missing-permission");
            return;
        }

        ConfigServer? received = JsonConvert.DeserializeObject<ConfigServer>(packet.ConfigData);
        if (received == null) return;

        Core.ConfigServer = received;
        // The config is assigned before writing, so the saved file and every broadcast below carry
        // the same received values.
        ModConfig.WriteConfig(Core.sApi, "Footprints-Server.json", Core.ConfigServer);
        serverChannel.BroadcastPacket(packet);
        PlayerFootprintsSync.serverChannel.BroadcastPacket(new PlayerFootprintsSync.NetworkApiConfigAffectPlayerMsg() { value = Core.ConfigServer.AffectPlayer });
        ServerConfigsSync.serverChannel.BroadcastPacket(new ServerConfigsSync.NetworkApiConfigServerSync()
        {
            BroadcastServerConfigs = Core.ConfigServer.BroadcastServerConfigs,
            PlayerFootprintLifespan = Core.ConfigServer.PlayerFootprintLifespan,
            AnimalFootprintLifespan = Core.ConfigServer.AnimalFootprintLifespan,
            SurfaceMaterials = Core.ConfigServer.SurfaceMaterials
        });
    }
}
