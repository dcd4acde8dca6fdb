/*
 * Coordinates coin types between server and client: it registers the mod's block and item classes,
 * opens one network channel per side and keeps an in-memory cache of coin types keyed by id. The
 * server fills that cache from the coin type database and answers client requests from it. The
 * client's GetCoinType returns null at first and queues the id into a delayed batch request; the
 * reply fills the cache, fires OnCoinTypeLoaded and marks matching inventory slots dirty. Creating
 * a coin type goes from client to server, is stored, broadcast to every client and written onto
 * the creator's trussell, while the server's config is pushed to each joining player.
 */
using Coinage.BlockEntities;
using Coinage.Blocks;
using Coinage.Classes.NetworkRequests;
using Coinage.Database;
using Coinage.Database.Entities;
using Coinage.Extensions;
using Coinage.Items;
using Coinage.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.Client.NoObf;
using Vintagestory.Common;
using Vintagestory.GameContent;

namespace Coinage
{
    class CoinageModSystem : ModSystem
    {
        /// <summary>
        /// Only assigned on the server, in InitDatabases; it stays null on the client.
        /// </summary>
        internal CoinTypeDB CoinTypeDB { get; private set; }

        private ICoreAPI _api;

        public delegate void EventCoinTypeLoaded(CoinType coinType);
        /// <summary>
        /// Raised on the client once for every id in each coin type response, with whatever entry
        /// the cache then holds for that id.
        /// </summary>
        public event EventCoinTypeLoaded OnCoinTypeLoaded;

        /// <summary>
        /// Placeholder the server sends in place of a null, and the client caches for ids reported
        /// missing; its Id of -1 differs from the requested id it is stored under.
        /// </summary>
        private readonly CoinType NotFoundCoinType = new() { Id = -1, Name = "Coin Not Found", VoxelMap = new ushort[16] };
        /// <summary>
        /// Cache used by both sides; on the server it only holds types found in the database, so a
        /// missing id is looked up in the database again on each call.
        /// </summary>
        private readonly Dictionary<long, CoinType> _coinTypes = [];

        /// <summary>
        /// Ids queued for the next batched request packet, emptied when that packet is sent;
        /// created only on the client.
        /// </summary>
        private ConcurrentDictionary<long, byte> _coinRequestGroups;
        /// <summary>
        /// Ids requested but not yet answered; an id stays here from its first uncached GetCoinType
        /// call until the response handler removes it, so repeated calls don't queue it twice.
        /// </summary>
        private ConcurrentDictionary<long, byte> _pendingCoinRequests;
        /// <summary>
        /// Handle of the registered batch callback, 0 when none is waiting.
        /// </summary>
        private long _pendingRequestTimer;

        private IServerNetworkChannel _serverChannel;
        private IClientNetworkChannel _clientChannel;

        private Config _config;
        public Config Config => _config;

        /// <summary>
        /// Set at the end of Start and cleared in Dispose, giving other classes access to this
        /// instance.
        /// </summary>
        public static CoinageModSystem StaticSelf;

        internal BlockEntityRenderers.GroundStorageCoinStackRenderer GroundStorageCoinStackRenderer { get; private set; }

        public override bool ShouldLoad(EnumAppSide forSide) => true;


        // Check that the modinfo.json file is valid to prevent unauthorized modifications, specifically in the name field
        private void CheckModIntegrity()
        {
            ModInfo modinfo = _api.ModLoader.GetMod("coinage").Info;
            string errorMsg = "Invalid modinfo.json";
            // Author names are compared lower-cased, while ModID and Name must match exactly; any
            // mismatch throws UnauthorizedAccessException, so Start stops before any class is
            // registered.
            if (!modinfo.Authors.Select(str => str.ToLower()).Contains("quillon"))
                throw new UnauthorizedAccessException(errorMsg);
            if (!modinfo.ModID.Equals("coinage"))
                throw new UnauthorizedAccessException(errorMsg);
            if (!modinfo.Name.Equals("Coinage"))
                throw new UnauthorizedAccessException(errorMsg);
        }

