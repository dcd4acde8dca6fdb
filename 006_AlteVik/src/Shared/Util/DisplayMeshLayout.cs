/*
 * Measures meshes and turns those measurements plus placement settings into matrices for drawing
 * items on a display block. Measure gives the bounding box, UniformScaleToFit picks one scale that
 * fits it into a target box, and the transform getters read a ground-storage or ground transform
 * from the stack. GetAlignmentBounds takes a transform's translation out of the bounds, and the
 * Build*Matrix methods use those bounds to put the mesh's base centre at an anchor after facing,
 * offset, rotation and scale. The Add* methods hand the resulting matrix to the chunk mesher.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace AlteVik.Shared.Util;

internal static class DisplayMeshLayout
{
    public static DisplayMeshBounds Measure(MeshData mesh)
    {
        // A missing or empty vertex array returns Empty, whose tiny sizes keep later scale
        // divisions finite.
        int vertexCount = mesh.VerticesCount;
        if (mesh.xyz == null || vertexCount <= 0)
            return DisplayMeshBounds.Empty;

        float minX = float.MaxValue;
        float minY = float.MaxValue;
        float minZ = float.MaxValue;
        float maxX = float.MinValue;
        float maxY = float.MinValue;
        float maxZ = float.MinValue;

        // Positions are packed as x,y,z triples, so vertex i starts at index 3*i.
        for (int vertexIndex = 0; vertexIndex < vertexCount; vertexIndex++)
        {
            int xyzIndex = vertexIndex * 3;
            float x = mesh.xyz[xyzIndex];
            float y = mesh.xyz[xyzIndex + 1];
            float z = mesh.xyz[xyzIndex + 2];

            minX = Math.Min(minX, x);
            minY = Math.Min(minY, y);
            minZ = Math.Min(minZ, z);
            maxX = Math.Max(maxX, x);
            maxY = Math.Max(maxY, y);
            maxZ = Math.Max(maxZ, z);
        }

        // Sizes are floored at 0.001, so a flat quad lying in the XZ plane, with a true height of
        // 0, still reports a height of 0.001.
        return new DisplayMeshBounds(
            (minX + maxX) * 0.5f,
            minY,
            (minZ + maxZ) * 0.5f,
            Math.Max(maxX - minX, 0.001f),
            Math.Max(maxY - minY, 0.001f),
            Math.Max(maxZ - minZ, 0.001f));
    }

    public static float UniformScaleToFit(DisplayMeshBounds bounds, float targetWidth, float targetHeight, float targetDepth)
    {
        float boundsWidth = Math.Max(bounds.Width, 0.001f);
        float boundsHeight = Math.Max(bounds.Height, 0.001f);
        float boundsDepth = Math.Max(bounds.Depth, 0.001f);

        // The smallest of the three ratios wins, so no axis overflows. For example, bounds of
        // 0.5×0.25×1 fitted into a 0.5 cube give min(1, 2, 0.5) = 0.5.
        return Math.Min(targetWidth / boundsWidth, Math.Min(targetHeight / boundsHeight, targetDepth / boundsDepth));
    }

    public static void ApplyModelTransform(MeshData mesh, ModelTransform? transform)
    {
        if (transform == null)
            return;

        // Fills in any unset parts of the transform, changing the transform object itself, before
        // it is applied to the mesh.
        transform.EnsureDefaultValues();
        mesh.ModelTransform(transform);
    }

    public static ModelTransform? GetGroundStorageOrGroundTransform(ItemStack stack)
    {
        // The stack's item attributes win over the collectible's class attributes, and both win
        // over the plain ground transform.
        JsonObject ownTransform = stack.ItemAttributes?["groundStorageTransform"];
        if (ownTransform?.Exists == true)
            return ownTransform.AsObject<ModelTransform>(null!);

        JsonObject classTransform = stack.Collectible?.Attributes?["groundStorageTransform"];
        if (classTransform?.Exists == true)
            return classTransform.AsObject<ModelTransform>(null!);

        return GetGroundTransform(stack);
    }

    public static ModelTransform? GetGroundTransform(ItemStack stack)
    {
        // Cloned so a caller can change the result without altering the collectible's own ground
        // transform.
        return stack.Collectible?.GroundTransform?.Clone();
    }

    public static DisplayMeshBounds GetAlignmentBounds(DisplayMeshBounds bounds, ModelTransform? transform)
    {
        if (transform == null)
            return bounds;

        transform.EnsureDefaultValues();
        // The matrix later translates by minus these bounds. Because the translation was taken out
        // here, it survives that step, and a configured translation still shifts the item away
        // from the anchor.
        return bounds.WithoutTranslation(transform.Translation);
    }

    public static void AddAnchoredMesh(
        ITerrainMeshPool mesher,
        MeshData mesh,
        DisplayMeshBounds alignmentBounds,
        float facingRotationDeg,
        float anchorX,
        float anchorY,
        float anchorZ,
        float offsetX,
        float offsetY,
        float offsetZ,
        float yawDeg,
        float pitchDeg,
        float rollDeg,
        float scale)
    {
        mesher.AddMeshData(mesh, BuildAnchoredMatrix(
            alignmentBounds,
            facingRotationDeg,
            anchorX,
            anchorY,
            anchorZ,
            offsetX,
            offsetY,
            offsetZ,
            yawDeg,
            pitchDeg,
            rollDeg,
            scale).Values);
    }

    public static void AddAnchoredMeshOnSurface(
        ITerrainMeshPool mesher,
        MeshData sourceMesh,
        DisplayMeshBounds bounds,
        float blockYRotation,
        float anchorX,
        float floorY,
        float anchorZ,
        float localXOffset,
        float localYOffset,
        float localZOffset,
        float surfacePitchDeg,
        float yawDeg,
        float pitchDeg,
        float rollDeg,
        float scale)
    {
        mesher.AddMeshData(sourceMesh, BuildAnchoredSurfaceMatrix(
            bounds,
            blockYRotation,
            anchorX,
            floorY,
            anchorZ,
            localXOffset,
            localYOffset,
            localZOffset,
            surfacePitchDeg,
            yawDeg,
            pitchDeg,
            rollDeg,
            scale).Values);
    }

    public static Matrixf BuildAnchoredMatrix(
        DisplayMeshBounds alignmentBounds,
        float facingRotationDeg,
        float anchorX,
        float anchorY,
        float anchorZ,
        float offsetX,
        float offsetY,
        float offsetZ,
        float yawDeg,
        float pitchDeg,
        float rollDeg,
        float scale)
    {
        // The operations act on the mesh in reverse order. The base centre moves to the origin and
        // is scaled, rolled, pitched and yawed about that point. It is then moved to the anchor
        // plus offset relative to the block centre and finally turned by the facing about the
        // block's vertical centre line. For example, facing 90 with anchor (0.5, 0, 0.5) and no
        // offset leaves the item at the block centre, only turned.
        return new Matrixf()
            .Translate(0.5f, 0f, 0.5f)
            .RotateYDeg(facingRotationDeg)
            .Translate(anchorX - 0.5f + offsetX, anchorY + offsetY, anchorZ - 0.5f + offsetZ)
            .RotateYDeg(yawDeg)
            .RotateXDeg(pitchDeg)
            .RotateZDeg(rollDeg)
            .Scale(scale, scale, scale)
            .Translate(-alignmentBounds.CenterX, -alignmentBounds.MinY, -alignmentBounds.CenterZ);
    }

    /// <summary>
    /// Puts the mesh's base centre at the target point, unturned and unscaled.
    /// </summary>
    public static Matrixf BuildAnchoredMatrix(DisplayMeshBounds bounds, float targetY, float targetCenterX, float targetCenterZ)
    {
        return new Matrixf()
            .Translate(targetCenterX, targetY, targetCenterZ)
            .Translate(-bounds.CenterX, -bounds.MinY, -bounds.CenterZ);
    }

    public static Matrixf BuildAnchoredSurfaceMatrix(
        DisplayMeshBounds alignmentBounds,
        float facingRotationDeg,
        float anchorX,
        float anchorY,
        float anchorZ,
        float offsetX,
        float offsetY,
        float offsetZ,
        float surfacePitchDeg,
        float yawDeg,
        float pitchDeg,
        float rollDeg,
        float scale)
    {
        // Same order as BuildAnchoredMatrix, except that the surface pitch comes after the move to
        // the anchor and before the item's own yaw. The item therefore tilts about its anchor
        // point rather than about the block.
        return new Matrixf()
            .Translate(0.5f, 0f, 0.5f)
            .RotateYDeg(facingRotationDeg)
            .Translate(anchorX - 0.5f + offsetX, anchorY + offsetY, anchorZ - 0.5f + offsetZ)
            .RotateXDeg(surfacePitchDeg)
            .RotateYDeg(yawDeg)
            .RotateXDeg(pitchDeg)
            .RotateZDeg(rollDeg)
            .Scale(scale, scale, scale)
            .Translate(-alignmentBounds.CenterX, -alignmentBounds.MinY, -alignmentBounds.CenterZ);
    }
}
