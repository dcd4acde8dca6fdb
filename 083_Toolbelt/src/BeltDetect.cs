/*
 * Reports whether the local player wears a toolbelt by reading two synced entity attributes, a
 * worn flag and a slot count. It returns false once disposed or while the world, player or entity
 * attributes are unavailable.
 */
using System;
using Vintagestory.API.Client;

namespace Toolbelt
{
    public sealed class BeltDetect : IDisposable
    {
        private readonly ICoreClientAPI capi;
        private bool disposed;

        private const string WatchedKeySlotCount = "toolbelt-qslots";

        public BeltDetect(ICoreClientAPI capi)
        {
            this.capi = capi;
        }

        public bool IsWearingBelt()
        {
            if (disposed) return false;

            var player = capi.World?.Player;
            if (player?.Entity?.WatchedAttributes != null)
            {
                // Either the worn flag or a positive slot count means a belt is equipped.
                bool byFlag = player.Entity.WatchedAttributes.GetBool("toolbelt-worn", false);
                if (byFlag) return true;

                int count = player.Entity.WatchedAttributes.GetInt(WatchedKeySlotCount, 0);
                // A count of zero or below means no belt, and a missing key reads as 0.
                return count > 0;
            }

            return false;
        }

        public void Dispose() => disposed = true;
    }
}
