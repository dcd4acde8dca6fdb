/*
 * Reads hallway-wind settings from ModConfig/CaveSymphony/TunnelHowl.json into static read-only
 * properties, creating the file from schema defaults on first run. The nested ConfigData defines
 * both the file layout and the defaults, and each value has a companion "Comment" string that is
 * written out for people editing the file and is ignored after reading. LoadOrCreate copies each
 * value unchanged, except the sound list, which falls back when it is empty. Call it before
 * reading the properties.
 */
using System;
using System.IO;
using Vintagestory.API.Common;
using System.Text.Json;

namespace CaveSymphony.Config
{
    public static class CaveEntranceConfig
    {
        // ============================
        // Public configuration values
        // ============================
        public static bool EnableHallwaySystem   { get; private set; }
        public static bool EnableLogging         { get; private set; }
        public static int  MinLightThreshold     { get; private set; }
        /// <summary>
        /// Pairs with MinLightThreshold to give a light range, 10 to 17 by default; the loader does
        /// not check that Min is at most Max.
        /// </summary>
        public static int  MaxLightThreshold     { get; private set; }
        public static double WindThreshold       { get; private set; }
        public static float MaxVolume            { get; private set; }
        public static float FadeInTime           { get; private set; }
        public static float FadeOutTime          { get; private set; }
        public static int  NearbyRadius          { get; private set; }

        /// <summary>Asset paths for hallway wind sounds.</summary>
        public static System.Collections.Generic.List<string> HowlAssetPaths { get; private set; } = new();

        #region JSON schema
        private class ConfigData
        {
            public string EnableHallwaySystemComment { get; set; } = "true = enable hallway-wind system";
            public bool EnableHallwaySystem { get; set; } = true;

            public string EnableLoggingComment { get; set; } = "true = show debug messages";
            public bool EnableLogging { get; set; } = false;

            public string MinLightThresholdComment { get; set; } = "lowest sunlight level that still counts";
            public int MinLightThreshold { get; set; } = 10;

            public string MaxLightThresholdComment { get; set; } = "highest sunlight level that still counts";
            public int MaxLightThreshold { get; set; } = 17;

            public string WindThresholdComment { get; set; } = "wind speed needed to keep the howl playing";
            public double WindThreshold { get; set; } = 0.5;

            public string MaxVolumeComment { get; set; } = "how loud the howl gets at full strength";
            public float MaxVolume { get; set; } = 2f;

            public string FadeInTimeComment { get; set; } = "seconds to fade from silence to full volume";
            public float FadeInTime { get; set; } = 2f;

            public string FadeOutTimeComment { get; set; } = "seconds to fade out when wind dies";
            public float FadeOutTime { get; set; } = 6f;

            public string NearbyRadiusComment { get; set; } = "blocks inside which a second howl wont spawn";
            public int NearbyRadius { get; set; } = 8;

            public string HowlAssetPathsComment { get; set; } = "list of hallway-wind sounds to choose from";
            /// <summary>
            /// A JSON array in the file replaces this list entirely rather than adding to it.
            /// </summary>
            public System.Collections.Generic.List<string> HowlAssetPaths { get; set; } =
                new() { "sounds/hallway/hallway_wind", "sounds/hallway/hallway_wind2" };
        }
        #endregion

        /// <summary>
        /// Reads TunnelHowl.json from ModConfig/CaveSymphony or writes it if missing, then assigns all static fields.
        /// </summary>
        public static void LoadOrCreate(ICoreAPI api)
        {
            // ---- Path: ModConfig/CaveSymphony/TunnelHowl.json
            var modConfigRoot = api.GetOrCreateDataPath("ModConfig");
            var folder  = Path.Combine(modConfigRoot, "CaveSymphony");
            Directory.CreateDirectory(folder);
            // The file is named TunnelHowl.json, not after this class, so look for that name when
            // editing settings.
            var file = Path.Combine(folder, "TunnelHowl.json");

            // 1. First-run generation
            if (!File.Exists(file))
            {
                var defaults = new ConfigData();
                // This write is outside the try, so an error while creating the file propagates to
                // the caller.
                File.WriteAllText(file,
                    System.Text.Json.JsonSerializer.Serialize(defaults, new JsonSerializerOptions { WriteIndented = true }));
            }

            // 2. Load & assign
            try
            {
                // Properties absent from the JSON keep their initializer defaults, and a null
                // document falls back to a fresh ConfigData. Malformed JSON, including comments or
                // trailing commas under the default options, throws into the catch.
                var cfg = System.Text.Json.JsonSerializer.Deserialize<ConfigData>(File.ReadAllText(file)) ?? new ConfigData();

                EnableHallwaySystem   = cfg.EnableHallwaySystem;
                EnableLogging         = cfg.EnableLogging;
                MinLightThreshold     = cfg.MinLightThreshold;
                MaxLightThreshold     = cfg.MaxLightThreshold;
                WindThreshold         = cfg.WindThreshold;
                MaxVolume             = cfg.MaxVolume;
                FadeInTime            = cfg.FadeInTime;
                FadeOutTime           = cfg.FadeOutTime;
                NearbyRadius          = cfg.NearbyRadius;
                // For a missing list the null-conditional gives a null count, and null > 0 is
                // false, so both null and empty lists fall back. The fallback holds only
                // "sounds/hallway/hallway_wind", one entry rather than the two schema defaults.
                // For example, "HowlAssetPaths": [] yields a one-item list.
                HowlAssetPaths        = cfg.HowlAssetPaths?.Count > 0
                                        ? cfg.HowlAssetPaths
                                        : new System.Collections.Generic.List<string> { "sounds/hallway/hallway_wind" };

                if (EnableLogging) api.Logger.Event($"[CaveEntranceConfig] Loaded from {file}");
            }
            catch (Exception ex)
            {
                // No values are reset here. After a failed first load, EnableHallwaySystem is
                // false and HowlAssetPaths is the empty list from its initializer.
                api.Logger.Error($"[CaveEntranceConfig] Load failed: {ex}");
            }
        }
    }
}
