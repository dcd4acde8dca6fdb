using System.Numerics;
using ConfigLib;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace BloodTrail.src.Config;
/// <summary>
/// Values are only clamped where the settings menu writes them; hand-edited file values are used as
/// they are.
/// </summary>
public class ConfigClient : IModConfig
{
    // Bleed Tick In Milliseconds
    public int BleedTickInMS { get; set; } = 80;
    // How long the blood will stay
    public float BloodDuration { get; set; } = 10f;
    // How long the blood will stay after the entity died
    public float BleedDurationAfterDeath { get; set; } = 3f;
    // How long the blood will stay under rain
    public float BloodDurationUnderRain { get; set; } = 5f;
    // Min particles in one batch that is spawned every n-th tick
    public int MinBloodParticlesAmount { get; set; } = 1;
    // Min particles in one batch that is spawned every n-th tick while running
    public int MinBloodParticleAmountRunning { get; set; } = 3;
    // Max particles in one batch that is spawned every n-th tick
    public int MaxBloodParticlesAmount { get; set; } = 3;
    // Max particles in one batch that is spawned every n-th tick while running
    public int MaxBloodParticlesAmountRunning { get; set; } = 7;
    // Min particle size
    public float MinBloodParticlesSize { get; set; } = 0.3f;
    // Max particle size
    public float MaxBloodParticlesSize { get; set; } = 0.6f;
    // Max particle size while char is running
    public float MaxBloodParticlesSizeRunning { get; set; } = 0.8f;
    // The wideness of a blood trail
    public float BloodSpread { get; set; } = 0.05f;
    // Enable/Disable the disappearence of blood particles under the water at a further distance
    public bool DisappearInWater { get; set; } = true;
    // Enable/Disable the disappearence of blood particles under the rain
    public bool AffectedByRain { get; set; } = true;
    // Enable/Disable additionl blood particles while running
    public bool AffectedByRunning { get; set; } = true;
    // Enable/Disable the reduction in bleeding particles after a certain time passed / how long does the blood trail stay on screen
    public bool BleedEffect { get; set; } = true;
    public bool ConfettiBlood { get; set; }
    public bool RainbowBlood { get; set; }
    /// <summary>
    /// Components are red, green, blue and alpha, as edited by the ImGui colour picker.
    /// </summary>
    public Vector4 BloodParticlesColor { get; set; } = new Vector4(1, 0, 0, 13);

    /// <summary>
    /// Configs are copied field by field through this constructor, which ModConfig calls via
    /// reflection with the API and the previous config; every new setting must be copied here or it
    /// resets on each load.
    /// </summary>
    public ConfigClient(ICoreAPI api, ConfigClient previousConfig = null)
    {
        if (previousConfig != null)
        {
            BleedEffect = previousConfig.BleedEffect;

            BleedTickInMS = previousConfig.BleedTickInMS;
            BloodDuration = previousConfig.BloodDuration;
            BleedDurationAfterDeath = previousConfig.BleedDurationAfterDeath;
            BloodDurationUnderRain = previousConfig.BloodDurationUnderRain;

            MinBloodParticlesAmount = previousConfig.MinBloodParticlesAmount;
            MinBloodParticleAmountRunning = previousConfig.MinBloodParticleAmountRunning;
            MaxBloodParticlesAmount = previousConfig.MaxBloodParticlesAmount;
            MaxBloodParticlesAmountRunning = previousConfig.MaxBloodParticlesAmountRunning;

            MinBloodParticlesSize = previousConfig.MinBloodParticlesSize;
            MaxBloodParticlesSize = previousConfig.MaxBloodParticlesSize;
            MaxBloodParticlesSizeRunning = previousConfig.MaxBloodParticlesSizeRunning;

            BloodSpread = previousConfig.BloodSpread;

            DisappearInWater = previousConfig.DisappearInWater;
            AffectedByRain = previousConfig.AffectedByRain;
            AffectedByRunning = previousConfig.AffectedByRunning;

            ConfettiBlood = previousConfig.ConfettiBlood;
            RainbowBlood = previousConfig.RainbowBlood;
            BloodParticlesColor = previousConfig.BloodParticlesColor;
        }
    }
}
