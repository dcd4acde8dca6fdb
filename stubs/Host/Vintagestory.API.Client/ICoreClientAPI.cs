// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    public delegate void ClientChatCommandDelegate(int groupId, CmdArgs args);

    public interface ICoreClientAPI : ICoreAPI
    {
        new IClientEventAPI Event { get; }
        new IClientNetworkAPI Network { get; }
        new IClientWorldAccessor World { get; }
        IInputAPI Input { get; }
        IGuiAPI Gui { get; }
        IRenderAPI Render { get; }
        IShaderAPI Shader { get; }
        ISettings Settings { get; }
        IAmbientManager Ambient { get; }
        /// <summary>The music track now playing, or null.</summary>
        IMusicTrack CurrentMusicTrack { get; }
        ITesselatorManager TesselatorManager { get; }
        /// <summary>True once the own player is ready in the world.</summary>
        bool PlayerReadyFired { get; }
        ITesselatorAPI Tesselator { get; }
        /// <summary>The managed thread id of the tesselation thread.</summary>
        int TesselationThreadId { get; }
        ITextureAtlasAPI BlockTextureAtlas { get; }
        ITextureAtlasAPI ItemTextureAtlas { get; }
        ITextureAtlasAPI EntityTextureAtlas { get; }
        /// <summary>Whether the player has hidden the GUI.</summary>
        bool HideGuis { get; }
        bool IsSinglePlayer { get; }
        bool IsGamePaused { get; }
        /// <summary>Pauses or resumes the game (single player).</summary>
        bool PauseGame(bool paused);
        long ElapsedMilliseconds { get; }
        long InWorldEllapsedMilliseconds { get; }
        void ShowChatMessage(string message);
        void TriggerIngameError(object sender, string errorCode, string text);
        void TriggerIngameDiscovery(object sender, string errorCode, string text);
        void TriggerChatMessage(string message);
        void SendChatMessage(string message, int groupId, string data = null);
        void SendChatMessage(string message, string data = null);
        bool RegisterCommand(string command, string descriptionMsg, string syntaxMsg, ClientChatCommandDelegate handler);
        /// <summary>Binds an entity renderer class to the name entity types give as their renderer.</summary>
        void RegisterEntityRendererClass(string className, System.Type rendererType);
    }
}
