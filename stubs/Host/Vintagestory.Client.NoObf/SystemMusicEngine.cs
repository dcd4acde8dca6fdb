// Stand-in for the host game's API.
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.Common;

namespace Vintagestory.Client.NoObf
{
    /// <summary>The client's music engine: once a second, when no track plays, it starts the next one (the stand-in plays no sound).</summary>
    public class SystemMusicEngine : ModSystem
    {
        ICoreClientAPI capi;

        public override bool ShouldLoad(EnumAppSide forSide) => forSide == EnumAppSide.Client;

        public override void StartClientSide(ICoreClientAPI api)
        {
            capi = api;
            api.Event.RegisterGameTickListener(OnEverySecond, 1000);
        }

        public void OnEverySecond(float dt)
        {
            if (capi is ClientCoreAPI impl && (impl.CurrentMusicTrack == null || !impl.CurrentMusicTrack.IsActive))
            {
                impl.CurrentMusicTrack = new MusicTrack { Name = "music" };
            }
        }
    }
}
