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
        public void SetPitch(float val) => Params.Pitch = val;
        public void SetPosition(float x, float y, float z) => Params.Position = new Vintagestory.API.MathTools.Vec3f(x, y, z);
        public void SetPosition(Vintagestory.API.MathTools.Vec3f position) => SetPosition(position.X, position.Y, position.Z);
        public void SetLooping(bool on) => Params.ShouldLoop = on;
        /// <summary>The stand-in has no time for a fade: the volume is reached at once and onFaded runs.</summary>
        public void FadeTo(double newVolume, float duration, System.Action<ILoadedSound> onFaded) { Params.Volume = (float)newVolume; onFaded?.Invoke(this); }
        public void FadeIn(float duration, System.Action<ILoadedSound> onFaded) => FadeTo(1, duration, onFaded);
        public void FadeOut(float duration, System.Action<ILoadedSound> onFaded) => FadeTo(0, duration, onFaded);
        public void Dispose() { IsPlaying = false; IsDisposed = true; }
    }
}
