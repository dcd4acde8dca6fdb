// Stand-in for the host game's API.
using System;

namespace Vintagestory.API.Common
{
    /// <summary>A decoded image: its size and ARGB pixels.</summary>
    public abstract class BitmapRef : IDisposable
    {
        public abstract int Width { get; }
        public abstract int Height { get; }
        public abstract int[] Pixels { get; }
        public abstract int GetPixel(int x, int y);
        public virtual void Dispose() { }
    }
}
