/*
 * Loads the deep-cave hum settings from ModConfig/CaveSymphony/CaveHUM.json into static
 * properties, writing a defaults file on first use. CavesystemsConfigData is both the JSON schema
 * and the default set, and it pairs each setting with a "Comment" string that documents it inside
 * the file. LoadOrCreate creates the folder, writes the file if it is absent, then deserializes it
 * and copies every value across; on a read or parse error it only logs. Callers must run it first,
 * because until then the properties hold false, zero and an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using CaveSymphony.Systems;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace CaveSymphony.Config
{
    public static class CavesystemsConfig
    {
        // ----------------------
        // Public Config Values
        // ----------------------
        public static bool EnableHumSystem        { get; private set; }
        public static bool EnableLogging          { get; private set; }
        public static int  MaxDarkLevel           { get; private set; }
        public static long CooldownMs             { get; private set; }
        public static float MaxVolume             { get; private set; }
        public static float MaxDepthBelowSea      { get; private set; }
        /// <summary>
        /// LightVolumeShare and DepthVolumeShare default to 0.2 and 0.8, which add up to 1.0. The
        /// loader copies both without checking their sum, so editing one without the other changes
        /// the total the two shares can reach.
        /// </summary>
        public static float LightVolumeShare      { get; private set; }
        public static float DepthVolumeShare      { get; private set; }
        public static float FadeInTime            { get; private set; }
        public static float FadeOutTime           { get; private set; }

        /// <summary>
        /// List of .ogg assets to pick from (pass exactly these into SoundParams.Location.Path).
        /// </summary>
        public static List<string> HumAssetPaths 
        { 
            // Each load assigns a new list here, so code that kept a reference to the old list
            // still sees the old entries.
            get; private set; 
        } = new();

        #region JSON-schema
        private class CavesystemsConfigData
        {
            public string EnableHumSystemComment { get; set; } = "true = enable deepcave HUM effect";
            public bool EnableHumSystem { get; set; } = true;

            public string EnableLoggingComment { get; set; } = "true = show debug logs, false = silent";
            public bool EnableLogging { get; set; } = false;

            public string MaxDarkLevelComment { get; set; } = "This is the minimum level of sunlight exposure required for the block youre standing on to start the HUM sound. Setting this too high will make the HUM sound start even outside caves.";
            public int MaxDarkLevel { get; set; } = 10;

            public string CooldownMsComment { get; set; } = "This is a cooldown system that forces the last HUM sound played to play again entering a cave, instead of picking a random one. The idea here is that entering the same cave you left a minute ago will produce the same sound effect instead of a completely different one.";
            public long CooldownMs { get; set; } = 60000; // 1 minute

            public string MaxVolumeComment { get; set; } = "Hum max volume, this is the value DarkLevel and MaxDepth will aim to.";
            public float MaxVolume { get; set; } = 1.0f;

            public string MaxDepthBelowSeaComment { get; set; } = "Vertical distance below sea level (in blocks) to reach full depth-driven volume";
            public float MaxDepthBelowSea { get; set; } = 80f;

            public string LightVolumeShareComment { get; set; } = "This will share the max volume with depth. Being in a cave with 0 exposure to sun light can max out the HUM volume by the value below (default 0.2 or 20%) wich means the darkest cave can only max the HUM volume to 20% leaving the other 80% to be calculated by depth.";
            public float LightVolumeShare { get; set; } = 0.2f;

            public string DepthVolumeShareComment { get; set; } = "This will share the max volume with sun light exposure. Being deep down a cave will max out the hum volume up to the value below (default 0.8 or 80%) The rest is up to the sun light exposure to calculate.";
            public float DepthVolumeShare { get; set; } = 0.8f;

            public string FadeInTimeComment { get; set; } = "This is the Fade in effect of the hum sound, its the time in seconds for the hum to fade in to its target volume.";
            public float FadeInTime { get; set; } = 3f;

            public string FadeOutTimeComment { get; set; } = "This is the Fade out effect of the hum sound, its the time in seconds for the hum to fade out when you leave a cave/resurface.";
            public float FadeOutTime { get; set; } = 1f;

            public string HumAssetPathsComment { get; set; } = "This is the sound list, you can add any sound effect you want to the mod, just make sure to put the file name here, and the file itself inside assets/cavesymphony/sounds/cave.";
            /// <summary>
            /// A list given in the file replaces these four entries rather than extending them.
            /// </summary>
            public List<string> HumAssetPaths { get; set; } = 
                new() { 
                    "sounds/cave/cave_hum", 
                    "sounds/cave/cave_hum2", 
                    "sounds/cave/cave_hum3",
                    "sounds/cave/cave_hum4"
                    };
        }

        #endregion

        /// <summary>
        /// Reads CaveHUM.json from ModConfig or writes it if missing, then applies all the above fields.
        /// </summary>
        public static void LoadOrCreate(ICoreAPI api)
        {
            // Build the folder path
            var modConfigRoot = api.GetOrCreateDataPath("ModConfig");
            var folder        = Path.Combine(modConfigRoot, "CaveSymphony");
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "CaveHUM.json");

            // 1) If file doesnt exist, create with defaults
            if (!File.Exists(file))
            {
                var defaults = new CavesystemsConfigData();
                // Folder and file creation happen outside the try, so an I/O error here propagates
                // to the caller.
                File.WriteAllText(
                    file,
                    JsonSerializer.Serialize(defaults, new JsonSerializerOptions { WriteIndented = true })
                );
            }

            // 2) Read & assign
            try
            {
                string txt = File.ReadAllText(file);
                // Keys missing from the file keep the initializer defaults; only a document that
                // is literally null gives null and falls back to fresh defaults. Default
                // serializer options are case-sensitive and reject comments and trailing commas,
                // either of which throws into the catch.
                var cfg    = JsonSerializer.Deserialize<CavesystemsConfigData>(txt) ?? new CavesystemsConfigData();

                EnableHumSystem     = cfg.EnableHumSystem;
                EnableLogging       = cfg.EnableLogging;
                MaxDarkLevel        = cfg.MaxDarkLevel;
                CooldownMs          = cfg.CooldownMs;
                MaxVolume           = cfg.MaxVolume;
                MaxDepthBelowSea    = cfg.MaxDepthBelowSea;
                LightVolumeShare    = cfg.LightVolumeShare;
                DepthVolumeShare    = cfg.DepthVolumeShare;
                FadeInTime          = cfg.FadeInTime;
                FadeOutTime         = cfg.FadeOutTime;
                // Null becomes an empty list rather than a default entry, and an explicit [] is
                // kept as it is, so HumAssetPaths can end up with no entries at all.
                HumAssetPaths       = cfg.HumAssetPaths ?? new List<string>();

                // Only the success message depends on EnableLogging; failures are logged whatever
                // its value.
                if (EnableLogging)
                    api.Logger.Event($"[CavesystemsConfig] Loaded from {file}");
            }
            catch (Exception ex)
            {
                // Nothing is reset on failure, and each property keeps what it held. After a
                // failed first call that means EnableHumSystem false, zero volumes and share
                // values, and an empty HumAssetPaths.
                api.Logger.Error($"[CavesystemsConfig] Load failed: {ex}");
            }
        }
    }
}
