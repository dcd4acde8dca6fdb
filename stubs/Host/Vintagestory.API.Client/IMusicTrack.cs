// Stand-in for the host game's API.
using System;

namespace Vintagestory.API.Client
{
    public interface IMusicTrack
    {
        string Name { get; }
        bool IsActive { get; }
        /// <summary>Fades the track out over the given seconds, then calls onFadedOut.</summary>
        void FadeOut(float seconds, Action onFadedOut = null);
    }
}
