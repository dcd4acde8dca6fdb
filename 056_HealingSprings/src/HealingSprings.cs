/*
 * Heals living players whose position lies in a block with a code path starting with
 * "boilingwater", on a server timer, using settings read from a small key-value file in the mod
 * config folder. On server start the file is created with defaults or upgraded to version 2, then
 * parsed into the fields, and a tick listener is registered with a period derived from the heal
 * interval. AssetsFinalize parses the file again on the server and, when pickup is on, rewrites
 * the bucket fill stack code of those blocks. Each tick rebuilds the set of players in hot water
 * and compares it with the previous tick's set to decide whether to start a player's timer or heal
 * them.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Config;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace HealingSprings
{
    public class HealingSprings : ModSystem
    {
        /// <summary>
        /// These defaults stay in effect when the file lacks a key or a value fails to parse.
        /// </summary>
        private bool enabled = true;
        private float healAmount = 0.1f;
        /// <summary>
        /// Held in milliseconds; the file gives seconds and LoadConfig multiplies by 1000.
        /// </summary>
        private float healIntervalMs = 1500;
        private bool canPickup = true;

        // Track players and their last heal times
        private Dictionary<string, long> playerLastHealedTime = new Dictionary<string, long>();
        /// <summary>
        /// Player UIDs found in boiling water on the previous tick; replaced wholesale at the end
        /// of each tick.
        /// </summary>
        private HashSet<string> playersInWater = new HashSet<string>();

        public override void StartServerSide(ICoreServerAPI api)
        {
            base.StartServerSide(api);

            // Load config file
            string configDir = Path.Combine(GamePaths.ModConfig);
            string configPath = Path.Combine(configDir, "healingsprings.yaml");

            try
            {
                Directory.CreateDirectory(configDir);
            }
            catch (Exception e)
            {
                api.Logger.Error($"[HealingSprings] Creating ModConfig folder failed: {e.Message}");
            }

            // A new file gets defaults and an existing one goes through the upgrade check; either
            // way LoadConfig reads the file afterwards, so a failed write leaves the field
            // defaults in place.
            if (!File.Exists(configPath))
            {
                CreateDefaultConfig(api, configPath);
            }
            else
            {
                // Check if config needs upgrading
                UpgradeConfig(api, configPath);
            }

            LoadConfig(api, configPath);

            // Register tick listener for healing logic
            int tickInterval = (int)Math.Clamp(healIntervalMs / 2.0f, 100.0f, 1000.0f); // half of heal interval, but min 100ms and max 1s

            // The period is computed from the value just loaded and is fixed here, so a later
            // reload does not change it. Examples: 1.5 s gives 750 ms, 0.2 s gives 100 ms and 5 s
            // is clamped to 1000 ms. Heals fire on the first tick at or after the interval, so the
            // gap can exceed the setting by up to one tick.
            api.Event.RegisterGameTickListener(_ => OnServerTick(api), tickInterval);

        }

        public override void AssetsFinalize(ICoreAPI api)
        {
            

            if (api.Side != EnumAppSide.Server) return;

            string configDir = Path.Combine(GamePaths.ModConfig);
            string configPath = Path.Combine(configDir, "healingsprings.yaml");

            if (File.Exists(configPath))
            {
                // The file is only read here, never created, so if it is missing the fields keep
                // their current values.
                LoadConfig(api as ICoreServerAPI, configPath);
            }

            if (!canPickup) return;

            foreach (var block in api.World.Blocks)
            {
                if (block == null || block.Code == null) continue;
                // The prefix match covers every block variant whose path begins with boilingwater.
                if (block.Code.Path.StartsWith("boilingwater"))
                {

                    // Each nested key is checked so the assignment below runs only where the whole
                    // path exists.
                    if (block.Attributes != null &&
                    block.Attributes.KeyExists("waterTightContainerProps") &&
                    block.Attributes["waterTightContainerProps"].KeyExists("whenFilled") &&
                    block.Attributes["waterTightContainerProps"]["whenFilled"].KeyExists("stack") &&
                    block.Attributes["waterTightContainerProps"]["whenFilled"]["stack"].KeyExists("code"))
                    {

                        // change code for whenfilled to boilingwaterportion if pickup is enabled
                        block.Attributes["waterTightContainerProps"]["whenFilled"]["stack"].Token["code"] = JToken.FromObject("boilingwaterportion");
                    }
                }
            }
        }

        private static void CreateDefaultConfig(ICoreServerAPI api, string configPath)
        {
            try
            {
                // Writing version 2 means UpgradeConfig finds nothing to do on later starts.
                string yamlContent = "version: 2\r\n" +
                                   "enabled: true # true/false\r\n" +
                                   "heal-amount: 0.1 # Amount to heal. default 0.1 \r\n" +
                                   "heal-interval-seconds: 1.5 # How often to heal. default 1.5 - value should not go below 0.2\r\n" +
                                   "can-pickup: true # true/false - toggles wether to pick up hot water with buckets. if false picks up normal water instead (default game behavior)";

                // If this fails, the error is logged, and LoadConfig then fails to read the file
                // and logs too, leaving the defaults.
                File.WriteAllText(configPath, yamlContent);
            }
            catch (Exception e)
            {
                api.Logger.Error($"[HealingSprings] Creating default config failed: {e.Message}");
            }
        }

        private void UpgradeConfig(ICoreServerAPI api, string configPath)
        {
            try
            {
                string[] lines = File.ReadAllLines(configPath);
                int version = 0; // Default to version 0 if not specified
                bool hasPickupConfig = false;

                foreach (string line in lines)
                {
                    string trimmed = line.TrimStart();
                    if (trimmed.StartsWith("#") || !trimmed.Contains(":")) continue;

                    // Splitting on the first colon only lets the value itself contain colons.
                    string[] parts = line.Split(':', 2);
                    if (parts.Length != 2) continue;

                    string key = parts[0].Trim();
                    // Any text after '#' is an inline comment and is dropped before trimming.
                    string value = parts[1].Split('#')[0].Trim();

                    if (key == "version")
                    {
                        // A version that does not parse leaves version at 0, which counts as old.
                        int.TryParse(value, out version);
                    }
                    else if (key == "can-pickup")
                    {
                        hasPickupConfig = true;
                    }
                }

                // Upgrade if: old version and missing pickup config
                if (version < 2 && !hasPickupConfig)
                {
                    // Build new config with upgraded version and new setting
                    List<string> newLines = new List<string>();
                    bool versionUpdated = false;

                    for (int i = 0; i < lines.Length; i++)
                    {
                        string line = lines[i];

                        // Update version line
                        if (line.TrimStart().StartsWith("version:") && !versionUpdated)
                        {
                            // Only the first version line is rewritten. A file without one gets no
                            // version line, but the appended can-pickup key stops the upgrade from
                            // repeating.
                            newLines.Add("version: 2");
                            versionUpdated = true;
                            continue;
                        }


                        // All other lines, comments included, are copied unchanged.
                        newLines.Add(line);
                    }

                    // Add new can-pickup setting if not present
                    newLines.Add("can-pickup: true # true/false - toggles wether to pick up hot water with buckets. if false picks up normal water instead (default game behavior)");

                    // Write upgraded config
                    File.WriteAllLines(configPath, newLines);
                    // The upgrade runs only when the version is below 2 and can-pickup is absent,
                    // so a version 1 file that already has the key is left as it is.
                    api.Logger.Notification("[HealingSprings] Config upgraded to version 2");
                }
            }
            catch (Exception e)
            {
                api.Logger.Error($"[HealingSprings] Config upgrade failed: {e.Message}");
            }
        }

        private void LoadConfig(ICoreServerAPI api, string configPath)
        {
            try
            {
                string[] lines = File.ReadAllLines(configPath);
                foreach (string line in lines)
                {
                    string trimmed = line.TrimStart();
                    if (trimmed.StartsWith("#") || !line.Contains(":")) continue;

                    string[] parts = line.Split(':', 2);
                    if (parts.Length != 2) continue;

                    string key = parts[0].Trim();
                    string value = parts[1].Split('#')[0].Trim();

                    if (key == "enabled")
                    {
                        // Any value other than "true", ignoring case, such as "yes", disables
                        // healing.
                        enabled = value.ToLower() == "true";
                    }
                    else if (key == "heal-amount")
                    {
                        // Commas become dots so "0,5" parses as 0.5 under the invariant culture; a
                        // failed parse keeps the previous amount.
                        string normalized = value.Replace(',', '.');
                        if (float.TryParse(normalized, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float amount))
                        {
                            healAmount = amount;
                        }
                    }
                    else if (key == "heal-interval-seconds")
                    {
                        string normalized = value.Replace(',', '.');
                        if (float.TryParse(normalized, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float intervalSeconds))
                        {
                            // For example, 1.5 seconds becomes 1500 ms.
                            healIntervalMs = intervalSeconds * 1000;
                        }
                    }
                    else if (key == "can-pickup")
                    {
                        // As with enabled, anything but "true" turns pickup off.
                        canPickup = value.ToLower() == "true";
                    }
                }
            }
            catch (Exception e)
            {
                api.Logger.Error($"[HealingSprings] Config load failed: {e.Message}");
            }
        }

        private void OnServerTick(ICoreServerAPI sapi)
        {
            // The listener keeps running while healing is disabled; it just returns at once.
            if (!enabled) return;

            long currentTime = sapi.World.ElapsedMilliseconds;
            HashSet<string> newPlayersInWater = new HashSet<string>();

            foreach (var player in sapi.World.AllOnlinePlayers)
            {
                var serverPlayer = player as IServerPlayer;
                if (serverPlayer == null || serverPlayer.Entity == null || !serverPlayer.Entity.Alive) continue;

                // The block at the entity's position, so standing in the spring block counts and
                // being next to it does not.
                BlockPos pos = serverPlayer.Entity.Pos.AsBlockPos;
                Block block = sapi.World.BlockAccessor.GetBlock(pos);
                if (block?.Code == null) continue;

                if (block.Code.Path.StartsWith("boilingwater"))
                {
                    string playerID = serverPlayer.PlayerUID;
                    newPlayersInWater.Add(playerID);

                    // The first tick in water only records the time and does not heal. For
                    // example, if the player enters at 0 ms with a 1500 ms interval and 750 ms
                    // ticks, heals happen at 1500, 3000 and so on.
                    if (!playersInWater.Contains(playerID))
                    {
                        playerLastHealedTime[playerID] = currentTime;
                    }
                    else
                    {
                        long elapsed = currentTime - playerLastHealedTime[playerID];
                        // The player was already added to the new set, so their timer keeps
                        // running until the interval is reached.
                        if (elapsed < healIntervalMs) continue;

                        // Healing is applied as internal damage of type Heal with the configured
                        // amount.
                        serverPlayer.Entity.ReceiveDamage(new DamageSource
                        {
                            Source = EnumDamageSource.Internal,
                            Type = EnumDamageType.Heal
                        }, healAmount);

                        playerLastHealedTime[playerID] = currentTime;
                    }
                }
            }

            // Players not found this tick drop out of the set. Their old time entries remain, but
            // they are overwritten when the player next enters.
            playersInWater = newPlayersInWater;
        }
    }
}
