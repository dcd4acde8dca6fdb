using Vintagestory.API.Common;
namespace IndustrialStory;

/// <summary>
/// None means an empty pan or no mode chosen.
/// </summary>
public enum PanFill { None, Water, Sand }

public enum SmelterMode { None, Smelter, Bloomery }

public interface IApparatusDevice
{
    string DeviceCode { get; }
}

public interface IGasConsumer : IApparatusDevice
{
    /// <summary>
    /// Returns whether the offered gas units were taken.
    /// </summary>
    bool TryAbsorbGas(string gasCode, int gasUnits);
}

/// <summary>
/// A device that gives off gas (the reaction vessel, the stove hosting one).
/// </summary>
public interface IGasEmitter : IApparatusDevice
{
}

public interface IVesselState
{
    float VesselProgress { get; }
    string? VesselPreviewOutput { get; }
}
