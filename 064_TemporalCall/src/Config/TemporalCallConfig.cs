/*
 * Reads the client-side effect settings (fog, shake, glitch, waviness, warp per storm tier, plus
 * feature toggles and enemy-proximity music settings) from a JSON file in the game's ModConfig
 * folder, writing a default file first if none exists. LoadOrCreate is the only writer of the
 * public static properties, which keep their initializer values until it runs and again if loading
 * fails. The private ConfigData class is the on-disk shape, and its initializers supply the value
 * for any key absent from the file. When any expected key is missing, the file is rebuilt from the
 * loaded values so the new keys appear with their defaults.
 */
using System;
using System.IO;
using System.Text.Json;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace TemporalCall.Config
{
    /// <summary>
    /// Exposes the loaded settings as read-only static properties; all state lives in these
    /// statics, so every reader sees whatever the most recent LoadOrCreate call assigned.
    /// </summary>
    public static class TemporalCallConfig
    {
        /// <summary>
        /// Serialization shape of the JSON file. Properties missing from the file keep the
        /// initializer values below, because System.Text.Json only sets properties that appear in
        /// the input.
        /// </summary>
        private class ConfigData
        {
            /// <summary>
            /// The *Comment string properties are ordinary JSON keys that carry help text into the
            /// file for users to read; they are round-tripped but never copied to a static
            /// property.
            /// </summary>
            public string? Comment { get; set; } =
                "Tweak fog (fog effect), shake (earthquake effect), glitch (screen filter and audio wack at values above 0.5), waviness (terrain rounding), warping (terrain tremble), and various feature toggles.";

            /// <summary>
            /// Each effect has three tiers (Approaching, Imminent, Apocalyptic) as separate keys;
            /// none of these floats is range-checked when loaded.
            /// </summary>
            public float FogDensityApproaching { get; set; } = 0.0025f;
            public float FogDensityImminent { get; set; } = 0.010f;
            public float ShakeStrengthApproaching { get; set; } = 0.075f;
            public float ShakeStrengthImminent { get; set; } = 0.150f;
            public float GlitchStrengthApproaching { get; set; } = 0.2f;
            public float GlitchStrengthImminent { get; set; } = 0.4f;
            public float GlitchWavinessApproaching { get; set; } = 0.2f;
            public float GlitchWavinessImminent { get; set; } = 0.4f;
            public float WorldWarpApproaching { get; set; } = 0.2f;
            public float WorldWarpImminent { get; set; } = 0.6f;
            public float FogDensityApocalyptic { get; set; } = 0.001f;
            public float ShakeStrengthApocalyptic { get; set; } = 0.060f;
            public float GlitchStrengthApocalyptic { get; set; } = 0.16f;
            public float GlitchWavinessApocalyptic { get; set; } = 0.16f;
            public float WorldWarpApocalyptic { get; set; } = 0.16f;
            public bool ChatSilencerEnabled { get; set; } = true;
            public string? BellsComment { get; set; } =
                "Toggles the toll of a distant church bell for approaching warnings.";
            public bool BellWarnings { get; set; } = true;

            public string? FunnyModeComment { get; set; } =
                "When enabled, exaggerates glitch and shake effects.";
            public bool FunnyModeEnabled { get; set; } = false;

            public string? TemporalStormMusicComment { get; set; } =
                "Play music during temporal storms that changes based on enemy proximity.";
            public bool TemporalStormMusic { get; set; } = false;

            public string? DetectRadiusComment { get; set; } =
                "Distance (in blocks) from enemies to trigger combat music transition.";
            public double DetectRadius { get; set; } = 12.0;

            public string? IntenseEnemyThresholdComment { get; set; } =
                "Amount of aggressive enemies required nearby to trigger the intense storm cue.";
            public int IntenseEnemyThreshold { get; set; } = 4;

            public string? IntenseEnemyRangeComment { get; set; } =
                "Distance (in blocks) checked for aggressive enemies before triggering the intense storm cue.";
            public double IntenseEnemyRange { get; set; } = 3.0;

            public string? ThunderlordRoarAffectedByAudioDistortionComment { get; set; } =
                "When enabled, Thunderlord roar is affected by temporal audio distortion.";
            public bool ThunderlordRoarAffectedByAudioDistortion { get; set; } = true;
            public string? TempQuakesAffectedByAudioDistortionComment { get; set; } =
                "When enabled, temporal quake sounds are affected by temporal audio distortion.";
            public bool TempQuakesAffectedByAudioDistortion { get; set; } = false;
            public string? TempIntenseAffectedByAudioDistortionComment { get; set; } =
                "When enabled, tempintense effect sounds are affected by temporal audio distortion.";
            public bool TempIntenseAffectedByAudioDistortion { get; set; } = false;

            public string? HotbarGearComment { get; set; } =
                "Hides the temporal stability cog on the hotbar.";
            public bool HideHotbarGear { get; set; } = false;

            public string? MachineGearRendererComment { get; set; } =
                "Hides the Huge gears and Thunderlord with low temporal stability.";
            public bool HideMachineGearRenderer { get; set; } = false;
        }

        /// <summary>
        /// Defaults repeat the ConfigData initializers, so code that reads these before
        /// LoadOrCreate, or after a failed load, gets the same values a fresh file would hold.
        /// </summary>
        public static float FogDensityApproaching { get; private set; } = 0.0025f;
        public static float FogDensityImminent { get; private set; } = 0.010f;
        public static float ShakeStrengthApproaching { get; private set; } = 0.075f;
        public static float ShakeStrengthImminent { get; private set; } = 0.150f;
        public static float GlitchStrengthApproaching { get; private set; } = 0.2f;
        public static float GlitchStrengthImminent { get; private set; } = 0.4f;
        public static float GlitchWavinessApproaching { get; private set; } = 0.2f;
        public static float GlitchWavinessImminent { get; private set; } = 0.4f;
        public static float WorldWarpApproaching { get; private set; } = 0.2f;
        public static float WorldWarpImminent { get; private set; } = 0.6f;
        public static float FogDensityApocalyptic { get; private set; } = 0.001f;
        public static float ShakeStrengthApocalyptic { get; private set; } = 0.060f;
        public static float GlitchStrengthApocalyptic { get; private set; } = 0.16f;
        public static float GlitchWavinessApocalyptic { get; private set; } = 0.16f;
        public static float WorldWarpApocalyptic { get; private set; } = 0.160f;
        public static bool ChatSilencerEnabled { get; private set; } = true;
        public static bool BellWarnings { get; private set; } = true;
        public static bool FunnyModeEnabled { get; private set; } = false;
        public static bool TemporalStormMusic { get; private set; } = false;
        public static double DetectRadius { get; private set; } = 12.0;
        public static int IntenseEnemyThreshold { get; private set; } = 4;
        public static double IntenseEnemyRange { get; private set; } = 3.0;
        public static bool ThunderlordRoarAffectedByAudioDistortion { get; private set; } = true;
        public static bool TempQuakesAffectedByAudioDistortion { get; private set; } = false;
        public static bool TempIntenseAffectedByAudioDistortion { get; private set; } = false;
        public static bool HideHotbarGear { get; private set; } = false;
        public static bool HideMachineGearRenderer { get; private set; } = false;

        /// <summary>
        /// Loads the file in four steps: create a default file if absent, scan the raw text for
        /// expected keys, deserialize and copy into the statics (clamping two integers), then
        /// rewrite the file if a key was missing. Any exception inside the try is logged and
        /// swallowed, so the statics keep the values they held before the call.
        /// </summary>
        public static void LoadOrCreate(ICoreAPI api)
        {
            // The folder comes from the game API and the file name is fixed, so repeated calls
            // always read and write the same path.
            string cfgDir    = api.GetOrCreateDataPath("ModConfig");
            string filePath  = Path.Combine(cfgDir, "TemporalSymphonyConfig.json");

            var jsonOptions = new JsonSerializerOptions { WriteIndented = true };
            // This write sits outside the try block, so a failure while creating the default file
            // is not caught by the handler below.
            if (!File.Exists(filePath))
            {
                var defaultConfig = new ConfigData();
                File.WriteAllText(filePath, JsonSerializer.Serialize(defaultConfig, jsonOptions));
            }

            try
            {
                // The whole file is read as text once and reused for both the key scan and
                // deserialization.
                string rawJson = File.ReadAllText(filePath);

                // Set when at least one expected key is absent; it only decides whether the file
                // is rewritten and does not change what gets loaded.
                bool missingKey = false;
                // Lists every ConfigData property name, comment keys included, so a file written
                // by a build with fewer settings is detected and upgraded on the next load.
                string[] requiredKeys = {
                    "Comment", "FogDensityApproaching", "FogDensityImminent",
                    "ShakeStrengthApproaching", "ShakeStrengthImminent",
                    "GlitchStrengthApproaching", "GlitchWavinessApproaching",
                    "GlitchStrengthImminent", "GlitchWavinessImminent",
                    "WorldWarpApproaching", "WorldWarpImminent",
                    "FogDensityApocalyptic", "ShakeStrengthApocalyptic",
                    "GlitchStrengthApocalyptic", "GlitchWavinessApocalyptic",
                    "WorldWarpApocalyptic", "ChatSilencerEnabled",
                     "BellsComment", "BellWarnings",
                    "FunnyModeComment", "FunnyModeEnabled",
                    "TemporalStormMusicComment", "TemporalStormMusic",
                    "DetectRadius", "DetectRadiusComment",
                    "IntenseEnemyThreshold", "IntenseEnemyThresholdComment",
                    "IntenseEnemyRange", "IntenseEnemyRangeComment",
                    "ThunderlordRoarAffectedByAudioDistortionComment", "ThunderlordRoarAffectedByAudioDistortion",
                     "TempQuakesAffectedByAudioDistortionComment", "TempQuakesAffectedByAudioDistortion",
                            "TempIntenseAffectedByAudioDistortionComment", "TempIntenseAffectedByAudioDistortion",
                     "HotbarGearComment", "HideHotbarGear",
                     "MachineGearRendererComment", "HideMachineGearRenderer"
                };
                foreach (var key in requiredKeys)
                {
                    // A key counts as present if its quoted name appears anywhere in the text,
                    // including inside a string value. The match is case-sensitive, and the scan
                    // stops at the first missing key.
                    if (!rawJson.Contains($"\"{key}\""))
                    {
                        missingKey = true;
                        break;
                    }
                }

                // Deserializing the JSON literal null yields null, which is replaced by a fresh
                // default object. Malformed JSON throws, which skips every assignment below and
                // goes straight to the catch.
                var loaded = JsonSerializer.Deserialize<ConfigData>(rawJson) ?? new ConfigData();

                // Copies happen only after deserialization succeeds, so a parse failure leaves
                // every static untouched rather than partly updated.
                FogDensityApproaching = loaded.FogDensityApproaching;
                WorldWarpApproaching = loaded.WorldWarpApproaching;

                GlitchStrengthApproaching = loaded.GlitchStrengthApproaching;
                GlitchWavinessApproaching = loaded.GlitchWavinessApproaching;

                FogDensityImminent = loaded.FogDensityImminent;
                WorldWarpImminent = loaded.WorldWarpImminent;

                GlitchStrengthImminent = loaded.GlitchStrengthImminent;
                GlitchWavinessImminent = loaded.GlitchWavinessImminent;
                FogDensityApocalyptic = loaded.FogDensityApocalyptic;
                WorldWarpApocalyptic = loaded.WorldWarpApocalyptic;
                GlitchStrengthApocalyptic = loaded.GlitchStrengthApocalyptic;
                GlitchWavinessApocalyptic = loaded.GlitchWavinessApocalyptic;

                ShakeStrengthApproaching = loaded.ShakeStrengthApproaching;
                ShakeStrengthImminent = loaded.ShakeStrengthImminent;
                ShakeStrengthApocalyptic = loaded.ShakeStrengthApocalyptic;

                ChatSilencerEnabled = loaded.ChatSilencerEnabled;
                BellWarnings = loaded.BellWarnings;
                FunnyModeEnabled = loaded.FunnyModeEnabled;
                TemporalStormMusic = loaded.TemporalStormMusic;
                DetectRadius = loaded.DetectRadius;
                // Threshold is raised to at least 1 and range to at least 0, with no upper bound
                // on either. For example, a threshold of 0 becomes 1 and a range of -2.5 becomes
                // 0.
                IntenseEnemyThreshold = Math.Max(1, loaded.IntenseEnemyThreshold);
                IntenseEnemyRange = Math.Max(0.0, loaded.IntenseEnemyRange);
                ThunderlordRoarAffectedByAudioDistortion = loaded.ThunderlordRoarAffectedByAudioDistortion;
                TempQuakesAffectedByAudioDistortion = loaded.TempQuakesAffectedByAudioDistortion;
                TempIntenseAffectedByAudioDistortion = loaded.TempIntenseAffectedByAudioDistortion;
                HideHotbarGear = loaded.HideHotbarGear;
                HideMachineGearRenderer = loaded.HideMachineGearRenderer;

                // Runs only when the key scan found a gap; a complete file is never written back,
                // even if it held out-of-range values.
                if (missingKey)
                {
                    // Rebuilt from the loaded object, so any key absent from the file carries its
                    // ConfigData default into the new file. Comment texts in the file are kept as
                    // written.
                    var updated = new ConfigData
                    {
                        FogDensityApproaching = loaded.FogDensityApproaching,
                        FogDensityImminent = loaded.FogDensityImminent,
                        ShakeStrengthApproaching = loaded.ShakeStrengthApproaching,
                        ShakeStrengthImminent = loaded.ShakeStrengthImminent,
                        GlitchStrengthApproaching = loaded.GlitchStrengthApproaching,
                        GlitchWavinessApproaching = loaded.GlitchWavinessApproaching,
                        GlitchStrengthImminent = loaded.GlitchStrengthImminent,
                        GlitchWavinessImminent = loaded.GlitchWavinessImminent,
                        WorldWarpApproaching = loaded.WorldWarpApproaching,
                        WorldWarpImminent = loaded.WorldWarpImminent,
                        FogDensityApocalyptic = loaded.FogDensityApocalyptic,
                        ShakeStrengthApocalyptic = loaded.ShakeStrengthApocalyptic,
                        GlitchStrengthApocalyptic = loaded.GlitchStrengthApocalyptic,
                        GlitchWavinessApocalyptic = loaded.GlitchWavinessApocalyptic,
                        WorldWarpApocalyptic = loaded.WorldWarpApocalyptic,
                        ChatSilencerEnabled = loaded.ChatSilencerEnabled,
                        BellWarnings = loaded.BellWarnings,
                        FunnyModeEnabled = loaded.FunnyModeEnabled,
                        BellsComment = loaded.BellsComment,
                        FunnyModeComment = loaded.FunnyModeComment,
                        Comment = loaded.Comment,
                        TemporalStormMusic = loaded.TemporalStormMusic,
                        DetectRadius = loaded.DetectRadius,
                        DetectRadiusComment = loaded.DetectRadiusComment,
                        IntenseEnemyThreshold = IntenseEnemyThreshold,
                        IntenseEnemyThresholdComment = loaded.IntenseEnemyThresholdComment,
                        IntenseEnemyRange = IntenseEnemyRange,
                        IntenseEnemyRangeComment = loaded.IntenseEnemyRangeComment,
                        ThunderlordRoarAffectedByAudioDistortion = loaded.ThunderlordRoarAffectedByAudioDistortion,
                        ThunderlordRoarAffectedByAudioDistortionComment = loaded.ThunderlordRoarAffectedByAudioDistortionComment,
                        TempQuakesAffectedByAudioDistortion = loaded.TempQuakesAffectedByAudioDistortion,
                        TempQuakesAffectedByAudioDistortionComment = loaded.TempQuakesAffectedByAudioDistortionComment,
                        TempIntenseAffectedByAudioDistortion = loaded.TempIntenseAffectedByAudioDistortion,
                        TempIntenseAffectedByAudioDistortionComment = loaded.TempIntenseAffectedByAudioDistortionComment,
                        TemporalStormMusicComment = loaded.TemporalStormMusicComment,
                        HotbarGearComment = loaded.HotbarGearComment,
                        HideHotbarGear = loaded.HideHotbarGear,
                        MachineGearRendererComment = loaded.MachineGearRendererComment,
                        HideMachineGearRenderer = loaded.HideMachineGearRenderer
                    };

                    // The statics are already assigned at this point, so an exception from the
                    // delete or the write only causes a logged error; the values loaded in this
                    // call stay in effect.
                    File.Delete(filePath);
                    File.WriteAllText(filePath, JsonSerializer.Serialize(updated, jsonOptions));
                    api.Logger.Notification("[TemporalCallConfig] Rewrote config file: added missing keys.");
                }
            }
            catch (Exception ex)
            {
                // Catches read, parse and rewrite errors alike and logs the full exception text;
                // nothing is rethrown to the caller.
                api.Logger.Error($"[TemporalCallConfig] Failed to load config: {ex}");
            }
        }
    }
}
