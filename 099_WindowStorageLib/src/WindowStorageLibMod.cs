/*
 * Registers the window storage block and block-entity classes, plus one network channel through
 * which a packet tells clients to play the open or closed animation on a batch of these blocks.
 * Start runs on both sides and loads the config before anything reads AnimationSpeed. The server
 * side only registers the channel, while the client side also handles each LinkedOpenPacket by
 * reading its Positions as flat x, y, z triples.
 */
using ProtoBuf;
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace WindowStorageLib
{
    /// <summary>
    /// Public fields are serialized implicitly, so server and client must share this exact class
    /// shape.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class LinkedOpenPacket
    {
        /// <summary>
        /// Flat coordinate triples, e.g. {1,2,3,4,5,6} names blocks (1,2,3) and (4,5,6).
        /// </summary>
        public int[] Positions;
        public bool IsOpen;
    }

    public class WindowStorageLibMod : ModSystem
    {
        /// <summary>
        /// Static references are set during side startup and stay null until then.
        /// </summary>
        public static IServerNetworkChannel ServerChannel;
        public static IClientNetworkChannel ClientChannel;

        public override void Start(ICoreAPI api)
        {
            base.Start(api);
            
            // Load config early
            WindowStorageLibConfig.Load(api);
            
            // Log that the mod has loaded
            api.Logger.Notification("[WindowStorageLib] Mod loaded successfully");

            // Log config values to verify
            api.Logger.Debug("[WindowStorageLib] Config values:");
            api.Logger.Debug("  Animation Speed: {0}", WindowStorageLibConfig.Current.AnimationSpeed);
            
            // Register block class
            api.RegisterBlockClass("BlockWindowStorageLib", typeof(BlockWindowStorageLib));
            
            // Register block entity class
            api.RegisterBlockEntityClass("BEWindowStorageLib", typeof(BEWindowStorageLib));
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            // The channel name and message type must match on both sides for packets to decode.
            ServerChannel = api.Network.RegisterChannel("windowstoragelib-linkedopen")
                .RegisterMessageType<LinkedOpenPacket>();
        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            ClientChannel = api.Network.RegisterChannel("windowstoragelib-linkedopen")
                .RegisterMessageType<LinkedOpenPacket>()
                .SetMessageHandler<LinkedOpenPacket>((packet) =>
                {
                    if (packet?.Positions == null) return;
                    // The i + 2 bound stops at the last full triple, so with length 7 two blocks
                    // are handled and the stray value is ignored.
                    for (int i = 0; i + 2 < packet.Positions.Length; i += 3)
                    {
                        var pos = new BlockPos(packet.Positions[i], packet.Positions[i + 1], packet.Positions[i + 2]);
                        // Positions not holding this block entity type are skipped.
                        var be = api.World.BlockAccessor.GetBlockEntity(pos) as BEWindowStorageLib;
                        if (be != null)
                        {
                            // The animation util may not exist yet on the client, so it is created
                            // on demand before use.
                            if (be.AnimHandler?.animUtil == null)
                                be.AnimHandler?.InitializeAnimationUtil();
                            if (be.AnimHandler?.animUtil != null)
                            {
                                // Both states are stopped so the new animation does not run
                                // alongside the old one.
                                be.AnimHandler.animUtil.StopAnimation("open");
                                be.AnimHandler.animUtil.StopAnimation("closed");
                                be.AnimHandler.animUtil.StartAnimation(new AnimationMetaData()
                                {
                                    Animation = packet.IsOpen ? "open" : "closed",
                                    Code = packet.IsOpen ? "open" : "closed",
                                    AnimationSpeed = WindowStorageLibConfig.Current.AnimationSpeed,
                                    EaseInSpeed = WindowStorageLibConfig.Current.AnimationSpeed,
                                    EaseOutSpeed = WindowStorageLibConfig.Current.AnimationSpeed
                                });
                                // The slide sound plays only when an animation actually started.
                                be.SoundHandler?.PlaySlideSound();
                            }
                        }
                    }
                });
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
