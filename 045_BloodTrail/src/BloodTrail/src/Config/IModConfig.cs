namespace BloodTrail.src.Config;

/// <summary>Marks the config classes that ModConfig reads and writes.</summary>
public interface IModConfig
{
}
