// Stand-in for the host game's API.
using System;

namespace Vintagestory.API.Client
{
    /// <summary>A mesh uploaded to the graphics card, split by texture; the stand-in keeps no geometry.</summary>
    public class MultiTextureMeshRef : IDisposable
    {
        public bool Disposed;
        /// <summary>The mesh was uploaded; a stand-in ref is so from its creation.</summary>
        public bool Initialized = true;
        /// <summary>One mesh per texture, paired by index with textureids; the stand-in uploads none.</summary>
        public MeshRef[] meshrefs = new MeshRef[0];
        public int[] textureids = new int[0];
        public void Dispose() => Disposed = true;
    }
}
