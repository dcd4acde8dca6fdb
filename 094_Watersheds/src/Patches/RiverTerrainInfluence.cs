namespace Watersheds.Patches;

/// <summary>
/// How much the Rivers add-on's river carving wants at one block column: the lerp towards the
/// river's valley (0 none, 1 full), whether the column lies inside the river channel, and the
/// bank factor.
/// </summary>
public readonly struct RiverTerrainInfluence
{
    public static readonly RiverTerrainInfluence None = new(0f, false, 0.0);

    public float RiverLerp { get; }
    public bool IsInsideChannel { get; }
    public double BankFactor { get; }

    public RiverTerrainInfluence(float riverLerp, bool isInsideChannel, double bankFactor)
    {
        RiverLerp = riverLerp;
        IsInsideChannel = isInsideChannel;
        BankFactor = bankFactor;
    }
}
