namespace Footprints.src.Config
{
    /// <summary>
    /// Marks the classes that ModConfig reads and writes as config files. Each has a constructor
    /// (ICoreAPI, T previousConfig) that copies the values of a previous config.
    /// </summary>
    public interface IModConfig
    {
    }
}
