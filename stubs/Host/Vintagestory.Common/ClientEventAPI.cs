// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Vintagestory.Common
{
    /// <summary>The client's events; renderers are kept per stage and RenderFrame calls them.</summary>
    public class ClientEventAPI : EventApiBase, IClientEventAPI
    {
        /// <summary>The async particle spawners registered; particles are not drawn, so nothing runs them.</summary>
        public readonly System.Collections.Generic.List<Vintagestory.API.Client.ContinousParticleSpawnTaskDelegate> AsyncParticleSpawners = new System.Collections.Generic.List<Vintagestory.API.Client.ContinousParticleSpawnTaskDelegate>();
        public void RegisterAsyncParticleSpawner(Vintagestory.API.Client.ContinousParticleSpawnTaskDelegate handler) => AsyncParticleSpawners.Add(handler);
        public event Action LevelFinalize;
        public event BlockChangedDelegate BlockChanged;
        public void TriggerBlockChanged(Vintagestory.API.MathTools.BlockPos pos, Block oldBlock) => BlockChanged?.Invoke(pos, oldBlock);
        public event ActionBoolReturn ReloadShader;
        public event Action ReloadShapes;
        public event Action BlockTexturesLoaded;
        public event Action LeaveWorld;
        public event Action LeftWorld;
        public event ClientPlayerDelegate PlayerJoin;
        public event ClientPlayerDelegate PlayerLeave;
        public event ClientPlayerDelegate PlayerEntitySpawn;
        public event ClientPlayerDelegate PlayerEntityDespawn;
        public event KeyEventDelegate KeyDown;
        public event KeyEventDelegate KeyUp;
        public event MouseEventDelegate MouseDown;
        public event MouseEventDelegate MouseUp;
        public event MouseEventDelegate MouseMove;
        public event MouseWheelEventDelegate MouseWheelMove;
        public event IsPlayerReadyDelegate IsPlayerReady;
        public event ChatLineDelegate OnSendChatMessage;
        public event Func<ActiveSlotChangeEventArgs, EnumHandling> BeforeActiveSlotChanged;
        public event ChunkDirtyDelegate ChunkDirty;
        public void TriggerChunkDirty(Vintagestory.API.MathTools.Vec3i chunkCoord, IWorldChunk chunk, EnumChunkDirtyReason reason) => ChunkDirty?.Invoke(chunkCoord, chunk, reason);

        public readonly List<(IRenderer renderer, EnumRenderStage stage, string name)> Renderers = new List<(IRenderer, EnumRenderStage, string)>();

        public void RegisterRenderer(IRenderer renderer, EnumRenderStage renderStage, string profilingName = null) => Renderers.Add((renderer, renderStage, profilingName));
        public void UnregisterRenderer(IRenderer renderer, EnumRenderStage renderStage) => Renderers.RemoveAll(r => r.renderer == renderer && r.stage == renderStage);

        /// <summary>The program the host has in use while a stage's renderers run (the GUI program in Ortho); none when it gives null.</summary>
        public Func<EnumRenderStage, IShaderProgram> StageProgram;

        public void RenderFrame(float dt)
        {
            // Renderers run in registration order across every stage, and RenderOrder is never
            // read, whereas the host draws stage by stage and orders each stage's renderers by
            // RenderOrder.
            foreach (var r in Renderers.ToArray())
            {
                var program = StageProgram?.Invoke(r.stage);
                program?.Use();
                r.renderer.OnRenderFrame(dt, r.stage);
                program?.Stop();
            }
        }

        /// <summary>Asks every subscriber to load its shaders anew; false when one failed.</summary>
        public bool TriggerReloadShader()
        {
            bool ok = true;
            if (ReloadShader != null) foreach (ActionBoolReturn d in ReloadShader.GetInvocationList()) ok &= d();
            return ok;
        }

        /// <summary>Lets each handler see (and change) a chat line the client sends; false when one prevented sending it.</summary>
        public bool TriggerSendChatMessage(int groupId, ref string message)
        {
            var handled = EnumHandling.PassThrough;
            if (OnSendChatMessage == null) return true;
            foreach (ChatLineDelegate d in OnSendChatMessage.GetInvocationList())
            {
                d(groupId, ref message, ref handled);
                if (handled == EnumHandling.PreventSubsequent) break;
            }
            return handled != EnumHandling.PreventDefault && handled != EnumHandling.PreventSubsequent;
        }

        public void TriggerLevelFinalize() => LevelFinalize?.Invoke();
        public void TriggerBlockTexturesLoaded() => BlockTexturesLoaded?.Invoke();
        public void TriggerLeaveWorld() { LeaveWorld?.Invoke(); LeftWorld?.Invoke(); }
        public void TriggerPlayerJoin(IClientPlayer p) => PlayerJoin?.Invoke(p);
        public void TriggerPlayerLeave(IClientPlayer p) => PlayerLeave?.Invoke(p);
        public void TriggerPlayerEntitySpawn(IClientPlayer p) => PlayerEntitySpawn?.Invoke(p);
        public void TriggerPlayerEntityDespawn(IClientPlayer p) => PlayerEntityDespawn?.Invoke(p);
        public void TriggerKeyDown(KeyEvent e) => KeyDown?.Invoke(e);
        public void TriggerKeyUp(KeyEvent e) => KeyUp?.Invoke(e);
        public void TriggerMouseDown(MouseEvent e) => MouseDown?.Invoke(e);
        public void TriggerMouseUp(MouseEvent e) => MouseUp?.Invoke(e);
        public void TriggerMouseMove(MouseEvent e) => MouseMove?.Invoke(e);
        public void TriggerMouseWheelMove(MouseWheelEventArgs e) => MouseWheelMove?.Invoke(e);

        /// <summary>Asks each handler whether the own player is ready, until one says PreventSubsequent.</summary>
        public void TriggerIsPlayerReady()
        {
            if (IsPlayerReady == null) return;
            var handling = EnumHandling.PassThrough;
            foreach (IsPlayerReadyDelegate d in IsPlayerReady.GetInvocationList())
            {
                d(ref handling);
                if (handling == EnumHandling.PreventSubsequent) break;
            }
        }

        /// <summary>Asks the handlers before the active hotbar slot changes; false when one refused it.</summary>
        public bool TriggerBeforeActiveSlotChanged(ActiveSlotChangeEventArgs args)
        {
            if (BeforeActiveSlotChanged == null) return true;
            foreach (Func<ActiveSlotChangeEventArgs, EnumHandling> d in BeforeActiveSlotChanged.GetInvocationList())
                if (d(args) != EnumHandling.PassThrough) return false;
            return true;
        }
    }
}
