/*
 * Treats a ushort array as a 16-column bit grid: row y is map[y], and column x is bit 15 - x, so
 * column 0 is the highest bit.
 */
namespace Coinage.Extensions;

internal static class BitwiseExtensions
{
    public static bool HasBitSet(this ushort[] map, int x, int y)
    {
        return (map[y] & (1 << (15 - x))) > 0;
    }

    public static void ToggleBit(this ushort[] map, int x, int y)
    {
        map[y] ^= (ushort)(1 << (15 - x));
    }
}
