using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

#nullable disable

namespace VSRoofing
{
    public partial class AutoRoofEntity : BlockEntityChisel, IRotatable
    {
        /// <summary>
        /// Returns the cells selected for a standard roof piece, chosen by RoofCornerType and built
        /// from this entity's Info slope and placement. The placement is lower-cased into every
        /// string, so the first path segment always matches Info.Placement.
        /// </summary>
        private string[] GenerateStandardSelectiveElements()
        {
            List<string> result = new();

            List<AutoRoofMaterialCollection> materials = [..MaterialsReadOnly];

            // With no matching variant there is no row or column count, so nothing can be selected
            // and an empty array is returned.
            if (!RoofBlock.AutoRoofVariants.TryGetValue(_roofVariant, out AutoRoofVariant variant))
            {
                return result.ToArray();
            }

            // A corner type that has no case below adds nothing, so the array comes back empty.
            switch (RoofCornerType)
            {
                case AutoSlopeCornerType.None:
                    if (SideEaveVariant == EaveVariant.None)
                    {
                        // With no side eave the whole placement group is selected by one wildcard,
                        // with no per-cell entries.
                        result.Add($"main/{Info.Placement.ToString().ToLower()}/*");
                    }
                    else
                    {
                        // Shape.Rows is indexed by slope - 1, so slopes are 1-based and a slope of
                        // 0 would throw IndexOutOfRangeException.
                        int rows = variant.Shape.Rows[Info.Slope - 1];
                        int columns = variant.Shape.Columns;

                        // Integer halving sends an odd middle column to the right side. With 7
                        // columns, half is 3, so Left takes columns 0 to 2 and Right takes 3 to 6.
                        int half = columns / 2;
                        int startCol = SideEaveVariant == EaveVariant.Left ? 0 : half;
                        int endCol = SideEaveVariant == EaveVariant.Left ? half : columns;

                        for (int i = 0; i < rows; i++)
                        {
                            for (int j = startCol; j < endCol; j++)
                            {
                                result.Add($"main/{Info.Placement.ToString().ToLower()}/{i}/{j}/*");
                            }
                        }
                    }

                    break;

                case AutoSlopeCornerType.Outer:
                    {
                        int rows = variant.Shape.Rows[Info.Slope - 1];
                        int columns = variant.Shape.Columns;

                        // The cell is on the corner side when the corner direction, rotated
                        // clockwise, equals the facing in the block's "side" variant. That side
                        // fills from column 0; the other side fills from the right edge.
                        BlockFacing cornerDirection = BlockFacing.FromCode(CornerInfo?.Direction).GetCW();
                        bool isCorner = cornerDirection == BlockFacing.FromCode(Block.Variant["side"]);

                        // For slopes up to 3 the triangle grows linearly, reaching about the full
                        // width on the last row.
                        if (Info.Slope <= 3)
                        {
                            var split = (float)columns / rows;

                            for (int i = 0; i < rows; i++)
                            {
                                // Math.Round uses banker's rounding, so 2.5 becomes 2 and 3.5
                                // becomes 4. With 8 columns and 4 rows, split is 2 and rows 0 to 3
                                // get lengths 2, 4, 6 and 8.
                                int length = (int)Math.Round((i + 1) * split);

                                if (isCorner)
                                {
                                    // The bound is inclusive, so row i gets length + 1 cells
                                    // counted from column 0. A length of 2 selects columns 0, 1
                                    // and 2.
                                    for (int j = 0; j <= length; j++)
                                    {
                                        result.Add($"main/{Info.Placement.ToString().ToLower()}/{i}/{j}/*");
                                    }
                                }
                                else
                                {
                                    // This mirrors the corner side from the right edge, again
                                    // giving length + 1 cells. Math.Max keeps the start at column
                                    // 0 or above when length reaches the full width.
                                    for (int j = Math.Max(columns - length - 1, 0); j < columns; j++)
                                    {
                                        result.Add($"main/{Info.Placement.ToString().ToLower()}/{i}/{j}/*");
                                    }
                                }
                            }
                        }
                        else
                        {
                            // For steep slopes the per-row growth is divided by slope - 2, so the
                            // triangle rises more slowly.
                            float split = columns / (rows * (float)(Info.Slope - 2));

                            for (int i = 0; i < rows; i++)
                            {
                                // The second term is whole-number arithmetic: (2 - placement
                                // value) * columns is divided by (8 - slope) with truncation
                                // before it is added. With slope 5, 8 columns and placement value
                                // 0, that term is 16 / 3 = 5.
                                int length = (int)Math.Round((i + 1) * split + (2 - (int)Info.Placement) * columns / (8 - Info.Slope));

                                if (isCorner)
                                {
                                    for (int j = 0; j <= length; j++)
                                    {
                                        result.Add($"main/{Info.Placement.ToString().ToLower()}/{i}/{j}/*");
                                    }
                                }
                                else
                                {
                                    for (int j = Math.Max(columns - length - 1, 0); j < columns; j++)
                                    {
                                        result.Add($"main/{Info.Placement.ToString().ToLower()}/{i}/{j}/*");
                                    }
                                }
                            }
                        }
                        break;
                    }

                case AutoSlopeCornerType.Inner:
                    {
                        // An inner corner needs CornerInfo. Reading .Value on an empty nullable
                        // throws InvalidOperationException.
                        AutoSlopeCornerInfo cornerInfo = CornerInfo!.Value;

                        int rows = variant.Shape.Rows[Info.Slope - 1];
                        int columns = variant.Shape.Columns;

                        bool isCorner = BlockFacing.FromCode(cornerInfo.Direction).GetCW() == BlockFacing.FromCode(Block.Variant["side"]);

                        // This scales the virtual row count by 3 for slope 1 and by 2 for slope 2;
                        // slopes of 3 or more keep rows unchanged.
                        float ceilRows = rows * Math.Max(4f - Info.Slope, 1);
                        // This is how far currentLength grows for each virtual row, taken from the
                        // neighbouring corner's slope. With 8 columns, corner slope 3 and ceilRows
                        // 4, split is 8 * 1 / 4 = 2. With corner slope 5 and ceilRows 4, it is 8 /
                        // 3 / 4, about 0.67.
                        float split = (cornerInfo.Slope > 3
                            ? columns / (float)(cornerInfo.Slope - 2)
                            : columns * (4 - cornerInfo.Slope)) / ceilRows;

                        // stepP1 subtracts whole multiples of rows from the virtual row position.
                        // For slope 1 this is rows * (2 - placement value); for slope 2 it is rows
                        // unless the placement is Upper.
                        float stepP1 = 0;
                        // Prevent overlap at lower and upper corners of different slopes.
                        if (Info.Slope == 1)
                        {
                            stepP1 = rows * (2 - (int)Info.Placement);
                        }
                        else if (Info.Slope == 2)
                        {
                            stepP1 = Info.Placement == AutoSlopePlacement.Upper ? 0 : rows;
                        }

                        // This shifts the cut line by a column offset set by the neighbouring
                        // slope and placement. A positive step trims cells and a negative one adds
                        // them; slope 3 and any unlisted slope use 0. With 8 columns, slope 4
                        // non-Lower gives -4.
                        float step = cornerInfo.Slope switch
                        {
                            1 => (int)cornerInfo.Placement * columns,
                            2 => cornerInfo.Placement == AutoSlopePlacement.Lower ? 0 : columns,
                            4 => cornerInfo.Placement == AutoSlopePlacement.Lower ? 0 : -columns / 2f,
                            5 => -(int)cornerInfo.Placement * columns / 3f,
                            _ => 0
                        };

                        for (int i = 0; i < rows; i++)
                        {
                            // The length falls by split on each row and is not rounded. With slope
                            // 3, corner slope 3, 4 rows and 8 columns, row 0 gets 8 and row 3 gets
                            // 2. So the non-corner side keeps columns 0 and 1, and the corner side
                            // keeps 6 and 7.
                            float currentLength = split * (ceilRows - i - stepP1);

                            for (int j = 0; j < columns; j++)
                            {
                                if (isCorner)
                                {
                                    // Comparing against a float threshold lets fractional lengths
                                    // decide cell by cell. A length of 2.5 on 8 columns keeps
                                    // columns 6 and 7 on the corner side, and 0 to 2 on the other
                                    // side.
                                    if (j >= columns - currentLength + step)
                                    {
                                        result.Add($"main/{Info.Placement.ToString().ToLower()}/{i}/{j}/*");
                                    }
                                }
                                else
                                {
                                    if (j < currentLength - step)
                                    {
                                        result.Add($"main/{Info.Placement.ToString().ToLower()}/{i}/{j}/*");
                                    }
                                }
                            }
                        }
                        break;
                    }

                case AutoSlopeCornerType.InnerRidge:
                    {
                        // An inner ridge merges two corner triangles, one from each item of
                        // RidgeCornerInfo. A null item is skipped, so with one item present only
                        // one side is drawn.
                        for (int i = 0; i < 2; i++)
                        {
                            AutoSlopeCornerInfo? cornerInfo = i == 0 ? RidgeCornerInfo?.Item1 : RidgeCornerInfo?.Item2;

                            if (cornerInfo is AutoSlopeCornerInfo value)
                            {
                                int rows = variant.Shape.Rows[Info.Slope - 1];
                                int columns = variant.Shape.Columns;

                                // The first item always fills from column 0, and the second always
                                // fills from the right edge. Here the side variant is not
                                // compared.
                                bool isCorner = i == 1;

                                float ceilRows = rows * Math.Max(4f - Info.Slope, 1);
                                float split = (value.Slope > 3
                            ? columns / (float)(value.Slope - 2)
                            : columns * (4 - value.Slope)) / ceilRows;

                                float stepP1 = 0;
                                // Prevent overlap at lower and upper corners of different slopes.
                                if (Info.Slope == 1)
                                {
                                    stepP1 = rows * (2 - (int)Info.Placement);
                                }
                                else if (Info.Slope == 2)
                                {
                                    stepP1 = Info.Placement == AutoSlopePlacement.Upper ? 0 : rows;
                                }

                                float step = value.Slope switch
                                {
                                    1 => (int)value.Placement * columns,
                                    2 => value.Placement == AutoSlopePlacement.Lower ? 0 : columns,
                                    4 => value.Placement == AutoSlopePlacement.Lower ? 0 : -columns / 2f,
                                    5 => -(int)value.Placement * columns / 3f,
                                    _ => 0
                                };

                                for (int j = 0; j < rows; j++)
                                {
                                    // Unlike the plain inner case, the step is folded into the
                                    // length and the result is rounded to an integer. A result of
                                    // 0 or less adds no cells on either side.
                                    int currentLength = (int)Math.Round(split * (ceilRows - j - stepP1) - step, 0);

                                    if (isCorner)
                                    {
                                        // The start is columns - currentLength, so for a length of
                                        // 3 on 8 columns this selects columns 5 to 7.
                                        for (int k = columns - currentLength; k < columns; k++)
                                        {
                                            string selectiveString = $"main/{Info.Placement.ToString().ToLower()}/{j}/{k}/*";
                                            // The two triangles can cover the same cell, and this
                                            // check keeps each string once. The check is a linear
                                            // scan of the list for every candidate.
                                            if (!result.Contains(selectiveString))
                                            {
                                                result.Add(selectiveString);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        for (int k = 0; k < currentLength; k++)
                                        {
                                            string selectiveString = $"main/{Info.Placement.ToString().ToLower()}/{j}/{k}/*";
                                            if (!result.Contains(selectiveString))
                                            {
                                                result.Add(selectiveString);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    }
            }

            return result.ToArray();
        }
        /// <summary>
        /// Returns cells for an eave piece using the same per-corner patterns as the standard
        /// pieces. It limits them to the first halfRows rows, and for Outer it halves the growth
        /// rate.
        /// </summary>
        private string[] GenerateEaveSelectiveElements()
        {
            List<string> result = new();

            List<AutoRoofMaterialCollection> materials = [.. MaterialsReadOnly];

            if (!RoofBlock.AutoRoofVariants.TryGetValue(_roofVariant, out AutoRoofVariant variant))
            {
                return result.ToArray();
            }

            // Rows and columns are read once, before the switch, because every case below uses
            // them.
            int rows = variant.Shape.Rows[Info.Slope - 1];
            int columns = variant.Shape.Columns;

            // Rows over 5 round the half up by one. So 6 rows give 4, 7 give 4, 5 give 2 and 4
            // give 2.
            int halfRows = rows > 5 ? rows / 2 + 1 : rows / 2;

            switch (RoofCornerType)
            {
                case AutoSlopeCornerType.None:
                    // Without a side eave each kept row is selected whole through a row wildcard.
                    // Otherwise the same left or right column half as for standard pieces is used.
                    for (int i = 0; i < halfRows; i++)
                    {
                        if (SideEaveVariant == EaveVariant.None)
                        {
                            result.Add($"main/{Info.Placement.ToString().ToLower()}/{i}/*");
                        }
                        else
                        {
                            int half = columns / 2;
                            int startCol = SideEaveVariant == EaveVariant.Left ? 0 : half;
                            int endCol = SideEaveVariant == EaveVariant.Left ? half : columns;

                            for (int j = startCol; j < endCol; j++)
                            {
                                result.Add($"main/{Info.Placement.ToString().ToLower()}/{i}/{j}/*");
                            }
                        }
                    }

                    break;

                case AutoSlopeCornerType.Outer:
                    {
                        BlockFacing cornerDirection = BlockFacing.FromCode(CornerInfo?.Direction).GetCW();
                        bool isCorner = cornerDirection == BlockFacing.FromCode(Block.Variant["side"]);

                        if (Info.Slope <= 3)
                        {
                            // columns / halfRows is done in floating point, so the fraction is
                            // kept. Example: 8 columns and 3 half rows give split 2.67.
                            float split = (float)columns / halfRows;

                            for (int i = 0; i < halfRows; i++)
                            {
                                // The extra division by 2 makes the triangle half as wide. With 8
                                // columns and 3 half rows, rows 0 to 2 get lengths 1, 3 and 4.
                                int length = (int)Math.Round((i + 1) * split / 2);

                                if (isCorner)
                                {
                                    for (int j = 0; j <= length; j++)
                                    {
                                        result.Add($"main/{Info.Placement.ToString().ToLower()}/{i}/{j}/*");
                                    }
                                }
                                else
                                {
                                    for (int j = Math.Max(columns - length - 1, 0); j < columns; j++)
                                    {
                                        result.Add($"main/{Info.Placement.ToString().ToLower()}/{i}/{j}/*");
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Here slope - 2 divides once in split and again in length, so growth
                            // falls with the square of slope - 2.
                            float split = columns / (halfRows * (float)(Info.Slope - 2));

                            for (int i = 0; i < halfRows; i++)
                            {
                                // With slope 4, 8 columns and 2 half rows, split is 8 / 4 = 2. So
                                // row 0 gets length 1 and row 1 gets length 2.
                                int length = (int)Math.Round((i + 1) * split / (Info.Slope - 2));

                                if (isCorner)
                                {
                                    for (int j = 0; j <= length; j++)
                                    {
                                        result.Add($"main/{Info.Placement.ToString().ToLower()}/{i}/{j}/*");
                                    }
                                }
                                else
                                {
                                    for (int j = Math.Max(columns - length - 1, 0); j < columns; j++)
                                    {
                                        result.Add($"main/{Info.Placement.ToString().ToLower()}/{i}/{j}/*");
                                    }
                                }
                            }
                        }
                        break;
                    }

                case AutoSlopeCornerType.Inner:
                    {
                        AutoSlopeCornerInfo cornerInfo = CornerInfo!.Value;

                        bool isCorner = BlockFacing.FromCode(cornerInfo.Direction).GetCW() == BlockFacing.FromCode(Block.Variant["side"]);

                        // This is scaled from the full row count, not halfRows, so the kept rows
                        // follow the same cut line as the top rows of a standard inner piece.
                        float ceilColumns = rows * Math.Max(4f - Info.Slope, 1);
                        float split = (cornerInfo.Slope > 3
                            ? columns / (float)(cornerInfo.Slope - 2)
                            : columns * (4 - cornerInfo.Slope)) / ceilColumns;

                        float stepP1 = 0;
                        // Prevent overlap at lower and upper corners of different slopes.
                        if (Info.Slope == 1)
                        {
                            stepP1 = rows * (2 - (int)Info.Placement);
                        }
                        else if (Info.Slope == 2)
                        {
                            stepP1 = Info.Placement == AutoSlopePlacement.Upper ? 0 : rows;
                        }

                        float step = cornerInfo.Slope switch
                        {
                            1 => (int)cornerInfo.Placement * columns,
                            2 => cornerInfo.Placement == AutoSlopePlacement.Lower ? 0 : columns,
                            4 => cornerInfo.Placement == AutoSlopePlacement.Lower ? 0 : -columns / 2f,
                            5 => -(int)cornerInfo.Placement * columns / 3f,
                            _ => 0
                        };

                        // A side eave limits the inner-corner cut to one column half. Any other
                        // eave value keeps all columns.
                        int half = columns / 2;
                        int startCol, endCol;
                        switch (SideEaveVariant)
                        {
                            case EaveVariant.Left: startCol = 0; endCol = half; break;
                            case EaveVariant.Right: startCol = half; endCol = columns; break;
                            default: startCol = 0; endCol = columns; break;
                        }

                        // Only the first halfRows rows are emitted. Within them, each cell still
                        // has to pass the float threshold test.
                        for (int i = 0; i < halfRows; i++)
                        {
                            float currentLength = split * (ceilColumns - i - stepP1);

                            for (int j = startCol; j < endCol; j++)
                            {
                                if (isCorner)
                                {
                                    if (j >= columns - currentLength + step)
                                    {
                                        result.Add($"main/{Info.Placement.ToString().ToLower()}/{i}/{j}/*");
                                    }
                                }
                                else
                                {
                                    if (j < currentLength - step)
                                    {
                                        result.Add($"main/{Info.Placement.ToString().ToLower()}/{i}/{j}/*");
                                    }
                                }
                            }
                        }
                        break;
                    }
            }

            return result.ToArray();
        }

        /// <summary>
        /// This picks the corner pattern generator by RoofType. Ridge roofs get an empty array, and
        /// any unlisted type falls back to the standard generator.
        /// </summary>
        private string[] GenerateCornerSelectiveElements()
        {
            return RoofType switch
            {
                AutoRoofType.Standard => GenerateStandardCornerSelectiveElements(),
                AutoRoofType.Eave => GenerateEaveCornerSelectiveElements(),
                AutoRoofType.Ridge => [],
                _ => GenerateStandardCornerSelectiveElements(),
            };
        }

        /// <summary>
        /// This computes the selection for the neighbouring corner piece, so slope and placement
        /// swap roles compared with GenerateStandardSelectiveElements.
        /// </summary>
        private string[] GenerateStandardCornerSelectiveElements()
        {
            List<string> result = new();

            List<AutoRoofMaterialCollection> materials = [..MaterialsReadOnly];

            if (!RoofBlock.AutoRoofVariants.TryGetValue(_roofVariant, out AutoRoofVariant variant))
            {
                return result.ToArray();
            }

            if (RoofCornerType == AutoSlopeCornerType.Outer)
            {
                int rows = variant.Shape.Rows[Info.Slope - 1];
                int columns = variant.Shape.Columns;

                // The comparison is reversed here: the block's side, rotated clockwise, is tested
                // against the corner direction.
                bool isCorner = BlockFacing.FromCode(Block.Variant["side"]).GetCW() == BlockFacing.FromCode(CornerInfo?.Direction);

                if (Info.Slope <= 3)
                {
                    var split = (float)columns / rows;

                    for (int i = 0; i < rows; i++)
                    {
                        int length = (int)Math.Round((i + 1) * split);

                        if (isCorner)
                        {
                            for (int j = 0; j <= length; j++)
                            {
                                result.Add($"main/{Info.Placement.ToString().ToLower()}/{i}/{j}/*");
                            }
                        }
                        else
                        {
                            for (int j = Math.Max(columns - length - 1, 0); j < columns; j++)
                            {
                                result.Add($"main/{Info.Placement.ToString().ToLower()}/{i}/{j}/*");
                            }
                        }
                    }
                }
                else
                {
                    // This matches the steep-slope outer split above. The difference is that the
                    // float cast wraps the whole product, rows * (slope - 2).
                    float split = columns / (float)(rows * (Info.Slope - 2));

                    for (int i = 0; i < rows; i++)
                    {
                        int length = (int)Math.Round((i + 1) * split + (2 - (int)Info.Placement) * columns / (8 - Info.Slope));

                        if (isCorner)
                        {
                            for (int j = 0; j <= length; j++)
                            {
                                result.Add($"main/{Info.Placement.ToString().ToLower()}/{i}/{j}/*");
                            }
                        }
                        else
                        {
                            for (int j = Math.Max(columns - length - 1, 0); j < columns; j++)
                            {
                                result.Add($"main/{Info.Placement.ToString().ToLower()}/{i}/{j}/*");
                            }
                        }
                    }
                }
            }
            else if (RoofCornerType == AutoSlopeCornerType.Inner)
            {
                // The Inner branch needs CornerInfo to have a value, or .Value throws.
                AutoSlopeCornerInfo cornerInfo = CornerInfo!.Value;

                // Rows, the virtual row scale and stepP1 come from the corner's slope and
                // placement. Split and step come from this entity's Info.
                int rows = variant.Shape.Rows[cornerInfo.Slope - 1];
                int columns = variant.Shape.Columns;

                bool isCorner = BlockFacing.FromCode(Block.Variant["side"]).GetCW() == BlockFacing.FromCode(cornerInfo.Direction);

                float ceilRows = rows * Math.Max(4f - cornerInfo.Slope, 1);
                float split = (Info.Slope > 3
                    ? columns / (float)(Info.Slope - 2)
                    : columns * (4 - Info.Slope)) / ceilRows;

                float stepP1 = 0;
                // Prevent overlap at lower and upper corners of different slopes.
                if (cornerInfo.Slope == 1)
                {
                    stepP1 = rows * (2 - (int)cornerInfo.Placement);
                }
                else if (cornerInfo.Slope == 2)
                {
                    stepP1 = cornerInfo.Placement == AutoSlopePlacement.Upper ? 0 : rows;
                }

                float step = Info.Slope switch
                {
                    1 => (int)Info.Placement * columns,
                    2 => Info.Placement == AutoSlopePlacement.Lower ? 0 : columns,
                    4 => Info.Placement == AutoSlopePlacement.Lower ? 0 : -columns / 2f,
                    5 => -(int)Info.Placement * columns / 3f,
                    _ => 0
                };

                for (int i = 0; i < rows; i++)
                {
                    // The length is rounded to an integer with the step already subtracted, as in
                    // the inner-ridge case.
                    int currentLength = (int)Math.Round(split * (ceilRows - i - stepP1) - step, 0);

                    if (isCorner)
                    {
                        for (int j = columns - currentLength; j < columns; j++)
                        {
                            // The corner's placement names the path group here, not
                            // Info.Placement, because the cells belong to the corner's shape.
                            result.Add($"main/{cornerInfo.Placement.ToString().ToLower()}/{i}/{j}/*");
                        }
                    }
                    else
                    {
                        for (int j = 0; j < currentLength; j++)
                        {
                            result.Add($"main/{cornerInfo.Placement.ToString().ToLower()}/{i}/{j}/*");
                        }
                    }
                }
            }

            return result.ToArray();
        }
    }
}
