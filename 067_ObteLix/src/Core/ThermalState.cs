/*
 * Tracks one integer temperature that moves toward a target at 50 degrees per second, stopping
 * exactly at the target, and saves it under a single tree key.
 */
using Vintagestory.API.Datastructures;

namespace ObteLix.Core;

public class ThermalState
{
    public const int AMBIENT_TEMPERATURE = 20;
    private const float HEAT_GAIN_RATE = 50f; // Degrees per second

    public int CurrentTemperature { get; set; } = AMBIENT_TEMPERATURE;
    public int PreviousTemperature { get; set; } = AMBIENT_TEMPERATURE;

    public void UpdateTemperature(int targetTemp, float deltaTime)
    {
        PreviousTemperature = CurrentTemperature;

        if (CurrentTemperature < targetTemp)
        {
            // The step is truncated to whole degrees, so a 0.016 s frame gives (int)0.8 = 0 and
            // changes nothing, while 0.5 s gives 25.
            var heatIncrease = (int)(HEAT_GAIN_RATE * deltaTime);
            CurrentTemperature = System.Math.Min(CurrentTemperature + heatIncrease, targetTemp);
        }
        else if (CurrentTemperature > targetTemp)
        {
            var heatDecrease = (int)(HEAT_GAIN_RATE * deltaTime);
            CurrentTemperature = System.Math.Max(CurrentTemperature - heatDecrease, targetTemp);
        }
    }

    public void WriteToTree(ITreeAttribute tree)
    {
        tree.SetInt("thermalTemp", CurrentTemperature);
    }

    public void ReadFromTree(ITreeAttribute tree)
    {
        CurrentTemperature = tree.GetInt("thermalTemp", AMBIENT_TEMPERATURE);
        // PreviousTemperature is not saved, so after loading it equals the current value.
        PreviousTemperature = CurrentTemperature;
    }
}
