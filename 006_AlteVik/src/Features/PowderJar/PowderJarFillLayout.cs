/*
 * The rendered fill box for a jar slot is derived here, starting from the slot's layout box and
 * overwriting some coordinates with fixed values chosen by row count and slot index. Slots are
 * treated as rows of five, and the later rules run after the position-in-row rule, so they can
 * overwrite it.
 */
using System;
using Vintagestory.API.MathTools;

namespace AlteVik.Features.PowderJar;

internal static class PowderJarFillLayout
{
    /// <summary>
    /// This Z2 applies to positions 2, 3 and 4 within each row of five.
    /// </summary>
    private const float LargeJarZ2 = 0.255f;

    public static Cuboidf GetFillBox(int rowCount, int slotIndex, Cuboidf layoutBox)
    {
        var box = CloneBox(layoutBox);
        int indexInRow = GetIndexInRow(slotIndex);

        if (indexInRow >= 2)
        {
            box.Z2 = LargeJarZ2;
        }

        // Only slot 1 of the single-row layout gets this fixed X range.
        if (rowCount == 1 && slotIndex == 1)
        {
            box.X1 = 0.262f;
            box.X2 = 0.439f;
        }

        if (rowCount >= 2)
        {
            // These slot rules run after the position-in-row rule. So slot 7, at position 2 in its
            // row, gets Z2 0.255 and then X2 0.925, while slots 5 and 6 take Z2 0.479 only from
            // here.
            switch (slotIndex)
            {
                case 1:
                    box.X2 = 0.433f;
                    break;
                case 5:
                    box.X2 = 0.741f;
                    box.Z2 = 0.479f;
                    break;
                case 6:
                    box.X2 = 0.433f;
                    box.Z2 = 0.479f;
                    break;
                case 7:
                    box.X2 = 0.925f;
                    break;
            }
        }

        return Normalize(box);
    }

    private static int GetIndexInRow(int slotIndex)
    {
        // C# `%` keeps the sign of the dividend, so a negative result is shifted into 0..4. For
        // example, slot 7 gives 2 and slot -1 gives 4.
        int index = slotIndex % 5;
        return index < 0 ? index + 5 : index;
    }

    private static Cuboidf CloneBox(Cuboidf box)
    {
        return new Cuboidf(box.X1, box.Y1, box.Z1, box.X2, box.Y2, box.Z2);
    }

    private static Cuboidf Normalize(Cuboidf box)
    {
        // If a fixed X value ends up below the layout's X1, the min and max here swap the two.
        return new Cuboidf(
            Math.Min(box.X1, box.X2),
            Math.Min(box.Y1, box.Y2),
            Math.Min(box.Z1, box.Z2),
            Math.Max(box.X1, box.X2),
            Math.Max(box.Y1, box.Y2),
            Math.Max(box.Z1, box.Z2)
        );
    }
}
