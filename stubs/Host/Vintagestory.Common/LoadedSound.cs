// Stand-in for the host game's API.
using Vintagestory.API.Client;

namespace Vintagestory.Common
{
    /// <summary>Keeps whether the sound plays and at what volume; no audio.</summary>
    public class LoadedSound : ILoadedSound
    {
        public LoadedSound(SoundParams param) { Params = param; }

        public SoundParams Params { get; }
        public bool IsPlaying { get; private set; }
        public bool IsDisposed { get; private set; }
        public void Start() => IsPlaying = !IsDisposed;
        public void Stop() => IsPlaying = false;
        public void SetVolume(float val) => Params.Volume = val;
        public void Dispose() { IsPlaying = false; IsDisposed = true; }
    }
}
