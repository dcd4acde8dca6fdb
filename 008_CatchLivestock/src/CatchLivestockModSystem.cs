/*
 * Wires the mod into the game's lifecycle. Start runs on both sides and installs the Harmony
 * patches. StartClientSide loads the client config, opens the client network channel, and builds
 * the input, mouse, hotbar-lock and animation pieces. StartServerSide loads the server config,
 * opens the server channel and creates a server-side hotbar lock. Dispose tears all of this down,
 * disposing the per-instance handlers and then resetting the static network, animation, config and
 * Harmony state.
 */
using CatchLivestock;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using ProtoBuf;

namespace CatchLivestock
{
    public class CatchLivestockModSystem : ModSystem
    {
        /// <summary>
        /// These client handlers stay null when only StartServerSide runs, and the server lock
        /// stays null when only StartClientSide runs, which is why Dispose null-checks each field
        /// before disposing it.
        /// </summary>
        MouseHandler mouseHandler;
        HotbarSlotLock clientHotbarLock;
        /// <summary>
        /// The same HotbarSlotLock class is built once with the client API and once with the server
        /// API, so each side keeps its own instance here.
        /// </summary>
        HotbarSlotLock serverHotbarLock;
        HotbarDragLock hotbarDragLock;
        InputHandler inputHandler;
        public override void Start(ICoreAPI api)
        {
            base.Start(api);
            CatchLivestockHarmony.Init(api);
        }

        public override void StartClientSide(ICoreClientAPI capi)
        {
            base.StartClientSide(capi);
            CatchLivestockClientConfig.LoadOrCreateClientConfig(capi);
            inputHandler = new InputHandler(capi);
            // Register network channel for CatchLivestock
            CatchLivestock.Network.StartClientSide(capi);
            CatchLivestockAnimations.StartClientSide(capi);
            clientHotbarLock = new HotbarSlotLock(capi);
            hotbarDragLock = new HotbarDragLock(capi);
            mouseHandler = new MouseHandler(capi);
        }

        public override void StartServerSide(ICoreServerAPI sapi)
        {
            base.StartServerSide(sapi);
            CatchLivestockConfig.LoadOrCreateServerConfig(sapi);
            // Register network channel for CatchLivestock
            CatchLivestock.Network.StartServerSide(sapi);
            serverHotbarLock = new HotbarSlotLock(sapi);
        }

        public override void Dispose()
        {
            if (mouseHandler != null)
            {
                mouseHandler.Dispose();
                mouseHandler = null;
            }
            if (hotbarDragLock != null)
            {
                hotbarDragLock.Dispose();
                hotbarDragLock = null;
            }
            if (clientHotbarLock != null)
            {
                clientHotbarLock.Dispose();
                clientHotbarLock = null;
            }
            if (serverHotbarLock != null)
            {
                serverHotbarLock.Dispose();
                serverHotbarLock = null;
            }
            if (inputHandler != null)
            {
                inputHandler.Dispose();
                inputHandler = null;
            }
            CatchLivestockAnimations.Dispose();
            CatchLivestock.Network.Dispose();
            CatchLivestockConfig.ResetToDefaults();
            CatchLivestockClientConfig.ResetToDefaults();
            CatchLivestockHarmony.Dispose();
            base.Dispose();
        }
    }
}
