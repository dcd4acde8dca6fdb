/*
 * Builds the client-side geometry for an auto-roof block: the straight beam segments that link it
 * to fence-style supports, each beam's mesh, and the main roof mesh. GenerateMainMeshData sends
 * ridge blocks to GenerateRidgeMainMeshData and every other roof type to
 * GenerateStandardMainMeshData. Each path tesselates one or more roof shapes with a shared
 * material texture source, rotates them to a block side, shifts them by the variant's shape offset
 * and merges them into one MeshData. Both paths read the block's slope, corner and ridge state
 * (Info, CornerInfo, RidgeInfo, RidgeConnectInfo, RidgeRoofInfo) and return null when there are no
 * materials or the variant cannot slope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace VSRoofing
{
    public partial class AutoRoofEntity : BlockEntityChisel, IRotatable
    {
        /// <summary>
        /// Returns beam segments in block-local coordinates, already rotated to their facing. Only
        /// Standard roofs with no corner or with an outer corner yield beams; inner corners, eaves
        /// and ridges give an empty array.
        /// </summary>
        private Beam[] GenerateFenceRoofBeams()
        {
            List<Beam> beams = new List<Beam>();
            switch (RoofType)
            {
                case AutoRoofType.Standard:
                    // Only slopes below 3 get the extra near-offset term: slope 1 gives a weight
                    // of 1/3 and slope 2 gives 1/2. From slope 3 on, both the weight and the table
                    // lookup are skipped, so the term is zero.
                    float offsetWeightsNear = Info.Slope < 3 ? 1f / (4 - Info.Slope) : 0;
                    float offsetHeightNear = (Info.Slope < 3) ? HEIGHT_DEPTH_OFFSET[Info.Slope - 1, (int)Info.Placement] : 0;
                    // Slope - 1 is used as a table index here and above, so Slope must be at least
                    // 1 and within the table's rows.
                    float baseOffsetY = ROOF_CONNECT_HEIGHT_OFFSET[Info.Slope - 1];
                    baseOffsetY += offsetWeightsNear * offsetHeightNear;
                    if (RoofCornerType == AutoSlopeCornerType.None)
                    {
                        float minBaseFaceZ = 0f;
                        float maxBaseFaceZ = 1f;
                        // The beam runs along z at x = 0.5 before rotation; a Left side eave trims
                        // it to z 0..0.5 and a Right one to z 0.5..1, so only half of the edge is
                        // covered.
                        if (SideEaveVariant == EaveVariant.Left)
                            maxBaseFaceZ = 0.5f;
                        else if (SideEaveVariant == EaveVariant.Right)
                            minBaseFaceZ = 0.5f;
                        Beam histBeam = new Beam()
                        {
                            Start = new Vec3f(0.5f, baseOffsetY, minBaseFaceZ),
                            End = new Vec3f(0.5f, baseOffsetY, maxBaseFaceZ),
                        };
                        // Start and end are rotated about the block centre by the same side angle
                        // so the segment keeps its length and turns with the block.
                        histBeam.Start = histBeam.Start.RotateAboutCenter(RoofBlock.GetBaseRotation(Block.Variant["side"]));
                        histBeam.End = histBeam.End.RotateAboutCenter(RoofBlock.GetBaseRotation(Block.Variant["side"]));
                        beams.Add(histBeam);
                    }
                    else if (RoofCornerType == AutoSlopeCornerType.Outer)
                    {
                        // An outer corner gets two half-length beams, one aligned to the block's
                        // side and one to the corner direction. flipSides is true when the corner
                        // lies counter-clockwise of the side. It then swaps which half each beam
                        // covers, so the two halves still meet at z 0.5.
                        bool flipSides = BlockFacing.FromCode(Block.Variant["side"]).GetCCW() == BlockFacing.FromCode(CornerInfo?.Direction);
                        Beam histBeam = new Beam()
                        {
                            Start = new Vec3f(0.5f, baseOffsetY, flipSides ? 0f : 0.5f),
                            End = new Vec3f(0.5f, baseOffsetY, flipSides ? 0.5f : 1f),
                        };
                        histBeam.Start = histBeam.Start.RotateAboutCenter(RoofBlock.GetBaseRotation(Block.Variant["side"]));
                        histBeam.End = histBeam.End.RotateAboutCenter(RoofBlock.GetBaseRotation(Block.Variant["side"]));
                        beams.Add(histBeam);

                        // The second half covers the z range opposite the first; it is rotated by
                        // the corner direction rather than the block side.
                        histBeam = new Beam()
                        {
                            Start = new Vec3f(0.5f, baseOffsetY, flipSides ? 0.5f : 0f),
                            End = new Vec3f(0.5f, baseOffsetY, flipSides ? 1f : 0.5f),
                        };
                        histBeam.Start = histBeam.Start.RotateAboutCenter(RoofBlock.GetBaseRotation(CornerInfo?.Direction));
                        histBeam.End = histBeam.End.RotateAboutCenter(RoofBlock.GetBaseRotation(CornerInfo?.Direction));
                        beams.Add(histBeam);
                    }
                    break;
                case AutoRoofType.Eave:
                    // No need for beams for eave
                    break;
                case AutoRoofType.Ridge:
                    break;
            }
            return beams.ToArray();
        }

        /// <summary>
        /// Builds the mesh for one beam from the block's cached or newly created beam meshes,
        /// chosen by type, beam type, frame and snow state, and stretched between the beam's end
        /// points with an inward radial shift of 0.125.
        /// </summary>
        private MeshData GenerateBeamMesh(ITesselatorAPI tesselator, string type, string beamType, Beam beam, int i, int snowCovered)
        {
            const float BEAM_RADIAL_SHIFT = 0.125f;
            MeshData[] beamMeshes = (Block as RoofBlock).GetOrCreateBeamMesh(tesselator, type, beamType, Frame, snowCovered);
            MeshData beamMesh = generateMesh(beam.Start, beam.End, BlockFacing.ALLFACES[0], beamMeshes, -BEAM_RADIAL_SHIFT);

            // For ridges the beam index i is added to Y before hashing, so each beam of the same
            // block gets its own jitter.
            int offsetY = RoofType == AutoRoofType.Ridge ? i : 0;
            // Each axis gets a deterministic shift from a position hash reduced mod 500, divided
            // by 500000, giving 0 to about 0.001 of a block; a hash of 250 gives 0.0005. Because
            // the inputs differ only in sign, the three axes usually differ, and the same block
            // gets the same shift on every rebuild.
            float shiftX = GameMath.MurmurHash3Mod(-Pos.X * 100, (Pos.Y + offsetY) * 100, Pos.Z * 100, 500) / 500000f;
            float shiftY = GameMath.MurmurHash3Mod(Pos.X * 100, -(Pos.Y + offsetY) * 100, Pos.Z * 100, 500) / 500000f;
            float shiftZ = GameMath.MurmurHash3Mod(Pos.X * 100, (Pos.Y + offsetY) * 100, -Pos.Z * 100, 500) / 500000f;
            beamMesh.Translate(shiftX, shiftY, shiftZ);

            return beamMesh;
        }

        /// <summary>
        /// Eave and any unlisted roof type share the standard path; only Ridge is handled apart.
        /// </summary>
        private MeshData GenerateMainMeshData(ITesselatorAPI tesselator)
        {
            switch (RoofType)
            {
                case AutoRoofType.Ridge:
                    return GenerateRidgeMainMeshData(tesselator);
                case AutoRoofType.Standard:
                case AutoRoofType.Eave:
                default:
                    return GenerateStandardMainMeshData(tesselator);
            }
        }

        /// <summary>
        /// Returns null unless there is at least one material collection, the variant key is
        /// registered and that variant supports slopes. Otherwise it tesselates the main slope and
        /// then appends any corner geometry into the same mesh.
        /// </summary>
        private MeshData GenerateStandardMainMeshData(ITesselatorAPI tesselator)
        {
            List<AutoRoofMaterialCollection> materialCollections = MaterialsReadOnly.ToList();
            if (materialCollections.Count() > 0 && RoofBlock.AutoRoofVariants.TryGetValue(_roofVariant, out AutoRoofVariant variant) && HasSlopeSupport(_roofVariant))
            {
                MeshData mesh;
                ICoreClientAPI capi = Api as ICoreClientAPI;
                // One texture source is built here and reused for the corner tesselations below,
                // so all parts take their textures from the same materials.
                ITexPositionSource ts = new MaterialsTextureSource(capi, materialCollections, variant, Pos, false, SnowCovered);
                // Any corner or side eave asks for the barebones form of the shape, leaving the
                // missing parts to the corner or eave geometry.
                bool barebones = RoofCornerType != AutoSlopeCornerType.None || SideEaveVariant != EaveVariant.None;
                Shape roofShape = GetOrCreateRoofShape(capi, variant, Info, barebones, SnowCovered);
                // Rotation is about Y only, by the block's side angle. Standard roofs get the
                // standard element filter; every other type reaching this method gets the eave
                // filter.
                tesselator.TesselateShape(
                    "vsroofing",
                    roofShape,
                    out mesh,
                    ts,
                    new Vec3f(0f, RoofBlock.GetBaseRotation(Block.Variant["side"]), 0f),
                    selectiveElements: RoofType == AutoRoofType.Standard ? GenerateStandardSelectiveElements() : GenerateEaveSelectiveElements());
                if (variant.Shape.Offset.Length() != 0)
                {
                    // The variant's offset is rotated by the same side angle so it moves the mesh
                    // in the roof's own frame, not in world axes.
                    var v = variant.Shape.Offset.RotatedCopy(RoofBlock.GetBaseRotation(Block.Variant["side"]));
                    mesh.Translate(v);
                }

                if (RoofCornerType == AutoSlopeCornerType.Outer || RoofCornerType == AutoSlopeCornerType.Inner)
                {
                    AutoSlopeCornerInfo cornerInfo = (AutoSlopeCornerInfo)CornerInfo;
                    // An inner corner builds a separate barebones shape from the corner data,
                    // while an outer corner reuses the main shape, only turned to the corner
                    // direction with a different element filter.
                    Shape cornerShape = RoofCornerType == AutoSlopeCornerType.Inner ? GetOrCreateRoofShape(capi, variant, (AutoSlopeInfo)cornerInfo, true, SnowCovered) : roofShape;
                    tesselator.TesselateShape(
                        "vsroofing",
                        cornerShape,
                        out MeshData cornerMesh,
                        ts,
                        new Vec3f(0f, RoofBlock.GetBaseRotation(cornerInfo.Direction), 0f),
                        selectiveElements: RoofType == AutoRoofType.Standard ? GenerateCornerSelectiveElements() : GenerateEaveCornerSelectiveElements());
                    if (variant.Shape.Offset.Length() != 0)
                    {
                        var v = variant.Shape.Offset.RotatedCopy(RoofBlock.GetBaseRotation(cornerInfo.Direction));
                        cornerMesh.Translate(v);
                    }
                    // The corner geometry is copied into the main mesh, after which the temporary
                    // corner mesh is disposed.
                    mesh.AddMeshData(cornerMesh);
                    cornerMesh.Dispose();
                }
                else if (RoofCornerType == AutoSlopeCornerType.InnerRidge)
                {
                    // An inner-ridge corner has up to two halves: Item1 is tesselated facing
                    // clockwise of the block's side and Item2 counter-clockwise, and either may be
                    // absent.
                    for (int i = 0; i < 2; i++)
                    {
                        AutoSlopeCornerInfo? info = i == 0 ? RidgeCornerInfo?.Item1 : RidgeCornerInfo?.Item2;
                        if (info != null)
                        {
                            AutoSlopeCornerInfo cornerInfo = (AutoSlopeCornerInfo)info;
                            Shape cornerShape = GetOrCreateRoofShape(capi, variant, (AutoSlopeInfo)cornerInfo, true, SnowCovered);
                            BlockFacing siblingFacing = BlockFacing.FromCode(Block.Variant["side"]);
                            string side = i == 0 ? siblingFacing.GetCW().Code : siblingFacing.GetCCW().Code;
                            tesselator.TesselateShape(
                                "vsroofing",
                                cornerShape,
                                out MeshData cornerMesh,
                                ts,
                                new Vec3f(0f, RoofBlock.GetBaseRotation(side), 0f),
                                selectiveElements: GenerateCornerInnerRidgeSelectiveElements(cornerInfo));
                            // Apart from the rotation, these halves take the block's per-side
                            // shape translation when one is defined, then the variant offset.
                            Vec3f shift = RoofBlock.GetShapeTranslation(side);
                            if (shift != null) cornerMesh.Translate(shift);
                            if (variant.Shape.Offset.Length() != 0)
                            {
                                var v = variant.Shape.Offset.RotatedCopy(RoofBlock.GetBaseRotation(side));
                                cornerMesh.Translate(v);
                            }

                            mesh.AddMeshData(cornerMesh);
                            cornerMesh.Dispose();
                        }
                    }
                }
                return mesh;
            }
            return null;
        }

        /// <summary>
        /// Builds a ridge from up to four slope chunks, one per horizontal face, plus inner pieces
        /// for faces that have no slope. The first chunk produced becomes the result mesh and later
        /// ones are appended to it; null comes back if no chunk is produced or the precondition
        /// fails.
        /// </summary>
        private MeshData GenerateRidgeMainMeshData(ITesselatorAPI tesselator)
        {
            List<AutoRoofMaterialCollection> materialCollections = MaterialsReadOnly.ToList();
            if (materialCollections.Count > 0 && RoofBlock.AutoRoofVariants.TryGetValue(_roofVariant, out AutoRoofVariant variant) && HasSlopeSupport(_roofVariant))
            {
                MeshData mesh = null;
                AutoSlopeInfo?[] ridgeInfo;
                // A ridge with no neighbour data is drawn as two slopes, clockwise and
                // counter-clockwise of the block's side, both taken from this block's own Info.
                if (EmptyRidge())
                {
                    ridgeInfo = new AutoSlopeInfo?[4];
                    ridgeInfo[BlockFacing.FromCode(Block.Variant["side"]).GetCW().Index] = Info;
                    ridgeInfo[BlockFacing.FromCode(Block.Variant["side"]).GetCCW().Index] = Info;
                }
                else
                {
                    ridgeInfo = RidgeInfo;
                }
                // Iterates the first four faces of BlockFacing.ALLFACES, the horizontal ones, and
                // uses each face's Index into the four-entry ridge arrays.
                for (int i = 0; i < 4; i++)
                {
                    AutoSlopeInfo? chunkInfo = ridgeInfo[BlockFacing.ALLFACES[i].Index];
                    if (chunkInfo != null)
                    {
                        AutoSlopeInfo slopeInfo = (AutoSlopeInfo)ridgeInfo[BlockFacing.ALLFACES[i].Index];
                        AutoSlopeInfo? infoCCW = ridgeInfo[BlockFacing.ALLFACES[i].GetCCW().Index];
                        AutoSlopeInfo? infoCW = ridgeInfo[BlockFacing.ALLFACES[i].GetCW().Index];
                        ICoreClientAPI capi = Api as ICoreClientAPI;
                        // A chunk is barebones when a slope sits on either neighbouring face, or
                        // when this face's ridge eave value is above zero but below
                        // EaveVariant.Both.
                        bool barebones = infoCCW != null || infoCW != null || (RidgeRoofInfo[i] > 0 && RidgeRoofInfo[i] < EaveVariant.Both);
                        Shape roofShape = GetOrCreateRoofShape(capi, variant, slopeInfo, barebones, SnowCovered);
                        ITexPositionSource ts = new MaterialsTextureSource(Api as ICoreClientAPI ?? null, materialCollections, variant, Pos, false, SnowCovered);
                        // Each chunk is turned to the face opposite the slope's face and then
                        // moved by that opposite side's shape translation and the variant offset.
                        tesselator.TesselateShape(
                            "vsroofing",
                            roofShape,
                            out MeshData chunkMesh,
                            ts,
                            new Vec3f(0f, RoofBlock.GetBaseRotation(BlockFacing.ALLFACES[i].Opposite.Code), 0f),
                            selectiveElements: GenerateRidgeSelectiveElements(slopeInfo, infoCCW, infoCW, RidgeRoofInfo[i]));
                        Vec3f shift = RoofBlock.GetShapeTranslation(BlockFacing.ALLFACES[i].Opposite.Code);
                        if (shift != null) chunkMesh.Translate(shift);
                        if (variant.Shape.Offset.Length() != 0)
                        {
                            var v = variant.Shape.Offset.RotatedCopy(RoofBlock.GetBaseRotation(BlockFacing.ALLFACES[i].Opposite.Code));
                            chunkMesh.Translate(v);
                        }

                        // The first chunk is taken as the result mesh itself; later chunks are
                        // copied into it.
                        if (mesh == null)
                        {
                            mesh = chunkMesh;
                        }
                        else
                        {
                            mesh.AddMeshData(chunkMesh);
                        }
                    }
                    else
                    {
                        (AutoSlopeCornerInfo? slopeCCW, AutoSlopeCornerInfo? slopeCW) = RidgeConnectInfo[i];
                        // With no slope on this face, the corner links stored for it can still add
                        // geometry, each built from the corner data only when the face named by
                        // the corner's direction also lacks a slope.
                        if (slopeCCW != null)
                        {
                            AutoSlopeInfo? slopeInfo = ridgeInfo[BlockFacing.FromCode(slopeCCW?.Direction).Index];
                            if (slopeInfo == null)
                            {
                                ICoreClientAPI capi = Api as ICoreClientAPI;
                                // The counter-clockwise link reads Item2 of the connect entry at
                                // the corner's direction and passes false to the inner element
                                // filter; the clockwise branch below reads Item1 and passes true.
                                AutoSlopeCornerInfo? cornerInfo = RidgeConnectInfo[BlockFacing.FromCode(slopeCCW?.Direction).Index].Item2;
                                Shape roofShape = GetOrCreateRoofShape(capi, variant, (AutoSlopeInfo)slopeCCW, true, SnowCovered);
                                ITexPositionSource ts = new MaterialsTextureSource(Api as ICoreClientAPI ?? null, materialCollections, variant, Pos, false, SnowCovered);
                                tesselator.TesselateShape(
                                    "vsroofing",
                                    roofShape,
                                    out MeshData chunkMesh,
                                    ts,
                                    new Vec3f(0f, RoofBlock.GetBaseRotation(BlockFacing.FromCode(slopeCCW?.Direction).Opposite.Code), 0f),
                                    selectiveElements: GenerateRidgeInnerSelectiveElements((AutoSlopeInfo)slopeCCW, (AutoSlopeInfo?)cornerInfo, false));
                                // The inner piece takes the same opposite-side rotation,
                                // translation and variant offset as a full slope chunk, keyed to
                                // the corner's direction.
                                Vec3f shift = RoofBlock.GetShapeTranslation(BlockFacing.FromCode(slopeCCW?.Direction).Opposite.Code);
                                if (shift != null) chunkMesh.Translate(shift);
                                if (variant.Shape.Offset.Length() != 0)
                                {
                                    var v = variant.Shape.Offset.RotatedCopy(RoofBlock.GetBaseRotation(BlockFacing.FromCode(slopeCCW?.Direction).Opposite.Code));
                                    chunkMesh.Translate(v);
                                }

                                if (mesh == null)
                                {
                                    mesh = chunkMesh;
                                }
                                else
                                {
                                    mesh.AddMeshData(chunkMesh);
                                }
                            }
                        }
                        if (slopeCW != null)
                        {
                            // Mirrors the counter-clockwise branch for the clockwise corner link,
                            // so a face can add up to two inner pieces.
                            AutoSlopeInfo? slopeInfo = ridgeInfo[BlockFacing.FromCode(slopeCW?.Direction).Index];
                            if (slopeInfo == null)
                            {
                                ICoreClientAPI capi = Api as ICoreClientAPI;
                                (AutoSlopeCornerInfo? cornerInfo, _) = RidgeConnectInfo[BlockFacing.FromCode(slopeCW?.Direction).Index];
                                Shape roofShape = GetOrCreateRoofShape(capi, variant, (AutoSlopeInfo)slopeCW, true, SnowCovered);
                                ITexPositionSource ts = new MaterialsTextureSource(Api as ICoreClientAPI ?? null, materialCollections, variant, Pos, false, SnowCovered);
                                tesselator.TesselateShape(
                                    "vsroofing",
                                    roofShape,
                                    out MeshData chunkMesh,
                                    ts,
                                    new Vec3f(0f, RoofBlock.GetBaseRotation(BlockFacing.FromCode(slopeCW?.Direction).Opposite.Code), 0f),
                                    selectiveElements: GenerateRidgeInnerSelectiveElements((AutoSlopeInfo)slopeCW, (AutoSlopeInfo?)cornerInfo, true));
                                Vec3f shift = RoofBlock.GetShapeTranslation(BlockFacing.FromCode(slopeCW?.Direction).Opposite.Code);
                                if (shift != null) chunkMesh.Translate(shift);
                                if (variant.Shape.Offset.Length() != 0)
                                {
                                    var v = variant.Shape.Offset.RotatedCopy(RoofBlock.GetBaseRotation(BlockFacing.FromCode(slopeCW?.Direction).Opposite.Code));
                                    chunkMesh.Translate(v);
                                }

                                if (mesh == null)
                                {
                                    mesh = chunkMesh;
                                }
                                else
                                {
                                    mesh.AddMeshData(chunkMesh);
                                }
                            }
                        }
                    }
                }
                // Null here means every face was empty and no link added an inner piece.
                return mesh;
            }
            return null;
        }
    }
}
