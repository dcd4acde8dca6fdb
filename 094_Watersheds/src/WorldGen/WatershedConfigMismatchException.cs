namespace Watersheds.WorldGen;

/// <summary>Thrown when the world's stored watershed settings differ from the loaded config, so stored data would not fit.</summary>
public class WatershedConfigMismatchException : Exception
{
    public WatershedConfigMismatchException(List<string> details)
        : base("Watersheds config does not match the config this world was generated with: " + string.Join("; ", details)) { }
}
