// Stand-in for the host game's API.
using System;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Client
{
    /// <summary>A unit cube drawn as lines (nothing is drawn in the stand-in).</summary>
    public class WireframeCube : IDisposable
    {
        public int Color;
        public bool Disposed;

        public static WireframeCube CreateUnitCube(ICoreClientAPI capi, int color = int.MinValue) => new WireframeCube { Color = color };

        public void Render(ICoreClientAPI capi, Matrixf mat, float lineWidth = 1.6f, Vec4f color = null) { }

        public void Dispose() => Disposed = true;
    }
}
