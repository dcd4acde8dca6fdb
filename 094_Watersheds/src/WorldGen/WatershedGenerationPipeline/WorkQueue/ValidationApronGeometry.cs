namespace Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

/// <summary>
///     Chunk offsets of the validation apron around a chunk: every chunk within
///     <see cref="WorkUnitDefinitions.ValidationDependencyRadius" /> Manhattan distance,
///     except the chunk itself and its four direct neighbours. Each offset owns one bit
///     of a mask of <see cref="MaskByteCount" /> bytes.
/// </summary>
public static class ValidationApronGeometry
{
    public static readonly (sbyte dx, sbyte dz)[] Offsets;
    public static readonly int MaskByteCount;

    static ValidationApronGeometry()
    {
        var radius = WorkUnitDefinitions.ValidationDependencyRadius;
        var offsets = new List<(sbyte dx, sbyte dz)>();
        // Example with radius 2: the diamond holds 12 cells besides the centre; dropping the 4
        // direct neighbours leaves 8 offsets, so the mask is 1 byte.
        for (var dx = -radius; dx <= radius; dx++)
        {
            for (var dz = -radius; dz <= radius; dz++)
            {
                if (dx == 0 && dz == 0)
                {
                    continue;
                }

                var distance = Math.Abs(dx) + Math.Abs(dz);

                // Direct neighbours are not part of the apron.
                if (distance == 1)
                {
                    continue;
                }

                if (distance <= radius)
                {
                    // The casts to sbyte assume the radius fits in a signed byte, that is at most
                    // 127.
                    offsets.Add(((sbyte)dx, (sbyte)dz));
                }
            }
        }

        Offsets = offsets.ToArray();
        // Rounds up to whole bytes: 9 offsets need 2 bytes, 8 need 1.
        MaskByteCount = (Offsets.Length + 7) / 8;
    }

    /// <summary>
    ///     Reads the bit for the offset at the given index.
    /// </summary>
    public static bool GetBit(byte[] mask, int index)
    {
        // index >> 3 picks the byte and index & 7 the bit within it; an index past the mask length
        // throws from the array access.
        return (mask[index >> 3] & (1 << (index & 7))) != 0;
    }

    /// <summary>
    ///     Sets the bit for the offset at the given index.
    /// </summary>
    public static void SetBit(byte[] mask, int index)
    {
        mask[index >> 3] |= (byte)(1 << (index & 7));
    }
}
