using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace WalkingStick
{
    public class WalkingStick : ModSystem
    {
        private WalkingStickClient clientSys;
        private WalkingStickServer serverSys;
        private WalkingStickLanternLights lanternLightSys;

        private static IClientNetworkChannel cch;
        private static IServerNetworkChannel sch;

        [ProtoContract]
        public struct AnimCmd
        {
            /// <summary>
            /// The server always resolves the entity from the sending player, so this field is not
            /// read when handling the packet.
            /// </summary>
            [ProtoMember(1)] public long EntityId;   // 0 = self
            [ProtoMember(2)] public string Code;     // animation code
            [ProtoMember(3)] public bool Start;      // true = start, false = stop
            [ProtoMember(4)] public float Speed;     // optional speed 
        }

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
        /// Default used until the server sends a ConfigSync; the client overwrites all three values
        /// on receipt.
        /// </summary>
        public static float ConfigHungerDelta { get; private set; } = -0.1f; // negative = costs hunger, positive = restores
        public static bool ConfigAutoStep { get; private set; } = false;

        public override void Start(ICoreAPI api)
        {
            base.Start(api);

            // Register item class for tips + server logic
            api.RegisterItemClass("ItemWalkingStickSling", typeof(ItemWalkingStickSling));
            api.RegisterItemClass("ItemWalkingStickWitch", typeof(ItemWalkingStickWitch));
            api.RegisterItemClass("ItemWalkingStickArchitect", typeof(ItemWalkingStickArchitect));

            // Start runs on both sides, so the guard inside keeps Harmony patches from being
            // applied twice in one process.
            WalkingStickHarmony.EnsurePatchesApplied();
        }

        public override void StartClientSide(ICoreClientAPI capi)
        {
            // Both sides must register the same message types in the same order on the same
            // channel name for packets to decode.
            cch = capi.Network.RegisterChannel("walkingstick")
                           .RegisterMessageType<AnimCmd>()
                           .RegisterMessageType<ConfigSync>()
                           .SetMessageHandler<ConfigSync>(OnConfigSyncClient);

            clientSys = new WalkingStickClient(capi);
            lanternLightSys = new WalkingStickLanternLights(capi);
        }

        public override void StartServerSide(ICoreServerAPI sapi)
        {
            sch = sapi.Network.RegisterChannel("walkingstick")
                           .RegisterMessageType<AnimCmd>()
                           .RegisterMessageType<ConfigSync>()
                           .SetMessageHandler<AnimCmd>(OnAnimCmdServer);

            serverSys = new WalkingStickServer(sapi);
        }

        public override void Dispose()
        {
            lanternLightSys?.Dispose();
            lanternLightSys = null;

            serverSys?.Dispose();
            clientSys?.Dispose();
        }

        // For client side to sends the animation out
        public static void SendAnimStart(string code, float speed = 1f)
        {
            cch?.SendPacket(new AnimCmd { EntityId = 0, Code = code, Start = true, Speed = speed });
        }

        public static void SendAnimStop(string code)
        {
            cch?.SendPacket(new AnimCmd { EntityId = 0, Code = code, Start = false, Speed = 0f });
        }

        // Send settings from server
        public static void SendConfigTo(IServerPlayer sp, float walkAdd, float hungerDelta, bool autoStep)
        {
            sch?.SendPacket(new ConfigSync { WalkAdd = walkAdd, HungerDelta = hungerDelta, AutoStep = autoStep }, sp);
        }

        private static void OnAnimCmdServer(IServerPlayer fromPlayer, AnimCmd msg)
        {
            var anim = (fromPlayer as IPlayer)?.Entity?.AnimManager;
            // Empty codes are dropped because they name no animation to start or stop.
            if (anim == null || string.IsNullOrEmpty(msg.Code)) return;

            if (msg.Start)
            {
                // Starting only when inactive avoids restarting an animation that is already
                // running.
                if (!anim.IsAnimationActive(msg.Code)) anim.StartAnimation(msg.Code);

                // A zero or negative speed keeps the animation's current speed.
                if (msg.Speed > 0f && anim.ActiveAnimationsByAnimCode.TryGetValue(msg.Code, out var a))
                {
                    a.AnimationSpeed = msg.Speed;
                }
            }
            else
            {
                // Stop is sent with speed 0, which is ignored since only the Start branch reads
                // Speed.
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
