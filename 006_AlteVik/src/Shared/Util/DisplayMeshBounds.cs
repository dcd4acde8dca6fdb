/*
 * Stores a display mesh's axis-aligned box as its horizontal centre, bottom height and three
 * sizes, so a caller can seat the mesh by its base centre. WithoutTranslation moves only that
 * centre point by subtracting a translation and leaves the sizes unchanged.
 */
using Vintagestory.API.MathTools;

namespace AlteVik.Shared.Util;

public readonly struct DisplayMeshBounds
{
    public readonly float CenterX;
    public readonly float MinY;
    public readonly float CenterZ;
    public readonly float Width;
    public readonly float Height;
    public readonly float Depth;

    public float MaxY => MinY + Height;

    /// <summary>
    /// Centred in a unit block with sizes of 0.001, so divisions by its sizes stay finite.
    /// </summary>
    public static readonly DisplayMeshBounds Empty = new(0.5f, 0f, 0.5f, 0.001f, 0.001f, 0.001f);

    public DisplayMeshBounds(float centerX, float minY, float centerZ, float width, float height, float depth)
    {
        CenterX = centerX;
        MinY = minY;
        CenterZ = centerZ;
        Width = width;
        Height = height;
        Depth = depth;
    }

    public DisplayMeshBounds WithoutTranslation(FastVec3f translation)
    {
        return new DisplayMeshBounds(
            CenterX - translation.X,
            MinY - translation.Y,
            CenterZ - translation.Z,
            Width,
            Height,
            Depth);
    }
}
