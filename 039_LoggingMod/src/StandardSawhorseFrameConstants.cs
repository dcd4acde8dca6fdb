/*
 * Holds fixed plank and nail counts for the standard sawhorse frame.
 */
using Vintagestory.API.Common;

namespace LoggingMod
{
    public static class StandardSawhorseFrameConstants
    {
        public const int RequiredPlanks = 36;
        public const int RequiredNails = 20;
    }
}
