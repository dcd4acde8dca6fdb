/*
 * Loads the server's crawl and dive tuning from CrawlAndDiveServer.json in the ModConfig data
 * folder, writing a file of defaults first if none exists. StartServerSide calls LoadOrCreate.
 * After that, the four static properties hold either the file values or the built-in defaults.
 * Each value sits in the file next to a descriptive string property; those strings are read back
 * but never used.
 */
using System;
using System.IO;
using System.Text.Json;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace CrawlAndDive
{
    internal static class CADServerConfig
    {
        // AUTHORITATIVE SERVER-SIDE VALUES (read these on server)
        public static float CrawlSpeedDelta { get; private set; } = -0.6f;
        public static double UpwardImpulse { get; private set; } = 0.11;
        public static double SlideSpeed { get; private set; } = 0.4;
        public static bool DisableDive { get; private set; } = false;

        /// <summary>
        /// Serialization shape of the file. Each property initializer also supplies the value for
        /// any property missing from the JSON, because only the properties present are overwritten.
        /// </summary>
        private sealed class Data
        {
            public string CommentCrawlSpeedDelta { get; set; } =
                "Walkspeed stat delta while crawling. -0.6 means 40% normal speed.";
            public double CrawlSpeedDelta { get; set; } = -0.6;

            public string CommentUpwardImpulse { get; set; } =
                "Upward impulse applied when starting a dive.";
            public double UpwardImpulse { get; set; } = 0.11;

            public string CommentSlideSpeed { get; set; } =
                "Slide impulse speed when landing.";
            public double SlideSpeed { get; set; } = 0.4;

            public string CommentDisableDive { get; set; } =
                "If true, disables the dive mechanic. Crawl remains enabled.";
            public bool DisableDive { get; set; } = false;
        }

        public static void LoadOrCreate(ICoreServerAPI sapi)
        {
            string modCfg = sapi.GetOrCreateDataPath("ModConfig");
            string file = Path.Combine(modCfg, "CrawlAndDiveServer.json");

            // First run: write sane defaults with comments
            if (!File.Exists(file))
            {
                // Serializing a fresh Data writes every value together with its comment string.
                var defaults = new Data();
                var jsonOpts = new JsonSerializerOptions { WriteIndented = true };
                File.WriteAllText(file, JsonSerializer.Serialize(defaults, jsonOpts));
            }

            // Load (ignores comment fields)
            try
            {
                var json = File.ReadAllText(file);
                // A file whose whole content is the JSON literal null deserializes to null, so a
                // defaults object is used instead.
                var data = JsonSerializer.Deserialize<Data>(json) ?? new Data();

                // The file stores a double; it is narrowed here to match the float property.
                CrawlSpeedDelta = (float)data.CrawlSpeedDelta;
                UpwardImpulse = data.UpwardImpulse;
                SlideSpeed = data.SlideSpeed;
                DisableDive = data.DisableDive;
            }
            catch (Exception ex)
            {
                // Malformed JSON or a read error lands here. The error is logged, and all four
                // values are set back to the same defaults as the property initializers.
                sapi.Logger.Error($"[CrawlAndDive] Failed to load server config: {ex}");
                // keep defaults
                CrawlSpeedDelta = -0.6f;
                UpwardImpulse = 0.11;
                SlideSpeed = 0.4;
                DisableDive = false;
            }
        }
    }
}
