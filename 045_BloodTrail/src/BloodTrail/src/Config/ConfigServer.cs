using System;
using ConfigLib;
using Vintagestory.API.Common;

namespace BloodTrail.src.Config;
public class ConfigServer : IModConfig
{
    // How long the entity will bleed before stopping
    public int BleedingDuration { get; set; } = 13;
    // Only caused by the player (Damage)
    public bool CausedByPlayer { get; set; } = true;
    // Damage at wich start bleeding
    public float DamageThreshold { get; set; } = 1f;
    // 0-100
    private int _bleedingChance = 100;
    public int BleedingChance
    {
        get => _bleedingChance;
        set => _bleedingChance = Math.Clamp(value, 0, 100);
    }
    // Toggle settings regarding DoT
    public bool BleedDamageEnabled { get; set; } = false;
    // DOT Tick
    public float BleedDamageTick { get; set; } = 1f;
    // DOT damage
    public float BleedDamage { get; set; } = 0.17f;

    /// <summary>
    /// Used by ModConfig through reflection with exactly an API and a previous config; new settings
    /// must be copied here to survive load and save.
    /// </summary>
    public ConfigServer(ICoreAPI api, ConfigServer previousConfig = null)
    {
        if (previousConfig != null)
        {
            BleedingDuration = previousConfig.BleedingDuration;
            CausedByPlayer = previousConfig.CausedByPlayer;
            DamageThreshold = previousConfig.DamageThreshold;
            BleedingChance = previousConfig.BleedingChance;
            BleedDamageEnabled = previousConfig.BleedDamageEnabled;
            BleedDamageTick = previousConfig.BleedDamageTick;
            BleedDamage = previousConfig.BleedDamage;
        }
    }
}
