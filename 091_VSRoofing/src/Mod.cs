/*
 * Loads the mod's JSON config at startup, registers the roofing block, block entity, item,
 * collectible behavior and particle classes, and sets up a "vsroofing" network channel that
 * carries the config. On the server, each joining player is sent the server's config. A chat
 * command also re-runs configuration of every roof block entity in a cube around the caller. On
 * the client, a received config overwrites two fields of the shared static config unless the game
 * is single player. The server and client handlers look up by name the channel registered in
 * Start.
 */
using System;
using System.Runtime.CompilerServices;
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using VSRoofing;
namespace VSRoofing
{
    public class VSRoofingModSystem : ModSystem
    {
        private const string CONFIG_FILENAME = "VSRoofingConfig.json";

        /// <summary>
        /// Static, so the rest of the mod reads one shared instance without a reference to this
        /// system.
        /// </summary>
        public static ConfigData Config;
        private ICoreServerAPI serverApi;
        private ICoreClientAPI clientApi;
        /// <summary>
        /// A missing file yields null and falls back to defaults. Storing afterwards writes the
        /// file back, so a first run creates it.
        /// </summary>
        private void TryToLoadConfig(ICoreAPI api)
        {
            try
            {
                Config = api.LoadModConfig<ConfigData>(CONFIG_FILENAME);
                if (Config == null)
                {
                    Config = new ConfigData();
                }
                api.StoreModConfig<ConfigData>(Config, CONFIG_FILENAME);
            }
            catch (Exception e)
            {
                Mod.Logger.Error("Could not load config! Loading default settings instead.");
                Mod.Logger.Error(e);
                Config = new ConfigData();  // don't save it in this case
            }
        }

        public override void StartPre(ICoreAPI api)
        {
            base.StartPre(api);

            TryToLoadConfig(api);
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            // The lambda captures the server API because the join event only supplies the player.
            api.Event.PlayerJoin += (byPlayer) => Event_PlayerJoin(byPlayer, api);
            serverApi = api;

            api.ChatCommands
                .GetOrCreate("vsroofing")
                .RequiresPrivilege(Privilege.chat)
                .BeginSubCommand("reconfigure")
                    .WithDescription("Reconfigure roof blocks in a radius.")
                    .RequiresPrivilege(Privilege.chat)
                    .WithArgs([new IntArgParser("radius", 20, true)])
                    .HandleWith(onReconfigure)
                .EndSubCommand();
        }

        private void Event_PlayerJoin(IServerPlayer byPlayer, ICoreServerAPI api)
        {
            api.Network
                .GetChannel("vsroofing")
                .SendPacket(Config, byPlayer);
        }

        private TextCommandResult onReconfigure(TextCommandCallingArgs args)
        {
            // The radius defaults to 20. The scan covers a cube of side 2*radius+1, so radius 20
            // checks 41*41*41 = 68921 positions.
            int radius = (int)args.Parsers[0].GetValue();
            BlockPos playerPos = args.Caller.Player.Entity.Pos.AsBlockPos;
            for (int x = -radius; x <= radius; x++)
                for (int y = -radius; y <= radius; y++)
                    for (int z = -radius; z <= radius; z++)
                    {
                        BlockPos pos = playerPos.AddCopy(x, y, z);
                        // Positions without an AutoRoofEntity are skipped; only roof entities are
                        // reconfigured.
                        if (serverApi.World.BlockAccessor.GetBlockEntity(pos) is AutoRoofEntity autoRoofEntity)
                            autoRoofEntity.ReconfigureEntity(true, false);
                    }
            return TextCommandResult.Success();
        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            clientApi = api;
            api.Network
                .GetChannel("vsroofing")
                .SetMessageHandler<ConfigData>(OnServerConfigReceived);
        }
        private void OnServerConfigReceived(ConfigData configFromServer)
        {
            if (configFromServer == null)
            {
                return;
            }
            if (clientApi.IsSinglePlayer)
            {
                return;
            }
            // Only these two fields come from the server; every other client setting keeps its
            // locally loaded value.
            Config.FallThroughFrames = configFromServer.FallThroughFrames;
            Config.ChiselBlockAlwaysInsulates = configFromServer.ChiselBlockAlwaysInsulates;
        }

        public override void Start(ICoreAPI api)
        {
            api.RegisterCollectibleBehaviorClass("vsroofing.PlaceFrame", typeof(CollectibleBehaviorPlaceFrame));
            api.RegisterCollectibleBehaviorClass("vsroofing.ChiselRoof", typeof(CollectibleBehaviorRoofChisel));
            api.RegisterCollectibleBehaviorClass("vsroofing.Offhand", typeof(CollectibleBehaviorOffhand));
            api.RegisterBlockClass("vsroofing.RoofBlock", typeof(RoofBlock));
            api.RegisterBlockEntityClass("vsroofing.AutoRoofEntity", typeof(AutoRoofEntity));

            api.World.ClassRegistry
                .RegisterParticlePropertyProvider("vsroofing.AutoRoofBlockBrokenParticleProps"
                , typeof(AutoRoofBlockBrokenParticleProps));

            api.RegisterItemClass("vsroofing.PatchedItemFirewood", typeof(PatchedItemFirewood));

            // Registering ConfigData as a message type lets SendPacket on the server and
            // SetMessageHandler on the client exchange it over this channel.
            api.Network
                .RegisterChannel("vsroofing")
                .RegisterMessageType(typeof(ConfigData));
        }
    }
}