        public override void Start(ICoreAPI api)
        {
            base.Start(api);
            // _api must be set before CheckModIntegrity, which reaches the mod loader through it.
            _api = api;

            CheckModIntegrity();

            // Block types
            api.RegisterBlockClass("pile", typeof(BlockAnvilPile));
            api.RegisterBlockEntityClass("bepile", typeof(BEAnvilPile));

            api.RegisterBlockClass("coinbag", typeof(BlockCoinbag));
            api.RegisterBlockEntityClass("becoinbag", typeof(BECoinbag));

            api.RegisterBlockClass("coinpress", typeof(BlockCoinpress));
            api.RegisterBlockClass("coinpresstop", typeof(BlockCoinpressTop));
            api.RegisterBlockEntityClass("becoinpress", typeof(BECoinpress));
            api.RegisterBlockClass("pressautofeed", typeof(BlockCoinpressAutofeeder));
            api.RegisterBlockEntityClass("bepressautofeed", typeof(BECoinpressAutofeeder));

            api.RegisterBlockClass("displaystand", typeof(BlockDisplayStand));
            api.RegisterBlockEntityClass("bedisplaystand", typeof(BEDisplayStand));

            // Item types
            api.RegisterItemClass("anvildie", typeof(ItemAnvilDie));
            api.RegisterItemClass("trussell", typeof(ItemTrussell));
            api.RegisterItemClass("coin", typeof(ItemCoin));
            api.RegisterItemClass("planchet", typeof(ItemPlanchet));
            api.RegisterItemClass("punch", typeof(ItemPunch));

            StaticSelf = this;
        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            base.StartClientSide(api);

            // These sets exist only on the client, where GetCoinType's request path depends on
            // them.
            _coinRequestGroups = [];
            _pendingCoinRequests = [];

            _clientChannel = api.Network.RegisterChannel("coinage_network");
            // Same channel name and the same four message types, in the same order as the server
            // registers them.
            _clientChannel
                .RegisterMessageType<NetworkRequestCoinTypes>()
                .RegisterMessageType<NetworkResponseCoinTypes>()
                .RegisterMessageType<NetworkResponseConfig>()
                .RegisterMessageType<NetworkCreateCoinType>();

            // The client handles only the two response types; requests and creations travel the
            // other way.
            _clientChannel.SetMessageHandler<NetworkResponseCoinTypes>(ClientHandleRecieveCoinType);
            _clientChannel.SetMessageHandler<NetworkResponseConfig>(ClientHandleRecieveConfig);

            GroundStorageCoinStackRenderer = new(api);

            // Adds an "On coin stand" entry to the transform editor, editing the
            // onCoinstandTransform attribute.
            GuiDialogTransformEditor.extraTransforms.Add(new()
            {
                AttributeName = "onCoinstandTransform",
                Title = "On coin stand"
            });
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            base.StartServerSide(api);

            _serverChannel = api.Network.RegisterChannel("coinage_network");
            _serverChannel
                .RegisterMessageType<NetworkRequestCoinTypes>()
                .RegisterMessageType<NetworkResponseCoinTypes>()
                .RegisterMessageType<NetworkResponseConfig>()
                .RegisterMessageType<NetworkCreateCoinType>();

            _serverChannel.SetMessageHandler<NetworkRequestCoinTypes>(ServerHandleRequestCoinType);
            _serverChannel.SetMessageHandler<NetworkCreateCoinType>(ServerHandleCreateCoinType);

            InitDatabases();

            // Falls back to defaults when no config file exists, then writes the file back so it
            // holds every current setting.
            _config = api.LoadModConfig<Config>(Constants.ConfigFileName) ?? new Config();
            api.StoreModConfig(_config, Constants.ConfigFileName);

            // Each player receives the server's config once playing, replacing the client's copy.
            api.Event.PlayerNowPlaying += player =>
            {
                _serverChannel.SendPacket(new NetworkResponseConfig { Config = _config }, player);
            };
        }

        private void InitDatabases()
        {
            _api.RequireServer();

            // Init databases
            var dbPath = Path.Combine(GamePaths.DataPath, Constants.DataStoragePath);
            // The path is the game's data path plus the ModData/coinage folder, joined with the
            // platform separator.
            CoinTypeDB = new(dbPath);
            _api.Logger.Notification(LogUtils.GetLogMessage($"Loaded {CoinTypeDB.CountCoinTypes()} coins from database"));
        }

        private void ClientHandleRecieveConfig(NetworkResponseConfig response)
        {
            // Replaces the client's config as a whole; until this arrives the client's field holds
            // nothing.
            _config = response.Config;
        }

