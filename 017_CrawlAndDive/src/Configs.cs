/*
 * Client-side copy of the four tuning values, starting at the same defaults as CADServerConfig.
 * ApplyFromServer replaces all four together, and Crawl and Dive read them at the moment they act.
 */
using System.Text.Json;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace CrawlAndDive
{
    internal static class Configs
    {
        // RUNTIME (mirrors server)
        public static float CrawlSpeedDelta { get; private set; } = -0.6f;
        public static double UpwardImpulse { get; private set; } = 0.11;
        public static double SlideSpeed { get; private set; } = 0.4;
        public static bool DisableDive { get; private set; } = false;

        public static void ApplyFromServer(float crawlSpeedDelta, double upwardImpulse, double slideSpeed, bool disableDive)
        {
            CrawlSpeedDelta = crawlSpeedDelta;
            UpwardImpulse = upwardImpulse;
            SlideSpeed = slideSpeed;
            DisableDive = disableDive;
        }
    }
}
