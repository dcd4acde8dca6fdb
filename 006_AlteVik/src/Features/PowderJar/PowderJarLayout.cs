/*
 * Provides slot boxes for north-facing powder jar shelves in block-relative units, for any number
 * of rows of five jars each. Fixed tables cover a single row and the first two rows of a multi-row
 * shelf. Each row past the second reuses the second row's table shifted up by RowYOffset for each
 * extra row. Each slot records whether it holds a small jar, and GetNorthSelectionBoxes turns the
 * same slots into separate cuboids for selection.
 */
using System;
using Vintagestory.API.MathTools;

namespace AlteVik.Features.PowderJar
{
    internal static class PowderJarLayout
    {
        /// <summary>
        /// Each table below has exactly five entries, and GetNorthSlots sizes its array on that.
        /// </summary>
        public const int JarsPerRow = 5;
        /// <summary>
        /// Vertical step for each row past row 1, applied by OffsetRow.
        /// </summary>
        private const float RowYOffset = 9f / 16f;

        /// <summary>
        /// Two small-jar slots sit at higher Z (about 0.31–0.48) and three larger slots at lower Z
        /// (0.025–0.2625).
        /// </summary>
        private static readonly SlotLayout[] NorthSingle =
        {
            new SlotLayout(Box(0.575f, 0.075f, 0.311875f, 0.74375f, 0.29375f, 0.48f), isSmallJar: true),
            new SlotLayout(Box(0.262500f, 0.075f, 0.3125f, 0.4375f, 0.29375f, 0.48f), isSmallJar: true),
            new SlotLayout(Box(0.714375f, 0.078125f, 0.025f, 0.93625f, 0.371875f, 0.2625f), isSmallJar: false),
            new SlotLayout(Box(0.401875f, 0.078125f, 0.025f, 0.62375f, 0.371875f, 0.2625f), isSmallJar: false),
            new SlotLayout(Box(0.089375f, 0.078125f, 0.025f, 0.311250f, 0.371875f, 0.2625f), isSmallJar: false)
        };

        /// <summary>
        /// Same as NorthSingle except that the middle large slot is moved in Z, to 0.04375–0.28125.
        /// </summary>
        private static readonly SlotLayout[] NorthDoubleRow0 =
        {
            new SlotLayout(Box(0.575f, 0.075f, 0.311875f, 0.74375f, 0.29375f, 0.48f), isSmallJar: true),
            new SlotLayout(Box(0.262500f, 0.075f, 0.3125f, 0.4375f, 0.29375f, 0.48f), isSmallJar: true),
            new SlotLayout(Box(0.714375f, 0.078125f, 0.025f, 0.93625f, 0.371875f, 0.2625f), isSmallJar: false),
            new SlotLayout(Box(0.401875f, 0.078125f, 0.04375f, 0.62375f, 0.371875f, 0.28125f), isSmallJar: false),
            new SlotLayout(Box(0.089375f, 0.078125f, 0.025f, 0.311250f, 0.371875f, 0.2625f), isSmallJar: false)
        };

        /// <summary>
        /// Second-row boxes, about 0.56 higher than row 0; also the base that OffsetRow shifts for
        /// every later row.
        /// </summary>
        private static readonly SlotLayout[] NorthDoubleRow1 =
        {
            new SlotLayout(Box(0.578125f, 0.6375f, 0.31125f, 0.746875f, 0.85625f, 0.489375f), isSmallJar: true),
            new SlotLayout(Box(0.265625f, 0.6375f, 0.31125f, 0.434375f, 0.85625f, 0.489375f), isSmallJar: true),
            new SlotLayout(Box(0.714375f, 0.640625f, 0.025f, 0.93625f, 0.934375f, 0.2625f), isSmallJar: false),
            new SlotLayout(Box(0.401875f, 0.640625f, 0.04375f, 0.62375f, 0.934375f, 0.28125f), isSmallJar: false),
            new SlotLayout(Box(0.089375f, 0.640625f, 0.025f, 0.311250f, 0.934375f, 0.2625f), isSmallJar: false)
        };

        internal readonly struct SlotLayout
        {
            public SlotLayout(Cuboidf box, bool isSmallJar)
            {
                Box = box;
                IsSmallJar = isSmallJar;
            }

            public Cuboidf Box { get; }
            public bool IsSmallJar { get; }

            /// <summary>
            /// Returns a new layout with both Y bounds moved by yOffset; X, Z and IsSmallJar stay
            /// the same.
            /// </summary>
            public SlotLayout OffsetY(float yOffset)
            {
                Cuboidf source = Box;
                return new SlotLayout(PowderJarLayout.Box(source.X1, source.Y1 + yOffset, source.Z1, source.X2, source.Y2 + yOffset, source.Z2), IsSmallJar);
            }
        }

        /// <summary>
        /// rowCount is clamped to at least 1, and slots go row by row, so index = row * 5 + column.
        /// For rowCount 3, row 2 is NorthDoubleRow1 moved up by 0.5625, so its large boxes span Y
        /// 1.203125–1.496875, above the block's top.
        /// </summary>
        public static SlotLayout[] GetNorthSlots(int rowCount)
        {
            rowCount = Math.Max(1, rowCount);
            SlotLayout[] slots = new SlotLayout[rowCount * JarsPerRow];
            int slotIndex = 0;

            for (int row = 0; row < rowCount; row++)
            {
                // A single row uses NorthSingle; multi-row shelves use NorthDoubleRow0 for row 0.
                SlotLayout[] rowLayout = row switch
                {
                    0 => rowCount == 1 ? NorthSingle : NorthDoubleRow0,
                    1 => NorthDoubleRow1,
                    _ => OffsetRow(NorthDoubleRow1, (row - 1) * RowYOffset)
                };

                for (int column = 0; column < rowLayout.Length; column++)
                {
                    slots[slotIndex++] = rowLayout[column];
                }
            }

            return slots;
        }

        /// <summary>
        /// Builds new Cuboidf objects from the slot boxes instead of returning the boxes held in
        /// the static tables.
        /// </summary>
        public static Cuboidf[] GetNorthSelectionBoxes(int rowCount)
        {
            SlotLayout[] slots = GetNorthSlots(rowCount);
            Cuboidf[] boxes = new Cuboidf[slots.Length];

            for (int i = 0; i < slots.Length; i++)
            {
                Cuboidf box = slots[i].Box;
                boxes[i] = Box(box.X1, box.Y1, box.Z1, box.X2, box.Y2, box.Z2);
            }

            return boxes;
        }

        private static SlotLayout[] OffsetRow(SlotLayout[] source, float yOffset)
        {
            SlotLayout[] shifted = new SlotLayout[source.Length];

            for (int i = 0; i < source.Length; i++)
            {
                shifted[i] = source[i].OffsetY(yOffset);
            }

            return shifted;
        }

        /// <summary>
        /// Sorts each axis into min and max, so corners can be given in any order.
        /// </summary>
        private static Cuboidf Box(float x1, float y1, float z1, float x2, float y2, float z2)
        {
            return new Cuboidf(Math.Min(x1, x2), Math.Min(y1, y2), Math.Min(z1, z2), Math.Max(x1, x2), Math.Max(y1, y2), Math.Max(z1, z2));
        }
    }
}
