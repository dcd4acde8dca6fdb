// Stand-in for the host game's API.
using System;
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    public delegate void ClientPlayerDelegate(IClientPlayer byPlayer);
    public delegate bool ActionBoolReturn();
    public delegate bool IsPlayerReadyDelegate(ref EnumHandling handling);
    public delegate void KeyEventDelegate(KeyEvent e);
    public delegate void ChatLineDelegate(int groupId, ref string message, ref EnumHandling handled);
    public delegate void MouseEventDelegate(MouseEvent e);
    public delegate void MouseWheelEventDelegate(MouseWheelEventArgs e);

    public interface IClientEventAPI : IEventAPI
    {
        event Action LevelFinalize;
        /// <summary>Adds a particle spawner that runs on the particle thread while it returns true.</summary>
        void RegisterAsyncParticleSpawner(ContinousParticleSpawnTaskDelegate handler);
        /// <summary>A block of the client's world changed.</summary>
        event BlockChangedDelegate BlockChanged;
        /// <summary>Shaders are to be loaded anew; each subscriber answers whether its shaders compiled.</summary>
        event ActionBoolReturn ReloadShader;
        /// <summary>Shapes were reloaded from the assets.</summary>
        event Action ReloadShapes;
        event Action BlockTexturesLoaded;
        event Action LeaveWorld;
        event Action LeftWorld;
        event ClientPlayerDelegate PlayerJoin;
        event ClientPlayerDelegate PlayerLeave;
        event ClientPlayerDelegate PlayerEntitySpawn;
        event ClientPlayerDelegate PlayerEntityDespawn;
        event KeyEventDelegate KeyDown;
        event KeyEventDelegate KeyUp;
        event MouseEventDelegate MouseDown;
        event MouseEventDelegate MouseUp;
        event MouseEventDelegate MouseMove;
        event MouseWheelEventDelegate MouseWheelMove;
        event IsPlayerReadyDelegate IsPlayerReady;
        event ChatLineDelegate OnSendChatMessage;
        event Func<ActiveSlotChangeEventArgs, EnumHandling> BeforeActiveSlotChanged;
        event ChunkDirtyDelegate ChunkDirty;
        void RegisterRenderer(IRenderer renderer, EnumRenderStage renderStage, string profilingName = null);
        void UnregisterRenderer(IRenderer renderer, EnumRenderStage renderStage);
    }
}
