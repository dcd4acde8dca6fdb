// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>The client's weather sounds; it keeps how much being in a room dampens sounds.</summary>
    public class WeatherSimulationSound
    {
        public static float roomVolumePitchLoss;
    }
}
