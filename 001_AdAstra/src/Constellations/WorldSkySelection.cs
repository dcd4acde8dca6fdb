using System;

namespace AdAstra.Constellations;

/// <summary>
/// Deterministic per-slot picker for constellation variants. Each world's
/// seed produces a different "sky alternative" within each belt slot.
/// </summary>
public static class WorldSkySelection
{
    /// <summary>
    /// Belt slots in the order they appear across a tropic-to-tropic year.
    /// Each slot has multiple variant candidates; the per-world seed picks
    /// one.
    /// </summary>
    public static readonly string[] BeltSlots = new[]
    {
        "winter_to_spring",
        "spring",
        "spring_to_summer",
        "summer",
        "summer_to_autumn",
        "autumn",
        "autumn_to_winter",
        "winter",
    };

    /// <summary>
    /// Returns the variant index (0..2) to use for the given belt slot in
    /// the given world. Index 0 is the catalog default — the "real" sky —
    /// so unknown slots return 0.
    /// </summary>
    public static int SelectVariantIndex(long worldSeed, string slotCode)
    {
        // Unknown slot codes never reach the hash, so they always get the catalog default 0.
        var slotIdx = Array.IndexOf(BeltSlots, slotCode);
        if (slotIdx < 0) return 0;

        // Multiply-and-add mix of seed and slot index in 64-bit arithmetic; overflow wraps
        // silently, which is fine since only the mixed bits matter.
        var hash = worldSeed * 0x5851F42D4C957F2DL + slotIdx * 1442695040888963407L;
        // Folding the high half into the low half spreads the seed bits; the signed remainder is
        // in -2..2 and Math.Abs maps it to 0..2.
        return (int)(Math.Abs((hash ^ (hash >> 32)) % 3));
    }
}