        private void ClientHandleRecieveCoinType(NetworkResponseCoinTypes response)
        {
            _api.RequireClient();

            var api = _api as ICoreClientAPI;

            // Ids are logged from the received types, so a missing coin shows as the placeholder's
            // -1.
            var receivedTypes = response.CoinTypes.Where(ct => ct != null).Select(ct => ct.Id);
            _api.Logger.Notification(LogUtils.GetLogMessage($"Received coins {string.Join(", ", receivedTypes)} from server"));

            // CoinTypes, CoinTypeIds and Found are parallel arrays sharing one index, as built by
            // the server handler.
            for (var i = 0; i < response.CoinTypes.Length; i++)
            {
                CoinType ct;
                if (response.Found[i])
                {
                    ct = response.CoinTypes[i];
                    // TryAdd keeps an entry already cached, so a second response for the same id
                    // neither replaces nor logs it.
                    if (_coinTypes.TryAdd(ct.Id, ct))
                    {
                        _api.Logger.Notification(LogUtils.GetLogMessage($"Adding coin {ct.Id} to cache"));
                    }
                }
                else
                {
                    _api.Logger.Error(LogUtils.GetLogMessage($"Coin not found: {response.CoinTypeIds[i]}"));
                    // Caching the placeholder under the requested id stops GetCoinType from asking
                    // the server again for that id.
                    _coinTypes.TryAdd(response.CoinTypeIds[i], NotFoundCoinType);
                }

                // Fires for every id in the response, including missing ones and ones already
                // cached.
                OnCoinTypeLoaded?.Invoke(_coinTypes[response.CoinTypeIds[i]]);
                // The pending mark is removed only after the cache holds the id, so a later
                // GetCoinType call hits the cache instead of requesting again.
                _pendingCoinRequests.TryRemove(response.CoinTypeIds[i], out _);
            }

            // In every opened inventory except the creative one, slots with coins or trussells of
            // the received ids are marked dirty. Example: for response ids {5, 7}, a coin with
            // coinType 7 is marked and one with 9 is not; a stack with no id maps to 0 and matches
            // only if 0 was requested.
            foreach (var inv in api.World.Player.InventoryManager.OpenedInventories)
            {
                switch (inv)
                {
                    case InventoryPlayerCreative:
                        continue;
                    default:
                        foreach (var slot in inv)
                        {
                            switch (slot.Itemstack?.Collectible)
                            {
                                case ItemCoin:
                                case ItemTrussell:
                                    if (response.CoinTypeIds.Contains(ItemCoin.GetCoinTypeId(slot.Itemstack) ?? 0))
                                        slot.MarkDirty();
                                    break;
                            }
                        }
                        break;
                }
            }
        }

        private void ServerHandleRequestCoinType(IServerPlayer fromPlayer, NetworkRequestCoinTypes request)
        {
            _api.RequireServer();

            // Each id goes through GetCoinType, which on the server reads the cache or the
            // database; a missing id gives null, and found records which index that was.
            CoinType[] types = [.. request.CoinTypeIds.Select(id => GetCoinType(id))];
            bool[] found = [.. types.Select(ct => ct != null)];

            if (types.Any(ct => ct == null))
            {
                // Lists only the ids whose found flag is false.
                _api.Logger.Error(LogUtils.GetLogMessage($"Could not find some coins requested by {fromPlayer.PlayerName}: {string.Join(", ", request.CoinTypeIds.Where((id, index) => !found[index]))}"));
            }
            else
            {
                _api.Logger.Notification(LogUtils.GetLogMessage($"Sending coins {string.Join(", ", request.CoinTypeIds)} to {fromPlayer.PlayerName}"));
            }

            // An unknown id is answered with the placeholder: the network can't carry a null element.
            _serverChannel.SendPacket(new NetworkResponseCoinTypes { CoinTypes = [.. types.Select(ct => ct ?? NotFoundCoinType)], CoinTypeIds = request.CoinTypeIds, Found = found }, fromPlayer);
        }

        private void ServerHandleCreateCoinType(IServerPlayer fromPlayer, NetworkCreateCoinType request)
        {
            _api.RequireServer();

            // Players failing the configured privilege, class or trait requirement are ignored
            // without a reply.
            if (!CanPlayerCreateCoin(fromPlayer)) return;
            // Runs the server branch of CreateCoinType, which stores the type and broadcasts it to
            // all clients before any trussell is updated.
            CoinType newCt = CreateCoinType(request.CoinType);

            // Attempt to write coin type id to trussell in active slot if it doesn't have one already
            var activeSlot = fromPlayer.InventoryManager.ActiveHotbarSlot;
            if (activeSlot?.Itemstack?.Item is ItemTrussell && !activeSlot.Itemstack.Attributes.TryGetLong("coinType").HasValue)
            {
                activeSlot.Itemstack.Attributes.SetLong("coinType", newCt.Id);
                activeSlot.MarkDirty();
            }
            // Otherwise give player a new trussell with that coin type
            else if (!fromPlayer.InventoryManager.Find(s =>
            {
                // The predicate writes the id as soon as it meets a blank trussell, so the search
                // itself does the assignment.
                var res = s.Itemstack?.Item is ItemTrussell && !s.Itemstack.Attributes.TryGetLong("coinType").HasValue;
                if (res)
                {
                    s.Itemstack.Attributes.SetLong("coinType", newCt.Id);
                    s.MarkDirty();
                }
                return res;
            }))
            {
                // Reached only when Find reports no blank trussell: a new stack is built from the
                // first registered item whose first code part is trussell, then given to the
                // player.
                var trussellStack = new ItemStack(_api.World.Items.First(item => item.FirstCodePart() == "trussell"));
                trussellStack.Attributes.SetLong("coinType", newCt.Id);
                fromPlayer.InventoryManager.TryGiveItemstack(trussellStack, true);
            }
        }

