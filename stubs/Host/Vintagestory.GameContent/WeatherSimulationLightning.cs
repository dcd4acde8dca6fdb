// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Client;

namespace Vintagestory.GameContent
{
    /// <summary>Holds the live lightning flashes: each frame every flash ticks and renders, dead ones are dropped.</summary>
    public class WeatherSimulationLightning : IRenderer
    {
        readonly ICoreClientAPI capi;
        public List<LightningFlash> lightningFlashes = new List<LightningFlash>();

        public WeatherSimulationLightning(ICoreClientAPI capi) { this.capi = capi; }

        public double RenderOrder => 0.35;
        public int RenderRange => 9999;

        public void OnRenderFrame(float dt, EnumRenderStage stage)
        {
            foreach (var flash in lightningFlashes.ToArray())
            {
                flash.GameTick(dt);
                flash.Render(dt);
                if (!flash.Alive) { flash.Dispose(); lightningFlashes.Remove(flash); }
            }
        }

        public void Dispose() { }
    }
}
