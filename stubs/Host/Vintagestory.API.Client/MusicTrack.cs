// Stand-in for the host game's API.
using System;

namespace Vintagestory.API.Client
{
    /// <summary>A music track of the music engine; the stand-in plays nothing, fading out ends it at once.</summary>
    public class MusicTrack : IMusicTrack
    {
        public string Name { get; set; }
        public float Priority = 1f;
        public bool ForceActive;
        public ILoadedSound Sound;
        public bool IsActive { get; set; } = true;

        public void FadeOut(float seconds, Action onFadedOut = null)
        {
            IsActive = false;
            onFadedOut?.Invoke();
        }
    }
}
