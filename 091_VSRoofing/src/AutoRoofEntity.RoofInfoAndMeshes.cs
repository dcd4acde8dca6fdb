/*
 * Works out, from the roof blocks around this one, which frame beams it should draw and which eave
 * variants its four horizontal neighbours carry, and builds the tesselated meshes it renders.
 * Every neighbour position is measured from the block's "side" variant. GenerateRoofMesh puts the
 * frame beams from GenerateBeams and the main shape together into one mesh.
 * GenerateFenceConnectMesh joins roof beams with a vertical fence post when the block sits above a
 * fence. GeneratePlantMesh places a plant on the slope using per-slope offset tables and then
 * turns it to match the side.
 */
using System.Linq;
using Vintagestory.API;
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
        #region Roof Info

        /// <summary>
        /// Checks eight neighbour positions: counter-clockwise, clockwise, back (toward "side"),
        /// back-above, above, the back block only when its side faces this one, the opposite
        /// direction, and below. A missing neighbour gives null, and null makes the slope/placement
        /// comparisons false, so an empty side counts as a mismatch.
        /// </summary>
        protected AutoRoofInfo CalculateRoofInfo()
        {
            AutoRoofInfo backBeams = new AutoRoofInfo();
            backBeams.LeftBeam = true;
            backBeams.RightBeam = false;
            backBeams.TopBeam = false;
            backBeams.CornerRightBeam = false;
            backBeams.LeftEdge = false;
            backBeams.RightEdge = false;

            BlockPos ccwPos = Pos.AddCopy(BlockFacing.FromCode(Block.Variant["side"]).GetCCW());
            BlockPos cwPos = Pos.AddCopy(BlockFacing.FromCode(Block.Variant["side"]).GetCW());
            BlockPos backPos = Pos.AddCopy(BlockFacing.FromCode(Block.Variant["side"]));
            BlockPos backAbovePos = Pos.AddCopy(BlockFacing.FromCode(Block.Variant["side"])).AddCopy(BlockFacing.UP);
            BlockPos abovePos = Pos.AddCopy(BlockFacing.UP);

            var ccwSlopeInfo = GetMatchingAutoSlopeInfo(ccwPos, CornerMatch.All);
            var cwSlopeInfo = GetMatchingAutoSlopeInfo(cwPos, CornerMatch.All);
            var backAboveSlopeInfo = GetMatchingAutoSlopeInfo(backAbovePos, CornerMatch.All, false);
            var backPosSlopeInfo = GetMatchingAutoSlopeInfo(backPos, CornerMatch.All);
            var aboveSlopeInfo = GetMatchingAutoSlopeInfo(abovePos, CornerMatch.All);
            var backSlopeInfo = GetMatchingAutoSlopeInfo(
                Pos.AddCopy(BlockFacing.FromCode(Block.Variant["side"])),
                BlockFacing.FromCode(Block.Variant["side"]).Opposite.Code,
                CornerMatch.All,
                false);
            var backBackSlopeInfo = GetMatchingAutoSlopeInfo(
                Pos.AddCopy(BlockFacing.FromCode(Block.Variant["side"]).Opposite),
                CornerMatch.All);
            var belowSlopeInfo = GetMatchingAutoSlopeInfo(
                Pos.AddCopy(BlockFacing.DOWN),
                CornerMatch.All);

            if (SideEaveVariant == EaveVariant.Right)
            {
                backBeams.LeftBeam = false;
            }

            // When the counter-clockwise neighbour matches both Slope and Placement, the default
            // stands. The only thing that clears LeftBeam in that case is the Right eave check
            // above.
            if (!(ccwSlopeInfo?.Slope == Info.Slope && ccwSlopeInfo?.Placement == Info.Placement))
            {
                backBeams.LeftBeam = SideEaveVariant != EaveVariant.Right;
            }

            // RightBeam starts false. It becomes true only when the clockwise neighbour is missing
            // or differs in slope or placement, and the eave is not Left.
            if (!(cwSlopeInfo?.Slope == Info.Slope && cwSlopeInfo?.Placement == Info.Placement))
            {
                backBeams.RightBeam = SideEaveVariant != EaveVariant.Left;
            }

            // With nothing behind, behind-above, back-facing or above, this block is the top of
            // the roof and gets a top beam.
            if (backPosSlopeInfo == null && backAboveSlopeInfo == null && backSlopeInfo == null && aboveSlopeInfo == null)
            {
                backBeams.TopBeam = true;
            }

            // When a back neighbour faces this block and nothing lies above either block, only the
            // north and east sides draw the top beam. This looks like it keeps two facing blocks
            // from both drawing one.
            if (backSlopeInfo != null && backAboveSlopeInfo == null && aboveSlopeInfo == null)
            {
                if (Block.Variant["side"] == "north" || Block.Variant["side"] == "east")
                {
                    backBeams.TopBeam = true;
                }
            }

            // The bottom beam shows only when neither the block below nor the one in the opposite
            // direction is a matching roof.
            if (belowSlopeInfo == null && backBackSlopeInfo == null)
            {
                backBeams.BottomBeam = true;
            }
            else
            {
                backBeams.BottomBeam = false;
            }

            // Edges look only at whether any roof is present to the side, not whether its slope
            // matches.
            backBeams.LeftEdge = ccwSlopeInfo == null;
            backBeams.RightEdge = cwSlopeInfo == null;

            // CornerRightBeam is only written for Outer corners. For other corner types it keeps
            // the false set at the start.
            if (RoofCornerType == AutoSlopeCornerType.Outer)
            {
                backBeams.CornerRightBeam = cwSlopeInfo == null;
            }

            return backBeams;
        }

        /// <summary>
        /// Walks the first four entries of BlockFacing.ALLFACES. For each one it looks for a roof
        /// whose side points back at this block, first level with it and then one block lower, and
        /// copies that entity's SideEaveVariant. Faces with neither keep the enum's default value.
        /// </summary>
        protected EaveVariant[] CalculateRidgeRoofInfo()
        {
            EaveVariant[] eaves = new EaveVariant[4];

            for (int i = 0; i < 4; i++)
            {
                // Note: We could ensure that the side is pointed downwards, but we don't need to for now.
                var slopeInfo = GetMatchingAutoSlopeInfo(
                    Pos.AddCopy(BlockFacing.ALLFACES[i]),
                    BlockFacing.ALLFACES[i].Opposite.Code,
                    CornerMatch.All,
                    false);
                var slopeInfoBelow = GetMatchingAutoSlopeInfo(
                    Pos.AddCopy(BlockFacing.ALLFACES[i]).AddCopy(BlockFacing.DOWN),
                    BlockFacing.ALLFACES[i].Opposite.Code,
                    CornerMatch.All,
                    false);
                if (slopeInfo != null)
                {
                    // The entity is read at the same position whose slope info matched.
                    var be = Api?.World.BlockAccessor.GetBlockEntity<AutoRoofEntity>(Pos.AddCopy(BlockFacing.ALLFACES[i]));
                    eaves[i] = be.SideEaveVariant;
                }
                else if (slopeInfoBelow != null)
                {
                    var be = Api?.World.BlockAccessor.GetBlockEntity<AutoRoofEntity>(
                        Pos.AddCopy(BlockFacing.ALLFACES[i]).AddCopy(BlockFacing.DOWN));
                    eaves[i] = be.SideEaveVariant;
                }
            }

            return eaves;
        }

        /// <summary>
        /// The base maximum slope is 5. Derived roof entities can override it.
        /// </summary>
        protected virtual int GetMaxSlope()
        {
            return 5;
        }

        #endregion

        #region Generate Mesh

        /// <summary>
        /// Returns null only when both meshes are null. Otherwise the frame mesh serves as the base
        /// and the main mesh is shifted by the side-specific translation and appended. The main
        /// mesh is disposed once its data has been added to the frame mesh.
        /// </summary>
        private MeshData GenerateRoofMesh(ITesselatorAPI tesselator)
        {
            MeshData frameMesh = GenerateFrameMeshData(tesselator);
            MeshData mainMesh = GenerateMainMeshData(tesselator);

            if (mainMesh != null)
            {
                Vec3f shapeTrans = RoofBlock.GetShapeTranslation(Block.Variant["side"]);
                if (shapeTrans != null)
                {
                    mainMesh.Translate(shapeTrans);
                }

                if (frameMesh != null)
                {
                    frameMesh.AddMeshData(mainMesh);
                    mainMesh.Dispose();
                }
                else
                {
                    frameMesh = mainMesh;
                }

            }

            return frameMesh;
        }

        /// <summary>
        /// Returns whichever of the roof-beam and fence-post meshes exist, merged when both do. It
        /// returns null when the block is not above a fence.
        /// </summary>
        private MeshData GenerateFenceConnectMesh(ITesselatorAPI tesselator)
        {
            if (IsAboveFence())
            {
                MeshData fencePartMesh = GenerateFenceConnectRoofMeshData(tesselator); ;
                MeshData fenceMesh = GenerateFenceConnectMeshData(tesselator);

                if (fencePartMesh != null && fenceMesh != null)
                {
                    fencePartMesh.AddMeshData(fenceMesh);
                    return fencePartMesh;
                }
                else if (fencePartMesh != null)
                {
                    return fencePartMesh;
                }
                else if (fenceMesh != null)
                {
                    return fenceMesh;
                }
            }

            return null;
        }

        /// <summary>
        /// Info.Slope indexes the lookup tables from 1, and Placement picks the second index.
        /// Slopes 3 and up shift the plant -1/16 on x; for example slope 3 gives x = -0.0625.
        /// </summary>
        private MeshData GeneratePlantMesh(ITesselatorAPI tesselator)
        {
            MeshData plantMesh = null;

            if (Plant != null)
            {
                tesselator.TesselateBlock(Plant.Block, out plantMesh);

                if (Plant.Block is BlockMushroom)
                {
                    // A mushroom is tilted about the X axis by the negative table angle, converted
                    // from degrees to radians, so that it lies along the slope.
                    float offsetAngleRad = (-(TILT_LOOKUP[Info.Slope - 1])) * GameMath.PI / 180;
                    plantMesh.Rotate(new Vec3f(0, 0, 0), offsetAngleRad, 0, 0);
                    plantMesh.Translate(
                        new Vec3f((Info.Slope < 3 ? 0f : -0.0625f), MUSHROOM_OFFSET_LOOKUP[Info.Slope - 1][(int)Info.Placement], 0));
                }
                else
                {
                    // Other plants get the slope offset plus an extra 1/8 block of height.
                    plantMesh.Translate(
                        new Vec3f((Info.Slope < 3 ? 0f : -0.0625f), OFFSET_LOOKUP[Info.Slope - 1][(int)Info.Placement] + (0.125f), 0));
                }
                // The Y rotation comes after the offsets, so the offsets above are expressed in
                // the block's unrotated frame.
                plantMesh.Rotate(0, RoofBlock.GetBaseRotation(Block.Variant["side"]), 0);
            }

            return plantMesh;
        }

        /// <summary>
        /// Tesselates every beam of every variant group from GenerateBeams into one mesh. Each
        /// beam's index within its group and the current snow-cover layers are passed on to
        /// GenerateBeamMesh. The result is null when no beams exist.
        /// </summary>
        private MeshData GenerateFrameMeshData(ITesselatorAPI tesselator)
        {
            MeshData meshData = null;

            var beamDictionary = GenerateBeams();

            int snowCoveredLayers = SnowCovered;

            foreach (var (variant, beams) in beamDictionary)
            {
                for (int i = 0; i < beams.Length; i++)
                {
                    MeshData beamMesh = GenerateBeamMesh(tesselator, _frameVariant, variant, beams[i], i, snowCoveredLayers);

                    if (meshData == null)
                    {
                        meshData = beamMesh;
                    }
                    else
                    {
                        meshData.AddMeshData(beamMesh);
                    }
                }
            }

            return meshData;
        }

        /// <summary>
        /// Fence-connect roof beams always use the "primary" variant and are built with zero snow
        /// layers.
        /// </summary>
        private MeshData GenerateFenceConnectRoofMeshData(ITesselatorAPI tesselator)
        {
            MeshData meshData = null;

            Beam[] beams = GenerateFenceRoofBeams();

            for (int i = 0; i < beams.Length; i++)
            {
                MeshData beamMesh = GenerateBeamMesh(tesselator, _frameVariant, "primary", beams[i], i, 0);

                if (meshData == null)
                {
                    meshData = beamMesh;
                }
                else
                {
                    meshData.AddMeshData(beamMesh);
                }
            }

            return meshData;
        }

        private MeshData GenerateFenceConnectMeshData(ITesselatorAPI tesselator)
        {
            // If the shape is one of the hollow, the fence will need to be covered.
            float hollowSlopeModifier = Info.Slope < 3 ? 1f / (4 - Info.Slope) : 0;
            // Only slopes below 3 get the hollow adjustment. For slope 1 the modifier is 1/3, for
            // slope 2 it is 1/2, and above that it is 0. It is multiplied by the depth offset for
            // the current slope and placement.
            float hollowPlacementModifier = Info.Slope < 3 ? HEIGHT_DEPTH_OFFSET[Info.Slope - 1, (int)Info.Placement] : 0;

            float height = ROOF_CONNECT_HEIGHT_OFFSET[Info.Slope - 1];
            height += hollowSlopeModifier * hollowPlacementModifier;

            // The post runs straight up through the block centre from the floor to the computed
            // height.
            Beam fenceBeam = new()
            {
                Start = new Vec3f(0.5f, 0, 0.5f),
                End = new Vec3f(0.5f, height, 0.5f)
            };

            Block block = GetFenceBlock();
            if (block == null)
            {
                return null;
            }

            // The first part of the fence block's code selects its registered AutoFence. A code
            // with no registered fence yields no post.
            string fenceVariant = block.FirstCodePart();

            if (!RoofBlock.Fences.TryGetValue(fenceVariant, out AutoFence fence))
            {
                return null;
            }

            // Fence meshes come from the RoofBlock's cache for this variant and are then fitted to
            // the beam using the fence's own offset and rotation.
            var meshes = (Block as RoofBlock).GetOrCreateFenceMesh(tesselator, fenceVariant, block);

            return generateMesh(fenceBeam.Start, fenceBeam.End, BlockFacing.ALLFACES[0], meshes, fence.offset, fence.rotation);
        }

        #endregion
    }
}
