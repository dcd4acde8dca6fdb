// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Vintagestory.Common
{
    /// <summary>The stand-in client's API. Chat shown to the player is kept in ChatLines; a sent "/command" runs on the server as the client's player.</summary>
    public class ClientCoreAPI : CoreAPIBase, ICoreClientAPI
    {
        public ClientCoreAPI(string dataPath, AssetManager assets, NetworkHub hub) : base(dataPath, assets)
        {
            LoggerImpl = new LoggerBase("[Client] ");
            EventImpl = new ClientEventAPI();
            Vintagestory.Client.NoObf.ClientMain.ClassRegistry = Registered;
            worldImpl = Game = new Vintagestory.Client.NoObf.ClientMain(this);
            EventImpl.World = worldImpl;
            NetworkImpl = new ClientNetworkAPI(hub);
            GuiImpl = new GuiAPI(this);
            InputImpl.Fallback = GuiImpl.ToggleByHotkey;
            InputImpl.OnRegistered = Registered.Log.Add;
            Vintagestory.Client.ScreenManager.hotkeyManager = new Vintagestory.Client.HotkeyManager(InputImpl.HotKeys);
            RenderImpl = new RenderAPI(this);
            var guiProgram = ShaderImpl.NewShaderProgram();
            EventImpl.StageProgram = stage => stage == EnumRenderStage.Ortho ? guiProgram : null;
            PlayerControl = new Vintagestory.Client.NoObf.SystemPlayerControl(Game);
            SunMoonRenderer = new Vintagestory.Client.NoObf.SystemRenderSunMoon(Game, RenderImpl.UploadMesh(new MeshData()));
        }

        /// <summary>Turns block light values into colours: brightness (32 steps), hue (64) and saturation (8), each evenly from 0 to 1.</summary>
        public readonly Vintagestory.API.MathTools.ColorUtil.LightUtil LightUtil = new Vintagestory.API.MathTools.ColorUtil.LightUtil(
            Enumerable.Range(0, 32).Select(i => i / 31f).ToArray(), Enumerable.Range(0, 64).Select(i => i / 64f).ToArray(), Enumerable.Range(0, 8).Select(i => i / 7f).ToArray());
        readonly WorldImpl worldImpl;
        public override EnumAppSide Side => EnumAppSide.Client;
        public Vintagestory.Client.NoObf.ClientMain Game { get; }
        /// <summary>Sets the own player's controls from the held keys; the host runs it each client tick.</summary>
        public Vintagestory.Client.NoObf.SystemPlayerControl PlayerControl { get; }
        /// <summary>Draws the sun and moon; the host runs it each frame after the projection is set.</summary>
        public Vintagestory.Client.NoObf.SystemRenderSunMoon SunMoonRenderer { get; }
        public ClientEventAPI EventImpl { get; }
        public override EventApiBase EventBase => EventImpl;
        public override WorldImpl WorldImpl => worldImpl;
        public ClientNetworkAPI NetworkImpl { get; }
        public override INetworkAPI Network => NetworkImpl;
        public InputAPI InputImpl { get; } = new InputAPI();
        public IInputAPI Input => InputImpl;
        public void RegisterEntityRendererClass(string className, Type rendererType) => Registered.Add(Registered.EntityRendererClassNameToTypeMapping, "entityrenderer", className, rendererType);
        public GuiAPI GuiImpl { get; }
        public IGuiAPI Gui => GuiImpl;
        public RenderAPI RenderImpl { get; private set; }
        public IRenderAPI Render => RenderImpl;
        public ShaderAPI ShaderImpl { get; } = new ShaderAPI();
        public IShaderAPI Shader => ShaderImpl;
        public ClientSettings SettingsImpl { get; } = new ClientSettings();
        public ISettings Settings => SettingsImpl;
        public AmbientManager AmbientImpl { get; } = new AmbientManager();
        public IAmbientManager Ambient => AmbientImpl;
        public IMusicTrack CurrentMusicTrack { get; set; }
        ITesselatorManager tesselatorManager;
        public ITesselatorManager TesselatorManager => tesselatorManager ??= new TesselatorManager(Assets);
        public ITesselatorAPI Tesselator { get; } = new Tesselator();
        /// <summary>The stand-in tesselates on the calling thread and has no tesselation thread: -1.</summary>
        public int TesselationThreadId => -1;
        ITextureAtlasAPI blockTextureAtlas;
        public ITextureAtlasAPI BlockTextureAtlas => blockTextureAtlas ??= new TextureAtlasAPI(Assets);
        ITextureAtlasAPI itemTextureAtlas;
        public ITextureAtlasAPI ItemTextureAtlas => itemTextureAtlas ??= new TextureAtlasAPI(Assets);
        ITextureAtlasAPI entityTextureAtlas;
        public ITextureAtlasAPI EntityTextureAtlas => entityTextureAtlas ??= new TextureAtlasAPI(Assets);
        public bool HideGuis { get; set; }
        public readonly List<string> ChatLines = new List<string>();
        /// <summary>Set by the host: runs a "/command" line on the server for this client's player and returns its answer.</summary>
        public Func<string, string> SendToServer;

        IClientEventAPI ICoreClientAPI.Event => EventImpl;
        IClientNetworkAPI ICoreClientAPI.Network => NetworkImpl;
        IClientWorldAccessor ICoreClientAPI.World => worldImpl;
        public bool IsSinglePlayer { get; set; }
        public bool PlayerReadyFired { get; set; }
        public bool IsGamePaused { get; set; }
        public bool PauseGame(bool paused) { IsGamePaused = paused; return true; }
        public long ElapsedMilliseconds => EventImpl.ElapsedMilliseconds;
        public long InWorldEllapsedMilliseconds => EventImpl.ElapsedMilliseconds;

        public void ShowChatMessage(string message) => ChatLines.Add(message);

        /// <summary>The own player switches a control (a key of it goes down or up): the InWorldAction handlers, then the player's controls.</summary>
        public void PerformAction(EnumEntityAction action, bool on)
        {
            if (InputImpl.TriggerInWorldAction(action, on)) worldImpl.Player?.Entity?.Controls.PerformAction(action, on);
        }
        public void TriggerIngameError(object sender, string errorCode, string text) => ChatLines.Add(text ?? errorCode);
        public void TriggerIngameDiscovery(object sender, string errorCode, string text) => ChatLines.Add(text ?? errorCode);
        public void TriggerChatMessage(string message) => ChatLines.Add(message);

        /// <summary>Every chat line the client sent (after the send-chat handlers).</summary>
        public readonly List<string> SentChatMessages = new List<string>();

        public void SendChatMessage(string message, int groupId, string data = null)
        {
            if (!EventImpl.TriggerSendChatMessage(groupId, ref message)) return;
            SentChatMessages.Add(message);
            if (message.StartsWith("/") && SendToServer != null)
            {
                var answer = SendToServer(message);
                if (!string.IsNullOrEmpty(answer)) ChatLines.Add(answer);
            }
        }

        public void SendChatMessage(string message, string data = null) => SendChatMessage(message, 0, data);

        public bool RegisterCommand(string command, string descriptionMsg, string syntaxMsg, ClientChatCommandDelegate handler)
        {
            ChatCommandsImpl.Create(command).WithDescription(descriptionMsg).HandleWith(args =>
            {
                int before = ChatLines.Count;
                handler(args.Caller.FromChatGroupId, args.RawArgs);
                return TextCommandResult.Success(string.Join("\n", ChatLines.Skip(before)));
            });
            return true;
        }
    }
}
