// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>A sound loaded on the client; it is played and stopped, and sounds nowhere in the stand-in.</summary>
    public interface ILoadedSound
    {
        SoundParams Params { get; }
        bool IsPlaying { get; }
        bool IsDisposed { get; }
        void Start();
        void Stop();
        void SetVolume(float val);
        void SetPitch(float val);
        void SetPosition(float x, float y, float z);
        void SetPosition(Vintagestory.API.MathTools.Vec3f position);
        void SetLooping(bool on);
        /// <summary>Moves the volume to the value over the seconds (at once in the stand-in), then calls onFaded.</summary>
        void FadeTo(double newVolume, float duration, System.Action<ILoadedSound> onFaded);
        void FadeIn(float duration, System.Action<ILoadedSound> onFaded);
        void FadeOut(float duration, System.Action<ILoadedSound> onFaded);
        void Dispose();
        /// <summary>Sounds are not played by the stand-in, so filtering changes nothing.</summary>
        void SetLowPassfiltering(float value) { }
    }
}
