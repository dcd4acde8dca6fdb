/*
 * Loads the pickup settings from a JSON file, falling back to built-in defaults. LoadOrCreate
 * returns the parsed file when it deserializes to a non-null object. A read or parse exception is
 * logged and yields defaults, leaving the file untouched. Save writes the current values as
 * indented JSON and silently drops any I/O failure.
 */
using System.IO;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using System.Text.Json;

namespace InstantPickUp
{
    public sealed class InstantPickupConfig
    {
        // radius (blocks)
        public float InstantRadius { get; set; } = 4f;

        /// <summary>
        /// Zero or negative means no expiry; for example, 30 makes SetOn stamp an expiry 30000 ms
        /// ahead on the world clock.
        /// </summary>
        public int AutoDisableSeconds { get; set; } = 0;

        /// <summary>
        /// When true, an enabled player collects without holding sneak.
        /// </summary>
        public bool DisableSneakRequirement { get; set; } = true;

        public static InstantPickupConfig LoadOrCreate(ICoreAPI api, string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    string json = File.ReadAllText(path);
                    // Property names match case-sensitively, and absent properties keep their
                    // initializer defaults.
                    var cfg = JsonSerializer.Deserialize<InstantPickupConfig>(json);
                    if (cfg != null) return cfg;
                }
            }
            catch (System.Exception e)
            {
                api.Logger.Error("InstantPickup: could not read config at {0}, using defaults without overwriting it: {1}", path, e.Message);
                return new InstantPickupConfig();
            }

            // Reached on a missing file or one that deserializes to null; the defaults overwrite
            // whatever was at the path.
            var fresh = new InstantPickupConfig();
            try
            {
                string json = JsonSerializer.Serialize(fresh, new JsonSerializerOptions { WriteIndented = true });
                // Creates the folder first so the write can succeed on a fresh install.
                Directory.CreateDirectory(Path.GetDirectoryName(path) ?? "");
                File.WriteAllText(path, json);
            }
            catch { }
            return fresh;
        }

        // Helper method to save the config to disk
        public void Save(string path)
        {
            try
            {
                string json = JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true });
                Directory.CreateDirectory(Path.GetDirectoryName(path) ?? "");
                File.WriteAllText(path, json);
            }
            catch { }
        }
    }
}
