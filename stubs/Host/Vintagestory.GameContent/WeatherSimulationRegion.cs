// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>The weather of one map region: its current weather event (e.g. "heavythunderstorm").</summary>
    public class WeatherSimulationRegion
    {
        public WeatherEvent CurWeatherEvent = new WeatherEvent();
        /// <summary>How many weather updates were sent to the clients.</summary>
        public int UpdatePacketsSent;

        public void SetWeatherEvent(string code, bool forceUpdate)
        {
            CurWeatherEvent = new WeatherEvent { Code = code };
        }

        public void TickEvery25ms(float dt) { if (CurWeatherEvent.Active) CurWeatherEvent.SecondsActive += dt; }

        public void sendWeatherUpdatePacket() => UpdatePacketsSent++;
    }

    /// <summary>A weather event such as a storm; whether it may end and whether it began.</summary>
    public class WeatherEvent
    {
        public string Code;
        public bool AllowStop = true;
        public bool Active;
        public float SecondsActive;
        public void OnBeginUse() => Active = true;
    }
}
