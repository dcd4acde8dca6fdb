using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace VSRoofing
{
    public partial class AutoRoofEntity : BlockEntityChisel, IRotatable
    {
        /// <summary>
        /// Adds the roof (frame beams and material layers), the fence joint, the plant and the
        /// chiselled fill to the chunk mesh. The meshes are made once and kept until ClearMeshData.
        /// </summary>
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            MeshData roof, fence, plant;
            lock (_meshLock)
            {
                roof = RoofMesh ??= GenerateRoofMesh(tessThreadTesselator);
                fence = FenceConnectMesh ??= GenerateFenceConnectMesh(tessThreadTesselator);
                plant = PlantMesh ??= GeneratePlantMesh(tessThreadTesselator);
            }

            foreach (var mesh in new[] { roof, fence, plant, VoxelCuboids.Count > 0 ? Mesh ?? GenMesh() : null })
            {
                if (mesh != null) mesher.AddMeshData(mesh);
            }
            return true;
        }

        /// <summary>The overlay of an eave's corner piece: the standard corner overlay cut to the eave's lower rows.</summary>
        private string[] GenerateEaveCornerSelectiveElements()
        {
            if (!RoofBlock.AutoRoofVariants.TryGetValue(_roofVariant, out AutoRoofVariant variant)) return [];

            int slope = RoofCornerType == AutoSlopeCornerType.Inner && CornerInfo != null ? CornerInfo.Value.Slope : Info.Slope;
            int rows = variant.Shape.Rows[slope - 1];
            int halfRows = rows > 5 ? rows / 2 + 1 : rows / 2;

            // Paths read main/{placement}/{row}/{column}/*.
            return GenerateStandardCornerSelectiveElements().Where(path => int.Parse(path.Split('/')[2]) < halfRows).ToArray();
        }

        /// <summary>The part of a neighbouring slope drawn in an inner ridge corner, cut along the valley it forms with this piece.</summary>
        private string[] GenerateCornerInnerRidgeSelectiveElements(AutoSlopeCornerInfo cornerInfo)
        {
            bool isCorner = BlockFacing.FromCode(Block.Variant["side"]).GetCW() == BlockFacing.FromCode(cornerInfo.Direction);
            return GenerateValleySelectiveElements(cornerInfo, Info, isCorner);
        }

        /// <summary>The part of a ridge's side slope that meets the connecting roof, cut along their valley.</summary>
        private string[] GenerateRidgeInnerSelectiveElements(AutoSlopeInfo slope, AutoSlopeInfo? cornerInfo, bool cw)
        {
            return GenerateValleySelectiveElements(slope, cornerInfo ?? slope, cw);
        }

        /// <summary>
        /// One side of a ridge: the whole slope (or the eave's half) when no side beside it slopes,
        /// else cut to the hip where the clockwise and counter-clockwise slopes meet it.
        /// </summary>
        private string[] GenerateRidgeSelectiveElements(AutoSlopeInfo slope, AutoSlopeInfo? infoCCW, AutoSlopeInfo? infoCW, EaveVariant eave)
        {
            if (!RoofBlock.AutoRoofVariants.TryGetValue(_roofVariant, out AutoRoofVariant variant)) return [];

            string placement = slope.Placement.ToString().ToLower();
            bool halfEave = eave == EaveVariant.Left || eave == EaveVariant.Right;
            if (infoCCW == null && infoCW == null && !halfEave) return [$"main/{placement}/*"];

            int rows = variant.Shape.Rows[slope.Slope - 1];
            int columns = variant.Shape.Columns;
            int half = columns / 2;
            var result = new List<string>();
            for (int i = 0; i < rows; i++)
            {
                // The hip narrows the row from the side of each sloping neighbour, as an outer corner does.
                int length = slope.Slope <= 3
                    ? (int)Math.Round((i + 1) * (float)columns / rows)
                    : (int)Math.Round((i + 1) * (columns / (float)(rows * (slope.Slope - 2))) + (2 - (int)slope.Placement) * columns / (8 - slope.Slope));
                int start = eave == EaveVariant.Right ? half : 0;
                int end = eave == EaveVariant.Left ? half : columns;
                if (infoCW != null) end = Math.Min(end, length + 1);
                if (infoCCW != null) start = Math.Max(start, columns - length - 1);
                for (int j = start; j < end; j++) result.Add($"main/{placement}/{i}/{j}/*");
            }
            return result.ToArray();
        }

        /// <summary>
        /// The cells of the own slope on one side of the valley it forms with the other slope,
        /// filled from the right (fromRight) or the left; the same diagonal as an inner corner.
        /// </summary>
        private string[] GenerateValleySelectiveElements(AutoSlopeInfo own, AutoSlopeInfo other, bool fromRight)
        {
            if (!RoofBlock.AutoRoofVariants.TryGetValue(_roofVariant, out AutoRoofVariant variant)) return [];

            int rows = variant.Shape.Rows[own.Slope - 1];
            int columns = variant.Shape.Columns;
            float ceilRows = rows * Math.Max(4f - own.Slope, 1);
            float split = (other.Slope > 3 ? columns / (float)(other.Slope - 2) : columns * (4 - other.Slope)) / ceilRows;
            float stepP1 = own.Slope == 1 ? rows * (2 - (int)own.Placement) : own.Slope == 2 && own.Placement != AutoSlopePlacement.Upper ? rows : 0;
            float step = other.Slope switch
            {
                1 => (int)other.Placement * columns,
                2 => other.Placement == AutoSlopePlacement.Lower ? 0 : columns,
                4 => other.Placement == AutoSlopePlacement.Lower ? 0 : -columns / 2f,
                5 => -(int)other.Placement * columns / 3f,
                _ => 0
            };

            string placement = own.Placement.ToString().ToLower();
            var result = new List<string>();
            for (int i = 0; i < rows; i++)
            {
                int length = (int)Math.Round(split * (ceilRows - i - stepP1) - step, 0);
                for (int j = fromRight ? Math.Max(columns - length, 0) : 0; j < (fromRight ? columns : Math.Min(length, columns)); j++)
                {
                    result.Add($"main/{placement}/{i}/{j}/*");
                }
            }
            return result.ToArray();
        }
    }
}
