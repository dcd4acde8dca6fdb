/*
 * Wires the mod together on each side. The client registers the toolbelt inventory class and loads
 * the client config. It then builds belt detection, the slot GUI, a lighting injector and three
 * opaque-stage renderers that share the body renderer's SlotTransformManager. The input handler
 * comes last because it needs the detector, the GUI and the body renderer. The server registers
 * the same inventory class and builds its config, its logic and its commands with a slot count of
 * 4. Dispose tears down whatever either side created and skips the fields that side left null.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace Toolbelt
{
    /// <summary>
    /// Main mod entry point.
    /// </summary>
    public class ToolbeltModSystem : ModSystem
    {
        private InputHandler inputHandler;
        private BeltDetect beltDetect;
        private GuiHandler guiHandler;
        private ToolbeltServer toolbeltServer;
        private ToolbeltBodyRenderer bodyRenderer;
        private ToolbeltRemoteBodyRenderer remoteBodyRenderer;
        private ToolbeltTransformSyncClient transformSyncClient;
        private ToolbeltCommandSystem commandSystem;
        private ToolbeltClientConfig clientConfig;
        private ToolbeltBeltLightInjector beltLightInjector;

        // ---- Client ----

        public override void StartClientSide(ICoreClientAPI api)
        {
            base.StartClientSide(api);

            // Registration happens on both client and server, before anything creates or opens a
            // toolbelt inventory.
            ToolbeltInventoryClassRegister.EnsureRegistered(api);

            clientConfig     = ToolbeltClientConfig.LoadOrCreate(api);
            beltDetect       = new BeltDetect(api);
            guiHandler       = new GuiHandler(api, clientConfig);
            bodyRenderer     = new ToolbeltBodyRenderer(api);

            api.Event.RegisterRenderer(
                bodyRenderer,
                EnumRenderStage.Opaque,
                "toolbelt.bodytools"
            );

            // This must follow bodyRenderer because it reuses that renderer's
            // SlotTransformManager, and so does the sync client below.
            remoteBodyRenderer = new ToolbeltRemoteBodyRenderer(api, bodyRenderer.SlotTransformManager);
            api.Event.RegisterRenderer(
                remoteBodyRenderer,
                EnumRenderStage.Opaque,
                "toolbelt.remote.bodytools"
            );

            transformSyncClient = new ToolbeltTransformSyncClient(api, bodyRenderer.SlotTransformManager);
            api.Event.RegisterRenderer(
                transformSyncClient,
                EnumRenderStage.Opaque,
                "toolbelt.transformsync"
            );

            beltLightInjector = new ToolbeltBeltLightInjector(api);

            inputHandler = new InputHandler(api, beltDetect, guiHandler, bodyRenderer);
        }

        // ---- Server ----

        public override void StartServerSide(ICoreServerAPI api)
        {
            base.StartServerSide(api);

            ToolbeltInventoryClassRegister.EnsureRegistered(api);

            // The 4 passed to the config, the server and the commands matches GuiHandler's cap of
            // four visible slots.
            var serverConfig = ToolbeltServerConfig.LoadOrCreate(api, 4);
            toolbeltServer   = new ToolbeltServer(api, 4, serverConfig);

            commandSystem = new ToolbeltCommandSystem(api, toolbeltServer, 4);
        }

        // ---- Shared ----

        public override void Dispose()
        {
            // The input handler is disposed first so its hotkeys stop calling into the GUI and the
            // detector before those are disposed.
            inputHandler?.Dispose();
            inputHandler = null;

            transformSyncClient?.Dispose();
            transformSyncClient = null;

            guiHandler?.Dispose();
            guiHandler = null;

            beltDetect?.Dispose();
            beltDetect = null;

            commandSystem?.Dispose();
            commandSystem = null;

            toolbeltServer?.Dispose();
            toolbeltServer = null;

            remoteBodyRenderer?.Dispose();
            remoteBodyRenderer = null;

            bodyRenderer?.Dispose();
            bodyRenderer = null;

            beltLightInjector?.Dispose();
            beltLightInjector = null;

            // The client config has no Dispose call; only the reference is dropped.
            clientConfig = null;

            base.Dispose();
        }
    }
}
