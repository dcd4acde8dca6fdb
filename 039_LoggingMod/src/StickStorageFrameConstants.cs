/*
 * Stick and cattail-top counts, plus a hold duration, for the stick storage frame.
 */
using Vintagestory.API.Common;

namespace LoggingMod
{
    public static class StickStorageFrameConstants
    {
        public const int RequiredSticks = 6;
        public const int RequiredCattailTops = 4;
        public const float HoldDuration = 3.0f;
    }
}
