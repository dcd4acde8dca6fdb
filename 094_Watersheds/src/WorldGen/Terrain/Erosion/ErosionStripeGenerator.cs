/*
 * Produces an erosion stripe pattern at a plane position: Evaluate averages, over a 4 by 4 block
 * of cells, a cosine wave running along the flow direction from each cell's jittered point,
 * weighted by a Gaussian of distance. Hash2D gives each cell its jitter from its integer
 * coordinates, and NormalizeCirclePoint remaps the averaged height and slopes so weak blends,
 * where the waves cancel, flatten to zero.
 */
using System;

namespace Watersheds.WorldGen.Terrain.Erosion;

public static class ErosionStripeGenerator
{
    private const float TWO_PI = 2f * MathF.PI;
    private const float GAUSSIAN_DECAY = 2f;
    private const float NORMALIZATION_THRESHOLD = 0.5f;
    private const float NORMALIZATION_SCALE = 2f;

    public static StripeResult Evaluate(
        float positionX, float positionZ,
        float flowDirectionX, float flowDirectionZ,
        float phaseScale = 1f)
    {
        int cellX = (int)MathF.Floor(positionX);
        int cellZ = (int)MathF.Floor(positionZ);
        float localX = positionX - cellX;
        float localZ = positionZ - cellZ;

        float WeightedCosine = 0f;
        float WeightedSlopeX = 0f;
        float WeightedSlopeZ = 0f;
        float WeightedGullySlopeX = 0f;
        float WeightedGullySlopeZ = 0f;
        float TotalWeight = 0f;

        // Each neighbor is the cell minus the offset, so these loops visit cells from one below to
        // two above the point's cell on each axis.
        for (int offsetX = -2; offsetX <= 1; offsetX++)
        {
            for (int offsetZ = -2; offsetZ <= 1; offsetZ++)
            {
                int neighborCellX = cellX - offsetX;
                int neighborCellZ = cellZ - offsetZ;

                (float pointOffsetX, float pointOffsetZ) = Hash2D(neighborCellX, neighborCellZ);
                pointOffsetX *= 0.5f;
                pointOffsetZ *= 0.5f;

                float vectorX = localX + offsetX - pointOffsetX;
                float vectorZ = localZ + offsetZ - pointOffsetZ;

                float distSquared = vectorX * vectorX + vectorZ * vectorZ;
                // At distance 1 the weight is exp(-2), about 0.135; it never reaches zero here, so
                // TotalWeight stays positive.
                float weight = MathF.Exp(-distSquared * GAUSSIAN_DECAY);

                TotalWeight += weight;

                // The flow direction is not normalized, so its length scales stripe frequency just
                // as phaseScale does; one phase unit is one full wave.
                float phase = (vectorX * flowDirectionX + vectorZ * flowDirectionZ) * phaseScale;
                float angle = phase * TWO_PI;

                float cosine = MathF.Cos(angle);
                float sine = -MathF.Sin(angle);

                float slopeX = sine * flowDirectionX;
                float slopeZ = sine * flowDirectionZ;

                // Gully slopes keep only the sine's sign, a fixed-size slope on each side of a
                // crest; Sign gives 0 exactly at crests and troughs.
                float signSine = MathF.Sign(sine);

                float gullySlopeX = signSine * flowDirectionX;
                float gullySlopeZ = signSine * flowDirectionZ;

                WeightedCosine += cosine * weight;
                WeightedSlopeX += slopeX * weight;
                WeightedSlopeZ += slopeZ * weight;
                WeightedGullySlopeX += gullySlopeX * weight;
                WeightedGullySlopeZ += gullySlopeZ * weight;
            }
        }

        float inverseTotalWeight = 1f / TotalWeight;
        WeightedCosine *= inverseTotalWeight;
        WeightedSlopeX *= inverseTotalWeight;
        WeightedSlopeZ *= inverseTotalWeight;
        WeightedGullySlopeX *= inverseTotalWeight;
        WeightedGullySlopeZ *= inverseTotalWeight;

        // The gully slopes are normalized first, against the height before it is remapped.
        (_, WeightedGullySlopeX, WeightedGullySlopeZ) = NormalizeCirclePoint(WeightedCosine, WeightedGullySlopeX, WeightedGullySlopeZ);
        (WeightedCosine, WeightedSlopeX, WeightedSlopeZ) = NormalizeCirclePoint(WeightedCosine, WeightedSlopeX, WeightedSlopeZ);

        return new StripeResult(
            WeightedCosine,
            WeightedSlopeX, WeightedSlopeZ,
            WeightedGullySlopeX, WeightedGullySlopeZ);
    }

    /// <summary>
    /// Remaps the length m of the height-and-slope vector to max(0, (m - 0.5) * 2) and keeps its
    /// direction: 1 stays 1, 0.75 becomes 0.5, and 0.5 or less becomes 0. Near-zero vectors return
    /// zeros.
    /// </summary>
    private static (float Height, float NormalizedSlopeX, float NormalizedSlopeZ) NormalizeCirclePoint(float cosine, float slopeX, float slopeZ)
    {
        float slopeMagnitude = MathF.Sqrt(slopeX * slopeX + slopeZ * slopeZ);
        float magnitude = MathF.Sqrt(cosine * cosine + slopeMagnitude * slopeMagnitude);
        if (magnitude < 0.0001f)
            return (0f, 0f, 0f);

        float newMagnitude = MathF.Max(0f, (magnitude - NORMALIZATION_THRESHOLD) * NORMALIZATION_SCALE);
        float scale = newMagnitude / magnitude;

        return (cosine * scale, slopeX * scale, slopeZ * scale);
    }

    /// <summary>
    /// Mixes the cell coordinates into one 32-bit value; x takes its low 16 bits and z those of a
    /// further mixed copy, each mapped from 0..65535 onto -1..1.
    /// </summary>
    public static (float x, float z) Hash2D(int cellX, int cellZ)
    {
        unchecked
        {
            uint ha = (uint)(cellX * -1640531535);
            ha ^= (uint)(cellZ * -2048144789);
            ha ^= ha >> 16;
            ha *= 0xc2b2ae35;
            ha ^= ha >> 13;

            uint hb = ha;
            uint hc = ha * 0x27d4eb2d;
            hc ^= hc >> 15;

            float x = -1f + 2f * ((hb & 0xFFFF) / 65535f);

            float z = -1f + 2f * ((hc & 0xFFFF) / 65535f);

            return (x, z);
        }
    }

    public readonly record struct StripeResult(
        float CosineHeight,
        float SineSlopeX,
        float SineSlopeZ,
        float GullySlopeX,
        float GullySlopeZ);
}
