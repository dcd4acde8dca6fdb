/*
 * Loads the bark canoe config on the server and sends it to each player who joins. Clients write
 * the values they receive into their world config. Both sides register the same channel and
 * message type in StartPre, before either side sends or handles a packet.
 */
using BarkCanoe.Config;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace BarkCanoe.Utility
{
	internal class RegisterConfig : ModSystem
	{
		private const string BC_CONFIG_NETWORK_CHANNEL = "BCConfigNetworkChannel";
		
		private ModConfig config = new ModConfig();
		
		IServerNetworkChannel serverChannel;
		IClientNetworkChannel clientChannel;

		/// <summary>
		/// When a player joins, send the current BarkCanoe config to them over the server network.
		/// </summary>
		/// <param name="player"></param>
		private void OnPlayerJoin(IServerPlayer player)
		{
			// The packet is not sent if Dispose has cleared the config or if no config was loaded.
			if (serverChannel != null && config?.BCConfig != null)
			{
				serverChannel.SendPacket(config.BCConfig, player);
			}
			else
			{
				player.Entity.Api.Logger.Warning("BarkCanoe: Could not sync config to player {0} because BCConfig is null.", player.PlayerName);
			}
		}

		public override void StartPre(ICoreAPI api)
		{
			base.StartPre(api);

			if (config == null)
				config = new ModConfig();

			api.Network.RegisterChannel(BC_CONFIG_NETWORK_CHANNEL).RegisterMessageType(typeof(BarkCanoeConfig));

			if (api.Side == EnumAppSide.Server)
			{
				var sapi = api as ICoreServerAPI;
				// The config is loaded before the join handler is attached, so there is a config
				// to send.
				config.ReadConfigServer(sapi);

				serverChannel = sapi.Network.GetChannel(BC_CONFIG_NETWORK_CHANNEL);
				sapi.Event.PlayerJoin += OnPlayerJoin;
			}
			if (api.Side == EnumAppSide.Client)
			{
				var capi = api as ICoreClientAPI;

				clientChannel = capi.Network.GetChannel(BC_CONFIG_NETWORK_CHANNEL);
				// The server's values replace whatever the client had in its world config.
				clientChannel.SetMessageHandler<BarkCanoeConfig>((serverConfig) => { config.ReadConfig(capi, serverConfig); });
			}
		}

		public override void Dispose()
		{
			base.Dispose();
			config = null;
		}
	}
}
