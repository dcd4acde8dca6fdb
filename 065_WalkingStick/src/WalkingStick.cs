/*
 * Wires the mod into the game on both sides. Start registers the stick item classes and applies
 * the Harmony patches. The client and server start methods each open the same four network
 * channels, register their hotkeys or event handlers, and create their per-side helper systems.
 * Clients send animation commands and draw or sheathe requests. The server plays those animations
 * on the sender's entity, passes the requests to the item classes and pushes its settings back
 * down. Synced settings and channels live in static properties, so item code can reach them
 * without a reference to this system.
 */
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace WalkingStick
{
    public class WalkingStick : ModSystem
    {
        /// <summary>
        /// Each helper is created only in its side's start method and may stay null, which is why
        /// Dispose null-checks each one.
        /// </summary>
        private WalkingStickClient clientSys;
        private WalkingStickServer serverSys;
        private WalkingStickLanternLights lanternLightSys;

        /// <summary>
        /// Each is set only in its own side's start method; until then it is null, and the send
        /// helpers below then do nothing.
        /// </summary>
        private static IClientNetworkChannel cch;
        private static IServerNetworkChannel sch;

        // Channels of the flame, gas and gun/blade packets; the special sticks send on them and
        // register their own client handlers on them.
        public static IClientNetworkChannel FlameClientChannel { get; private set; }
        public static IServerNetworkChannel FlameServerChannel { get; private set; }
        public static IClientNetworkChannel GasClientChannel { get; private set; }
        public static IServerNetworkChannel GasServerChannel { get; private set; }
        public static IClientNetworkChannel GunClientChannel { get; private set; }
        public static IServerNetworkChannel GunServerChannel { get; private set; }

        /// <summary>The server's gun settings; on the client, as the server last sent them.</summary>
        public static WalkingStickGunConfig GunConfig { get; private set; } = new WalkingStickGunConfig();

        /// <summary>
        /// Kept for the hotkey handlers, which need the local player's held item.
        /// </summary>
        private ICoreClientAPI capi;

        /// <summary>
        /// Field numbers must agree on both sides; the server handler reads Code, Start and Speed
        /// but takes the entity from the sender, not from EntityId.
        /// </summary>
        [ProtoContract]
        public struct AnimCmd
        {
            [ProtoMember(1)] public long EntityId;   // 0 = self
            [ProtoMember(2)] public string Code;     // animation code
            [ProtoMember(3)] public bool Start;      // true = start, false = stop
            [ProtoMember(4)] public float Speed;     // optional speed 
        }

        /// <summary>
        /// Sent by the server through SendConfigTo; the client copies the three values into the
        /// Config properties.
        /// </summary>
        [ProtoContract]
        public struct ConfigSync
        {
            [ProtoMember(1)] public float WalkAdd;
            [ProtoMember(2)] public float HungerDelta;
            [ProtoMember(3)] public bool AutoStep;
        }

        // Getters
        public static float ConfigWalkAdd { get; private set; } = 0.05f;
        /// <summary>
        /// These defaults apply on a client until the first ConfigSync arrives; only the client
        /// handler assigns them, so on the server they keep these values.
        /// </summary>
        public static float ConfigHungerDelta { get; private set; } = -0.1f; // negative = costs hunger, positive = restores
        public static bool ConfigAutoStep { get; private set; } = false;

        /// <summary>
        /// Runs on both sides before the side-specific start methods, so the item classes are known
        /// when items load; the patch step guards itself against running twice.
        /// </summary>
        public override void Start(ICoreAPI api)
        {
            base.Start(api);

            // Register item class for tips + server logic
            api.RegisterItemClass("ItemWalkingStickSling", typeof(ItemWalkingStickSling));
            api.RegisterItemClass("ItemWalkingStickWitch", typeof(ItemWalkingStickWitch));
            api.RegisterItemClass("ItemWalkingStickArchitect", typeof(ItemWalkingStickArchitect));
            api.RegisterItemClass("ItemFennotraWalkingStick", typeof(ItemFennotraWalkingStick));
            api.RegisterItemClass("ItemWalkingStickGas", typeof(ItemWalkingStickGas));
            api.RegisterItemClass("ItemWalkingStickGun", typeof(ItemWalkingStickGun));
            api.RegisterItemClass("ItemWalkingStickHidden", typeof(ItemWalkingStickHidden));

            WalkingStickHarmony.EnsurePatchesApplied();
        }

        public override void StartClientSide(ICoreClientAPI capi)
        {
            // Message types are registered in the same order as on the server so their ids line
            // up; the client handles only ConfigSync, because AnimCmd only travels from client to
            // server.
            cch = capi.Network.RegisterChannel("walkingstick")
                           .RegisterMessageType<AnimCmd>()
                           .RegisterMessageType<ConfigSync>()
                           .SetMessageHandler<ConfigSync>(OnConfigSyncClient);

            FlameClientChannel = Register(capi.Network.RegisterChannel("walkingstick-flame"), FlameTypes);
            GasClientChannel = Register(capi.Network.RegisterChannel("walkingstick-gas"), GasTypes);
            // Besides the shared types, the gun channel brings the server's reload slot settings
            // down to the client.
            GunClientChannel = Register(capi.Network.RegisterChannel("walkingstick-gun"), GunTypes)
                           .SetMessageHandler<GunConfigSyncPacket>(OnGunConfigSyncClient);

            this.capi = capi;
            // G and R are default bindings; each handler inspects the held item and returns false
            // to let the key pass when it doesn't apply.
            capi.Input.RegisterHotKey("walkingstick-drawsheathe", "Walking stick: draw or sheathe", GlKeys.G, HotkeyType.CharacterControls);
            capi.Input.SetHotKeyHandler("walkingstick-drawsheathe", OnDrawSheatheKey);
            capi.Input.RegisterHotKey("walkingstick-reload", "Walking stick: reload the gun", GlKeys.R, HotkeyType.CharacterControls);
            capi.Input.SetHotKeyHandler("walkingstick-reload", OnReloadKey);

            clientSys = new WalkingStickClient(capi);
            lanternLightSys = new WalkingStickLanternLights(capi);
        }

        public override void StartServerSide(ICoreServerAPI sapi)
        {
            // Same registration order as the client; only AnimCmd is handled here because
            // ConfigSync goes the other way.
            sch = sapi.Network.RegisterChannel("walkingstick")
                           .RegisterMessageType<AnimCmd>()
                           .RegisterMessageType<ConfigSync>()
                           .SetMessageHandler<AnimCmd>(OnAnimCmdServer);

            FlameServerChannel = Register(sapi.Network.RegisterChannel("walkingstick-flame"), FlameTypes);
            GasServerChannel = Register(sapi.Network.RegisterChannel("walkingstick-gas"), GasTypes);
            // Gun and blade draw/sheathe requests both arrive on this channel and go to the item
            // classes' static handlers.
            GunServerChannel = Register(sapi.Network.RegisterChannel("walkingstick-gun"), GunTypes)
                           .SetMessageHandler<GunFirePacket>(ItemWalkingStickGun.OnFirePacketReceived)
                           .SetMessageHandler<GunReloadPacket>(ItemWalkingStickGun.OnReloadPacketReceived)
                           .SetMessageHandler<GunDrawSheathePacket>(ItemWalkingStickGun.OnDrawSheathePacketReceived)
                           .SetMessageHandler<BladeDrawSheathePacket>(ItemWalkingStickHidden.OnDrawSheathePacketReceived);

            // Loaded before anyone joins; OnPlayerNowPlaying then pushes the flags to each joining
            // client, and the gun item class gets the same instance.
            GunConfig = WalkingStickGunConfig.LoadOrCreate(sapi);
            ItemWalkingStickGun.SetGunConfig(GunConfig);
            sapi.Event.PlayerNowPlaying += OnPlayerNowPlaying;

            serverSys = new WalkingStickServer(sapi);
        }

        /// <summary>
        /// Shared by both start methods, which is what keeps each channel's type list identical on
        /// client and server.
        /// </summary>
        private static readonly System.Type[] FlameTypes = { typeof(FlameStartPacket), typeof(FlameLoopPacket), typeof(FlameStopPacket), typeof(FlameEmptyPacket) };
        private static readonly System.Type[] GasTypes = { typeof(GasLightStartPacket), typeof(GasLightStopPacket) };
        private static readonly System.Type[] GunTypes = { typeof(GunFirePacket), typeof(GunReloadPacket), typeof(GunDrawSheathePacket), typeof(BladeDrawSheathePacket), typeof(GunConfigSyncPacket) };

        // Both sides register the same types in the same order, so the packets decode.
        private static T Register<T>(T channel, System.Type[] types) where T : INetworkChannel
        {
            foreach (var type in types) channel.RegisterMessageType(type);
            // Returns the same channel so callers can chain SetMessageHandler onto it.
            return channel;
        }

        // Each joining player gets the server's gun settings, so its reload dialog shows the same slots.
        private static void OnPlayerNowPlaying(IServerPlayer sp)
        {
            // Only the two slot flags travel, addressed to this one player; the client rebuilds
            // its config from them.
            GunServerChannel?.SendPacket(new GunConfigSyncPacket
            {
                DisableWaddingSlot = GunConfig.DisableWaddingSlot,
                DisablePrimingSlot = GunConfig.DisablePrimingSlot
            }, sp);
        }

        private static void OnGunConfigSyncClient(GunConfigSyncPacket msg)
        {
            // A fresh config is built from just the two flags, so any other setting on the client
            // keeps whatever the constructor gives it.
            GunConfig = new WalkingStickGunConfig { DisableWaddingSlot = msg.DisableWaddingSlot, DisablePrimingSlot = msg.DisablePrimingSlot };
            ItemWalkingStickGun.SetGunConfig(GunConfig);
        }

        // The held sword or gun cane asks the server to draw or sheathe it; the server decides
        // from the player's hands.
        private bool OnDrawSheatheKey(KeyCombination keys)
        {
            // A null anywhere in the chain leaves the key unhandled.
            string path = capi.World.Player?.InventoryManager?.ActiveHotbarSlot?.Itemstack?.Collectible?.Code?.Path;
            if (path == null) return false;
            // A path beginning with walkingstick-gun, or exactly hidden-gun, sends a gun packet;
            // the three listed blade paths send a blade packet; anything else returns false so
            // other handlers see the key.
            if (path == "hidden-gun" || path.StartsWith("walkingstick-gun", System.StringComparison.Ordinal))
                GunClientChannel?.SendPacket(new GunDrawSheathePacket());
            else if (path == "hidden-blade" || path == "walkingstick-sheathed" || path == "walkingstick-sheath")
                GunClientChannel?.SendPacket(new BladeDrawSheathePacket());
            else return false;
            return true;
        }

        private bool OnReloadKey(KeyCombination keys)
        {
            var player = capi.World.Player;
            var stack = player?.InventoryManager?.ActiveHotbarSlot?.Itemstack;
            // Both the class and the exact path hidden-gun must match, so a walkingstick-gun item
            // can draw and sheathe with G but is not reloaded by this key.
            if (stack?.Collectible is not ItemWalkingStickGun gun || stack.Collectible.Code.Path != "hidden-gun") return false;
            gun.TriggerReload(player.Entity);
            return true;
        }

        public override void Dispose()
        {
            // Only the lantern helper is nulled after disposal; its Dispose unsubscribes from
            // chunk events and removes its lights.
            lanternLightSys?.Dispose();
            lanternLightSys = null;

            serverSys?.Dispose();
            clientSys?.Dispose();
        }

        // For client side to sends the animation out
        public static void SendAnimStart(string code, float speed = 1f)
        {
            // EntityId 0 marks the sender; while cch is null the call does nothing.
            cch?.SendPacket(new AnimCmd { EntityId = 0, Code = code, Start = true, Speed = speed });
        }

        public static void SendAnimStop(string code)
        {
            cch?.SendPacket(new AnimCmd { EntityId = 0, Code = code, Start = false, Speed = 0f });
        }

        // Send settings from server
        public static void SendConfigTo(IServerPlayer sp, float walkAdd, float hungerDelta, bool autoStep)
        {
            // Sent only to the given player; while sch is null the call does nothing.
            sch?.SendPacket(new ConfigSync { WalkAdd = walkAdd, HungerDelta = hungerDelta, AutoStep = autoStep }, sp);
        }

        private static void OnAnimCmdServer(IServerPlayer fromPlayer, AnimCmd msg)
        {
            // The sender's own animation manager is used; msg.EntityId is never read.
            var anim = (fromPlayer as IPlayer)?.Entity?.AnimManager;
            if (anim == null || string.IsNullOrEmpty(msg.Code)) return;

            if (msg.Start)
            {
                // A start for an animation that is already running does not call StartAnimation
                // again; it only updates the speed below.
                if (!anim.IsAnimationActive(msg.Code)) anim.StartAnimation(msg.Code);

                // Speed is applied only when positive and only if the code is in the active list
                // after the start, e.g. speed 1.5 sets AnimationSpeed to 1.5, while 0 keeps the
                // current speed.
                if (msg.Speed > 0f && anim.ActiveAnimationsByAnimCode.TryGetValue(msg.Code, out var a))
                {
                    a.AnimationSpeed = msg.Speed;
                }
            }
            else
            {
                // Stopping is skipped when the animation is not active, so a repeated stop does
                // nothing.
                if (anim.IsAnimationActive(msg.Code)) anim.StopAnimation(msg.Code);
            }
        }

        //  Client receives server settings
        private static void OnConfigSyncClient(ConfigSync msg)
        {
            ConfigWalkAdd = msg.WalkAdd;
            ConfigHungerDelta = msg.HungerDelta;
            ConfigAutoStep = msg.AutoStep;
        }
    }
}
