// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;

namespace Vintagestory.Common
{
    /// <summary>The client's events; renderers are kept per stage and RenderFrame calls them.</summary>
    public class ClientEventAPI : EventApiBase, IClientEventAPI
    {
        public event Action LevelFinalize;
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

        public readonly List<(IRenderer renderer, EnumRenderStage stage, string name)> Renderers = new List<(IRenderer, EnumRenderStage, string)>();

        public void RegisterRenderer(IRenderer renderer, EnumRenderStage renderStage, string profilingName = null) => Renderers.Add((renderer, renderStage, profilingName));
        public void UnregisterRenderer(IRenderer renderer, EnumRenderStage renderStage) => Renderers.RemoveAll(r => r.renderer == renderer && r.stage == renderStage);

        public void RenderFrame(float dt)
        {
            foreach (var r in Renderers.ToArray()) r.renderer.OnRenderFrame(dt, r.stage);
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
    }
}
