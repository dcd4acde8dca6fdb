/*
 * One recorded atlas target: a constellation flag, right ascension and declination, its code, and
 * the player's own name and note.
 */
namespace AdAstra.Items;

public class AtlasEntry
{
    public bool IsConstellation { get; set; }
    public float RightAscensionHours { get; set; }
    public float DeclinationDegrees { get; set; }
    public string Code { get; set; } = string.Empty;
    public string PlayerName { get; set; } = string.Empty;
    public string Note { get; set; } = string.Empty;
}