        /// <summary>
        /// Attempt to retrieve a coin type by its primary key.
        /// On client side, Client will request data from Server with a delay, so the result will not be immediate
        /// Can return null if the coin type isn't found or doesn't exist
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public CoinType GetCoinType(long id)
        {
            // A cache hit returns at once on either side, including the placeholder for ids the
            // server reported missing.
            if (_coinTypes.TryGetValue(id, out var coinType))
                return coinType;

            if (_api.IsServerSide())
            {
                // On a server-side miss the database is read, and only a found type is cached.
                coinType = CoinTypeDB.GetCoinType(id);
                if (coinType == null) return null;
                _coinTypes.Add(id, coinType);
                return coinType;
            }

            // Get item from server
            if (_pendingCoinRequests.TryAdd(id, 1) && _coinRequestGroups.TryAdd(id, 1))
            {
                var channel = _api.Network.GetChannel("coinage_network") as IClientNetworkChannel;
                _api.Logger.Notification(LogUtils.GetLogMessage($"Adding coin {id} to server request batch"));

                // Batch other requests to the server
                if (_pendingRequestTimer != 0) _api.Event.UnregisterCallback(_pendingRequestTimer);
                _pendingRequestTimer = _api.Event.RegisterCallback(dt =>
                {
                    _api.Logger.Notification(LogUtils.GetLogMessage($"Requesting coins {string.Join(", ", _coinRequestGroups.Keys)} from server"));
                    channel.SendPacket(new NetworkRequestCoinTypes { CoinTypeIds = [.. _coinRequestGroups.Keys] });
                    // The batch is emptied while the ids stay pending, so the next batch only
                    // carries new ids.
                    _coinRequestGroups.Clear();
                    _pendingRequestTimer = 0;
                }, 500);
            }

            // The client returns null here even while a request is waiting; callers learn the
            // result through OnCoinTypeLoaded.
            return null;
        }

        /// <summary>
        /// Create a new coin type. On client side, sends request to server and returns null. On server side, returns new model
        /// </summary>
        /// <param name="coinType"></param>
        /// <returns></returns>
        public CoinType CreateCoinType(CoinType coinType)
        {
            if (_api.IsServerSide())
            {
                // The broadcast reaches every connected client, not only the creator, so all
                // client caches gain the new type.
                var newCt = CoinTypeDB.CreateCoinType(coinType);
                _serverChannel.BroadcastPacket(new NetworkResponseCoinTypes { CoinTypes = [newCt], CoinTypeIds = [newCt.Id], Found = [true] });
                return newCt;
            }
            else
            {
                // The server answers through ServerHandleCreateCoinType, which runs this method's
                // server branch.
                _clientChannel.SendPacket(new NetworkCreateCoinType { CoinType = coinType });
                return null;
            }
        }

        /// <summary>
        /// Check if a player can create coins
        /// </summary>
        /// <param name="player"></param>
        /// <returns></returns>
        public bool CanPlayerCreateCoin(IPlayer player)
        {
            // All three checks must pass, and each is skipped when its config string is empty. The
            // class check reads characterClass with the configured class as fallback, so a player
            // lacking that attribute passes: with the class set to "x" and no attribute, GetString
            // yields "x", which equals "x".
            return
                (string.IsNullOrEmpty(_config.CreateCoinPrivilege)
                    ? true
                    : player.HasPrivilege(_config.CreateCoinPrivilege)) &&
                (string.IsNullOrEmpty(_config.CreateCoinCharacterClass)
                    ? true
                    : player.Entity.WatchedAttributes.GetString("characterClass", _config.CreateCoinCharacterClass).Equals(_config.CreateCoinCharacterClass)) &&
                (string.IsNullOrEmpty(_config.CreateCoinTrait)
                    ? true
                    : _api.ModLoader.GetModSystem<CharacterSystem>().HasTrait(player, _config.CreateCoinTrait));
        }

        public override void Dispose()
        {
            StaticSelf = null;

            // Only the server holds the database and the config file, so only it compacts the
            // database and saves the current config.
            if (_api.IsServerSide())
            {
                CoinTypeDB?.Compact();
                _api.StoreModConfig(_config, Constants.ConfigFileName);
            }

            base.Dispose();
        }
    }
}
