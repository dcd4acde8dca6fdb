/*
 * Holds a mutable debug pose for a fill mesh: an offset, a rotation on each axis and a uniform
 * scale, with a copy method and an in-place clamp.
 */
using Vintagestory.API.MathTools;

namespace AlteVik.Features.Debug
{
    internal sealed class FillMeshDebugPose
    {
        public float OffsetX { get; set; }
        public float OffsetY { get; set; }
        public float OffsetZ { get; set; }
        public float RotX { get; set; }
        public float RotY { get; set; }
        public float RotZ { get; set; }
        /// <summary>
        /// Scale starts at 1 so a new pose leaves size unchanged; the other values start at 0.
        /// </summary>
        public float Scale { get; set; } = 1f;

        /// <summary>
        /// All values are floats, so the copy is fully independent of this instance.
        /// </summary>
        public FillMeshDebugPose Clone()
        {
            return new FillMeshDebugPose
            {
                OffsetX = OffsetX,
                OffsetY = OffsetY,
                OffsetZ = OffsetZ,
                RotX = RotX,
                RotY = RotY,
                RotZ = RotZ,
                Scale = Scale
            };
        }

        public void Normalize()
        {
            // Each value is clamped, not wrapped: RotY 270 becomes 180 rather than -90, and Scale
            // 8 becomes 6.
            OffsetX = GameMath.Clamp(OffsetX, -2f, 2f);
            OffsetY = GameMath.Clamp(OffsetY, -2f, 2f);
            OffsetZ = GameMath.Clamp(OffsetZ, -2f, 2f);
            RotX = GameMath.Clamp(RotX, -180f, 180f);
            RotY = GameMath.Clamp(RotY, -180f, 180f);
            RotZ = GameMath.Clamp(RotZ, -180f, 180f);
            Scale = GameMath.Clamp(Scale, 0.1f, 6f);
        }
    }
}
