namespace shipwright;

/// <summary>
/// The plug-in's settings; the storage patch reads none of them yet.
/// </summary>
public static class ModConfig
{
}
