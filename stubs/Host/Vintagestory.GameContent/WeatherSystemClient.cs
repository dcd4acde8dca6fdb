// Stand-in for the host game's API.
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>The client's weather: only the lightning flashes, which it ticks and renders each frame.</summary>
    public class WeatherSystemClient : WeatherSystemBase
    {
        public WeatherSimulationLightning simLightning;

        public override bool ShouldLoad(EnumAppSide forSide) => forSide == EnumAppSide.Client;

        public override void StartClientSide(ICoreClientAPI api)
        {
            simLightning = new WeatherSimulationLightning(api);
            api.Event.RegisterRenderer(simLightning, EnumRenderStage.Opaque, "lightning");
        }
    }
}
