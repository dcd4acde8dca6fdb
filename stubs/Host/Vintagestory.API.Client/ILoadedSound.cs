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
        void Dispose();
    }
}
