/*
 * Derives deterministic pseudo-random values from a world seed and x/z positions by repeating one
 * mixing step, seed = seed * (seed * multiplier + increment), with long arithmetic that wraps on
 * overflow in the default unchecked context. DeriveMapGenSeed mixes in 1, 2 and 3 to make a map
 * seed. ThreadLocalPositionSeed mixes x and z in twice to seed a position. ThreadLocalNextInt
 * draws bounded values from that seed and advances it.
 */
using System.Runtime.CompilerServices;

namespace Watersheds.WorldGen.GenMapsReplacement;

internal static class PositionalLcgRng
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long DeriveMapGenSeed(long worldSeed)
    {
        long seed = worldSeed;
        seed *= (seed * 6364136223846793005L) + 1442695040888963407L;
        seed += 1;
        seed *= (seed * 6364136223846793005L) + 1442695040888963407L;
        seed += 2;
        seed *= (seed * 6364136223846793005L) + 1442695040888963407L;
        seed += 3;
        return seed;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long ThreadLocalPositionSeed(long mapGenSeed, int xPos, int zPos)
    {
        long seed = mapGenSeed;
        seed *= (seed * 6364136223846793005L) + 1442695040888963407L;
        seed += xPos;
        seed *= (seed * 6364136223846793005L) + 1442695040888963407L;
        seed += zPos;
        seed *= (seed * 6364136223846793005L) + 1442695040888963407L;
        seed += xPos;
        seed *= (seed * 6364136223846793005L) + 1442695040888963407L;
        seed += zPos;
        return seed;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int ThreadLocalNextInt(ref long currentSeed, long mapGenSeed, int max)
    {
        // The bits above the low 24 are reduced modulo max, and max must be nonzero. Because %
        // keeps the dividend's sign, a negative remainder is shifted up: -3 % 10 gives -3, which
        // becomes 7, so the result lies in 0..max-1.
        int result = (int)((currentSeed >> 24) % max);
        if (result < 0) result += max;

        // The seed advances only after the result is taken, and adding mapGenSeed makes the next
        // draw differ.
        currentSeed = currentSeed * ((currentSeed * 6364136223846793005L) + 1442695040888963407L);
        currentSeed += mapGenSeed;

        return result;
    }
}
