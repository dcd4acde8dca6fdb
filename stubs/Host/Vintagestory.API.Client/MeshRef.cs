// Stand-in for the host game's API.
using System;

namespace Vintagestory.API.Client
{
    /// <summary>A mesh uploaded to the graphics card; the stand-in keeps no geometry.</summary>
    public class MeshRef : IDisposable
    {
        public bool Disposed;
        /// <summary>The mesh was uploaded; a stand-in ref is so from its creation.</summary>
        public bool Initialized = true;
        public virtual void Dispose() => Disposed = true;
    }
}
