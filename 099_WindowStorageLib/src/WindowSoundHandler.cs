using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace WindowStorageLib
{
    /// <summary>
    /// The pane slide sound (block attribute "slideSound", else the door sound), played at most once
    /// per client tick so that a linked stack opening together sounds once.
    /// </summary>
    public class WindowSoundHandler
    {
        private readonly BEWindowStorageLib be;
        private readonly ICoreClientAPI capi;
        private bool playedThisTick;

        public WindowSoundHandler(BEWindowStorageLib be, ICoreClientAPI capi)
        {
            this.be = be;
            this.capi = capi;
        }

        public void PlaySlideSound()
        {
            if (capi == null || be.Pos == null || playedThisTick) return;
            playedThisTick = true;
            string sound = be.Block?.Attributes?["slideSound"].AsString(null) ?? "game:sounds/block/door";
            capi.World.PlaySoundAt(new AssetLocation(sound), be.Pos.X + 0.5, be.Pos.Y + 0.5, be.Pos.Z + 0.5, null, true, 16, 1f);
        }

        /// <summary>Called every 500 ms on the client.</summary>
        public void Tick() => playedThisTick = false;

        public void Dispose() => playedThisTick = true;
    }
}
