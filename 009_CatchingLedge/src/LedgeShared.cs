/*
 * Loads two JSON files from the game's ModConfig folder. One holds client catch settings and the
 * other holds server rules for hands and movement. Both are exposed as static properties. Each
 * loader first writes a file of defaults when none exists, then reads the file back. If reading or
 * parsing throws, it logs the error and restores the defaults. Until a loader runs, the property
 * initialisers hold the same values as the defaults.
 */
using System.Text.Json;
using Vintagestory.API.Common;

namespace CatchingLedge
{
    internal static class CatchingLedgeConfig
    {
        /// <summary>
        /// Shape of the client file. The Comment* strings are written into the JSON as inline
        /// explanations and are never read back into any setting.
        /// </summary>
        private sealed class Data
        {
            public string CommentHoldToCatch { get; set; } =
                "If true you need to hold the Catch Ledge key.";
            public bool HoldToCatch { get; set; } = false;
            public string CommentCameraShake { get; set; } =
                "Camera shake intensity when latching onto a ledge.";
            public double CameraShake { get; set; } = 0.2;
        }

        public static bool HoldToCatch { get; private set; }

        public static float CameraShake { get; private set; } = 0.2f;

        public static void LoadOrCreate(ICoreAPI api)
        {
            string dir = api.GetOrCreateDataPath("ModConfig");
            string path = System.IO.Path.Combine(dir, "CatchingLedgeClient.json");

            if (!System.IO.File.Exists(path))
            {
                var data = new Data();
                var options = new JsonSerializerOptions { WriteIndented = true };
                System.IO.File.WriteAllText(path, JsonSerializer.Serialize(data, options));
            }

            try
            {
                string json = System.IO.File.ReadAllText(path);
                // A file whose content is the JSON literal null yields a fresh Data, which means
                // all defaults.
                Data data = JsonSerializer.Deserialize<Data>(json) ?? new Data();
                HoldToCatch = data.HoldToCatch;
                // Negative values are clamped to zero and others kept. For example, -0.5 becomes 0
                // and 0.35 stays 0.35, then narrows to float.
                CameraShake = (float)System.Math.Max(0, data.CameraShake);
            }
            catch (System.Exception ex)
            {
                api.Logger.Error($"[CatchingLedgeConfig] Failed to load config: {ex}");
                HoldToCatch = false;
                CameraShake = 0.2f;
            }
        }
    }

    internal static class CatchingLedgeServerConfig
    {
        /// <summary>
        /// Shape of the server file, with the same pattern of Comment* strings that are written out
        /// but never used.
        /// </summary>
        private sealed class Data
        {
            public string CommentRequireEmptyHands { get; set; } =
                "If true main and offhand must be empty to use grab/hang.";
            public bool RequireEmptyHands { get; set; } = true;
            public string CommentLeapSideSpeed { get; set; } =
                "Impulse for side and backwards leaps while hanging.";
            public double LeapSideSpeed { get; set; } = 0.13;
            public string CommentLeapUpSpeed { get; set; } =
                "Impulse for upward leaps while hanging.";
            public double LeapUpSpeed { get; set; } = 0.18;
            public string CommentLateralSpeed { get; set; } =
                "Lateral slide speed along the ledge while hanging.";
            public double LateralSpeed { get; set; } = 0.03;
            public string CommentGrabActionLockSec { get; set; } =
                "Cooldown for perfoming actions after grabbing ledge.";
            public double GrabActionLockSec { get; set; } = 0;
        }

        /// <summary>
        /// Initial values mirror the Data defaults, so reads before LoadOrCreate see the same
        /// numbers.
        /// </summary>
        public static bool RequireEmptyHands { get; private set; } = true;
        public static double LeapSideSpeed { get; private set; } = 0.13;
        public static double LeapUpSpeed { get; private set; } = 0.18;
        public static double LateralSpeed { get; private set; } = 0.03;
        public static double GrabActionLockSec { get; private set; } = 0.0;

        public static void LoadOrCreate(Vintagestory.API.Server.ICoreServerAPI sapi)
        {
            string dir = sapi.GetOrCreateDataPath("ModConfig");
            string path = System.IO.Path.Combine(dir, "CatchingLedgeServer.json");
            if (!System.IO.File.Exists(path))
            {
                var data = new Data();
                System.IO.File.WriteAllText(path,
                    JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true }));
            }
            try
            {
                string json = System.IO.File.ReadAllText(path);
                Data data = JsonSerializer.Deserialize<Data>(json) ?? new Data();
                // Copied as read, with no range checks. A value of 0 for GrabActionLockSec means
                // there is no cooldown.
                RequireEmptyHands = data.RequireEmptyHands;
                LeapSideSpeed = data.LeapSideSpeed;
                LeapUpSpeed = data.LeapUpSpeed;
                LateralSpeed = data.LateralSpeed;
                GrabActionLockSec = data.GrabActionLockSec;
            }
            catch (System.Exception ex)
            {
                sapi.Logger.Error($"[CatchingLedgeServerConfig] Failed to load: {ex}");
                // Fallback values match the Data defaults above.
                RequireEmptyHands = true;
                LeapSideSpeed = 0.13; LeapUpSpeed = 0.18;
                LateralSpeed = 0.03; GrabActionLockSec = 0;
            }
        }
    }
}
