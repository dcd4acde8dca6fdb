/// <summary>
/// Classifies a targeted block as not ignitable, IIgnitable, or combustible with positive burn
/// duration.
/// </summary>
public enum IgniteType
{
    None,
    IIgnitable,
    Combustible
}
