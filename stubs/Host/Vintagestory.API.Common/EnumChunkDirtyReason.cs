// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>Why a chunk was marked dirty.</summary>
    public enum EnumChunkDirtyReason
    {
        NewlyCreated,
        NewlyLoaded,
        MarkedDirty
    }
}
