/*
 * Runs only on the server. It reads the dark-vision settings from two line-based YAML-style files
 * in the mod config folder, clamps them to valid ranges and sends them to players over a network
 * channel. LoadServerConfig reads the enforce flag and the scalar settings from the main file,
 * merges the comma lists from the arrays file, then validates the result. If the main file is
 * missing or fails to load, it writes default files and falls back to a new DarkVisionConfig with
 * enforcement on. A join handler sends the current settings to each new player, and a one-second
 * tick listener polls both files' write times, reloading and rebroadcasting when either is newer
 * than the last load; a change in the enforce flag also sends clients a reload request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Server;

namespace DarkVision
{
    /// <summary>
    /// Holds the last loaded config and the enforce flag in fields, and shares them with every join
    /// and broadcast until the next reload replaces them.
    /// </summary>
    public class DarkVisionServerMod : ModSystem
    {
        /// <summary>
        /// Set in StartServerSide; it stays null when the mod is never started on the server, which
        /// Dispose relies on.
        /// </summary>
        private ICoreServerAPI sapi;
        private const string CONFIG_FILENAME = "darkvision.yaml";
        
        // Hot-reload state
        private DateTime lastConfigWriteTime = DateTime.MinValue;
        /// <summary>
        /// Write-time stamps from the last successful read or default write of each file. The
        /// polling compares with a strict greater-than, so a file whose stamp equals the stored one
        /// is not reloaded. Both start at MinValue, so any existing file counts as newer until it
        /// has been read.
        /// </summary>
        private DateTime lastArraysConfigWriteTime = DateTime.MinValue;
        /// <summary>
        /// Measured against World.ElapsedMilliseconds. With ticks about 1000 ms apart, a check runs
        /// roughly every third tick: at 2000 ms, 2000 - 0 is not above 2000, while at 3000 ms it
        /// is.
        /// </summary>
        private const long CONFIG_CHECK_INTERVAL = 2000L; // check every 2 seconds
        private long lastConfigCheckMs = 0;
        private const string ARRAYS_CONFIG_FILENAME = "darkvision-arrays.yaml";
        
        // Server-side configuration
        private DarkVisionConfig serverConfig;
        /// <summary>
        /// The enforce value actually sent to clients. It is parsed separately from the config
        /// object, and it is forced to true whenever the main file is absent or fails to load.
        /// </summary>
        private bool enforceServerConfig;
        private bool lastEnforcementState = true;
        
        // Network channels
        private const string SERVER_CHANNEL = "darkvision:config";
        /// <summary>
        /// Carries only ReloadRequest packets, kept apart from the config channel so clients can
        /// react to an enforcement switch separately.
        /// </summary>
        private const string RELOAD_CHANNEL = "darkvision:reload";

        public override bool ShouldLoad(EnumAppSide forSide)
        {
            // The class depends on server-only APIs, so loading on the client side is refused.
            return forSide == EnumAppSide.Server;
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            base.StartServerSide(api);
            this.sapi = api;

            // Load or create server configuration
            serverConfig = LoadServerConfig();
            // Load runs before the channels are registered, so the first join always finds
            // serverConfig populated.
            lastEnforcementState = enforceServerConfig;

            // Register network channel
            sapi.Network.RegisterChannel(SERVER_CHANNEL)
                .RegisterMessageType<ConfigSync>();
            
            // Register reload request channel
            sapi.Network.RegisterChannel(RELOAD_CHANNEL)
                .RegisterMessageType<ReloadRequest>();

            // Send config to player when they join
            sapi.Event.PlayerJoin += OnPlayerJoin;

            // Start config change detection
            sapi.Event.RegisterGameTickListener(OnServerTick, 1000);
        }
        
        /// <summary>
        /// Polls rather than watching the folder. A change to either file triggers one reload of
        /// both, because LoadServerConfig always re-reads the arrays file as well.
        /// </summary>
        private void OnServerTick(float dt)
        {
            long elapsedMs = sapi.World.ElapsedMilliseconds;
            // Throttles the disk checks to the interval even though the listener fires every
            // second.
            if (elapsedMs - lastConfigCheckMs <= CONFIG_CHECK_INTERVAL) return;
            
            lastConfigCheckMs = elapsedMs;
            
            try
            {
                bool configChanged = false;
                
                // Check main config file
                string configPath = System.IO.Path.Combine(GamePaths.ModConfig, CONFIG_FILENAME);
                // A deleted file is never treated as a change, so the last loaded settings stay
                // active until a file exists again.
                if (System.IO.File.Exists(configPath) && System.IO.File.GetLastWriteTime(configPath) > lastConfigWriteTime)
                {
                    configChanged = true;
                }
                
                // Check arrays config file
                string arraysPath = System.IO.Path.Combine(GamePaths.ModConfig, ARRAYS_CONFIG_FILENAME);
                if (System.IO.File.Exists(arraysPath) && System.IO.File.GetLastWriteTime(arraysPath) > lastArraysConfigWriteTime)
                {
                    configChanged = true;
                }
                
                if (configChanged)
                {
                    // The enforce flag is snapshotted before reloading, because LoadServerConfig
                    // overwrites the field.
                    bool oldEnforceResult = enforceServerConfig;
                    serverConfig = LoadServerConfig();
                    if (oldEnforceResult != enforceServerConfig)
                    {
                        // If the enforce-server-config changed, notify clients
                        BroadcastReloadRequest();
                    }
                    // Sent after any reload request, so the new settings follow the reload signal.
                    BroadcastConfigToAllPlayers();
                }
            }
            catch (Exception ex)
            {
                // Catches read and broadcast errors so the tick listener keeps running; the stamps
                // are left as they were, so the next check tries again.
                sapi.Logger.Error("[DarkVision Server] Error checking config reload: " + ex.Message);
            }
        }

        /// <summary>
        /// The order matters: the enforce flag and the write time are set before the arrays are
        /// merged and the values clamped, and every exception lands in the default path below.
        /// </summary>
        private DarkVisionConfig LoadServerConfig()
        {
            string configPath = System.IO.Path.Combine(GamePaths.ModConfig, CONFIG_FILENAME);
            
            if (System.IO.File.Exists(configPath))
            {
                try
                {
                    string yamlContent = System.IO.File.ReadAllText(configPath);
                    // Parsed from the raw text on its own, so the flag the server sends does not
                    // depend on the config object's EnforceServerConfig property.
                    enforceServerConfig = ParseEnforceServerConfig(yamlContent);
                    var config = ParseYaml(yamlContent);
                    // Recorded only after a successful parse. On failure the old stamp stays, so
                    // the file is retried on the next poll.
                    lastConfigWriteTime = System.IO.File.GetLastWriteTime(configPath);
                    
                    // Load arrays config and merge with main config
                    LoadArraysConfig(config);
                    
                    // Validate config values
                    ValidateConfig(config);
                    return config;
                }
                catch (Exception ex)
                {
                    sapi.Logger.Error("[DarkVision Server] Failed to load config: " + ex.Message);
                }
            }
            
            // Reached both when the main file is missing and after a failed load.
            // CreateDefaultConfig never overwrites an existing file, so a broken file is kept
            // while the defaults are used.
            CreateDefaultConfig();
            CreateDefaultArraysConfig();
            // Default to true if no config exists
            enforceServerConfig = true;
            // This fallback object skips ValidateConfig and gets no arrays merged in, so it
            // carries the class defaults as they are.
            return new DarkVisionConfig();
        }
        
        /// <summary>
        /// Only the three known keys replace a list, so a key missing from the file leaves the
        /// default array on config. An empty value such as "light-sources:" splits to a single
        /// empty string, which is filtered out, giving an empty array.
        /// </summary>
        private void LoadArraysConfig(DarkVisionConfig config)
        {
            string arraysPath = System.IO.Path.Combine(GamePaths.ModConfig, ARRAYS_CONFIG_FILENAME);
            
            if (!System.IO.File.Exists(arraysPath)) return;
            
            try
            {
                string content = System.IO.File.ReadAllText(arraysPath);
                string[] lines = content.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                
                foreach (var rawLine in lines)
                {
                    string line = rawLine.Trim();
                    if (line.StartsWith("#") || string.IsNullOrWhiteSpace(line)) continue;
                    
                    int colon = line.IndexOf(':');
                    // A colon at index 0 (no key) or no colon at all skips the line.
                    if (colon <= 0) continue;
                    
                    string key = line.Substring(0, colon).Trim();
                    // Unlike the main parser, this does not strip inline # text, so that text
                    // stays part of the last entry.
                    string val = line.Substring(colon + 1).Trim();
                    
                    if (key == "light-sources")
                    {
                        // Entries are trimmed and blanks removed, so "glass, , leaves" becomes two
                        // entries.
                        config.LightSources = val.Split(',')
                            .Select(s => s.Trim())
                            .Where(s => !string.IsNullOrEmpty(s))
                            .ToArray();
                    }
                    else if (key == "transparent-blocks")
                    {
                        config.TransparentBlocks = val.Split(',')
                            .Select(s => s.Trim())
                            .Where(s => !string.IsNullOrEmpty(s))
                            .ToArray();
                    }
                    else if (key == "wearable-light-sources")
                    {
                        config.WearableLightSources = val.Split(',')
                            .Select(s => s.Trim())
                            .Where(s => !string.IsNullOrEmpty(s))
                            .ToArray();
                    }
                }
                
                // Set only after the whole file has been parsed, so a read error leaves the old
                // stamp and the file is retried on the next poll.
                lastArraysConfigWriteTime = System.IO.File.GetLastWriteTime(arraysPath);
            }
            catch (Exception ex)
            {
                sapi.Logger.Error("[DarkVision Server] Failed to load arrays config: " + ex.Message);
            }
        }
        
        /// <summary>
        /// The first line whose key matches, ignoring case, decides the result, and any value other
        /// than "true" gives false, so "yes" or "1" turns enforcement off. An empty file or a
        /// missing key gives true with a warning.
        /// </summary>
        private bool ParseEnforceServerConfig(string yaml)
        {
            if (string.IsNullOrWhiteSpace(yaml))
            {
                sapi.Logger.Warning("[DarkVision Server] enforce-server-config is not present, defaulting enforce-server-config to true");
                return true;
            }

            string[] lines = yaml.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var rawLine in lines)
            {
                string line = rawLine.Trim();

                // skip comments and empty lines
                if (line.StartsWith("#") || string.IsNullOrWhiteSpace(line))
                    continue;

                int colon = line.IndexOf(':');
                if (colon <= 0)
                    continue;

                string key = line.Substring(0, colon).Trim();
                string val = line.Substring(colon + 1).Trim();

                // Drops trailing # comments, so "true # keep on" reads as "true".
                int comment = val.IndexOf('#');
                if (comment >= 0)
                    val = val.Substring(0, comment).Trim();

                if (key.Equals("enforce-server-config", StringComparison.OrdinalIgnoreCase))
                {
                    return val.Equals("true", StringComparison.OrdinalIgnoreCase);
                }
            }
            
            sapi.Logger.Warning("[DarkVision Server] enforce-server-config is not present, defaulting enforce-server-config to true");
            return true;
        }

        /// <summary>
        /// Starts from a fresh DarkVisionConfig, so any key absent from the file, or any value that
        /// fails to parse, keeps the class default. Keys are matched with their exact case here,
        /// unlike in ParseEnforceServerConfig.
        /// </summary>
        private DarkVisionConfig ParseYaml(string yaml)
        {
            var config = new DarkVisionConfig();
            string[] lines = yaml.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var rawLine in lines)
            {
                // Each line has its own try, so one bad line does not abort the rest of the file.
                try
                {
                    string line = rawLine.Trim();
                    
                    // skip comments
                    if (line.StartsWith("#") || line.StartsWith("@") || string.IsNullOrWhiteSpace(line))
                        continue;

                    int colon = line.IndexOf(':');
                    if (colon <= 0)
                        continue;

                    string key = line.Substring(0, colon).Trim();
                    string val = line.Substring(colon + 1).Trim();

                    int comment = val.IndexOf('#');
                    if (comment >= 0)
                        val = val.Substring(0, comment).Trim();

                    // string values
                    if (key == "adaptation-mode")
                    {
                        config.AdaptationMode = val.ToLower();
                        continue;
                    }
                    if (key == "raycast-preset")
                    {
                        config.RaycastPreset = val.ToLower();
                        continue;
                    }
                    if (key == "enforce-server-config")
                    {
                        // Sets only the property on the config object; the flag clients receive
                        // comes from the enforceServerConfig field.
                        config.EnforceServerConfig = val.ToLower() == "true";
                        continue;
                    }
                    

                    // float values
                    if (float.TryParse(val, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f))
                    {
                        switch (key)
                        {
                            case "adaptation-time" : config.AdaptationTime = f; break;
                            case "adaptation-loss-time" : config.AdaptationLossTime = f; break;
                            case "held-light-unadaptation-time" : config.HeldLightUnadaptationTime = f; break;
                            case "min-brightness-level" : config.MinBrightnessLevel = f; break;
                            case "min-unadaptation-brightness-level" : config.MinUnadaptationBrightnessLevel = f; break;
                            case "max-unadaptation-light-level" : config.MaxUnadaptationLightLevel = f; break;
                            case "max-unadaptation-multiplier" : config.MaxUnadaptationMultiplier = f; break;
                            case "ramp-target-percent" : config.RampTargetPercent = f; break;
                            case "ramp-time" : config.RampTime = f; break;
                            case "max-desaturation-strength" : config.MaxDesaturationStrength = f; break;
                            case "sun-light-compensation" : config.SunLightCompensation = f; break;
                            case "close-range-start" : config.CloseRangeStart = f; break;
                            case "close-range-end" : config.CloseRangeEnd = f; break;
                            case "close-range-multiplier" : config.CloseRangeMultiplier = f; break;
                            case "light-source-adaptation-cap" : config.LightSourceAdaptationCap = f; break;
                            // Truncates toward zero, so 250.9 becomes 250 before ValidateConfig
                            // clamps it.
                            case "light-sampling-rate" : config.LightSamplingRate = (int)f; break;
                            case "max-brightness" : config.MaxBrightness = f; break;
                            case "exposure-lag" : config.ExposureLag = f; break;
                            case "max-exposure-at-adaptation": config.MaxExposureAtAdaptation = f; break;
                            case "exposure-multiplier" : config.ExposureMult = f; break;
                            case "desat-start-light" : config.DesatStartLight = f; break;
                            case "desat-end-light" : config.DesatEndLight = f; break;
                        }
                        continue;
                    }
                }
                catch (Exception)
                {
                }
            }
            return config;
        }
        
        /// <summary>
        /// Later clamps use earlier results as bounds, so the order matters. RampTime uses the
        /// clamped AdaptationTime, which is at least 1. DesatEndLight uses DesatStartLight, which
        /// is at least 0. CloseRangeEnd uses CloseRangeStart - 0.1, which is at least 0. Each lower
        /// bound therefore stays at or below its upper bound, which Math.Clamp requires to avoid
        /// throwing.
        /// </summary>
        private void ValidateConfig(DarkVisionConfig config)
        {
            // Clamp values to valid ranges
            config.AdaptationTime = Math.Clamp(config.AdaptationTime, 1f, 600f);
            config.AdaptationLossTime = Math.Clamp(config.AdaptationLossTime, 0.5f, 300f);
            config.MaxBrightness = Math.Clamp(config.MaxBrightness, 0f, 1f);
            config.MinBrightnessLevel = Math.Clamp(config.MinBrightnessLevel, 0f, 32f);
            config.LightSamplingRate = Math.Clamp(config.LightSamplingRate, 100, 1000);
            config.HeldLightUnadaptationTime = Math.Clamp(config.HeldLightUnadaptationTime, 0.1f, 10f);
            config.LightSourceAdaptationCap = Math.Clamp(config.LightSourceAdaptationCap, 0f, 1f);
            
            // Minimum unadaptation brightness must sit at least 0.1 above the minimum brightness
            // level. For example, with min-brightness-level 5 and
            // min-unadaptation-brightness-level 3, the result is 5.1. That minimum wins over the
            // cap of 32.
            config.MinUnadaptationBrightnessLevel = Math.Max(config.MinBrightnessLevel + 0.1f, Math.Min(config.MinUnadaptationBrightnessLevel, 32f));
            // Kept at or above the minimum unadaptation level and otherwise capped at 32: with a
            // minimum of 5.1, a value of 40 becomes 32 and a value of 2 becomes 5.1.
            config.MaxUnadaptationLightLevel = Math.Max(config.MinUnadaptationBrightnessLevel, Math.Min(config.MaxUnadaptationLightLevel, 32f));
            config.MaxUnadaptationMultiplier = Math.Clamp(config.MaxUnadaptationMultiplier, 1f, 50f);
            config.RampTargetPercent = Math.Clamp(config.RampTargetPercent, 0f, 100f);
            config.RampTime = Math.Clamp(config.RampTime, 0.1f, config.AdaptationTime);
            config.MaxDesaturationStrength = Math.Clamp(config.MaxDesaturationStrength, 0f, 1f);
            config.DesatStartLight = Math.Clamp(config.DesatStartLight, 0f, 32f);
            config.DesatEndLight = Math.Clamp(config.DesatEndLight, 0f, config.DesatStartLight);
            config.SunLightCompensation = Math.Clamp(config.SunLightCompensation, 0f, 10f);
            config.CloseRangeStart = Math.Clamp(config.CloseRangeStart, 0.1f, 50f);
            // Keeps the end below the start: with close-range-start 5 and close-range-end 8, the
            // end becomes 4.9.
            config.CloseRangeEnd = Math.Clamp(config.CloseRangeEnd, 0f, config.CloseRangeStart - 0.1f);
            config.CloseRangeMultiplier = Math.Clamp(config.CloseRangeMultiplier, 1f, 50f);
            config.ExposureLag = Math.Clamp(config.ExposureLag, 0f, 30f);
            config.MaxExposureAtAdaptation = Math.Clamp(config.MaxExposureAtAdaptation, 0f, 1f);
            config.ExposureMult = Math.Clamp(config.ExposureMult, 0f, 2f);
            
            // Validate enums
            string[] validModes = new[] { "linear", "ramp" };
            // AdaptationMode was lowercased when parsed, so "Linear" matches. Any other value,
            // including the class default if it is not one of these two, becomes "ramp".
            // RaycastPreset gets no such check.
            if (!Array.Exists(validModes, m => m == config.AdaptationMode))
            {
                config.AdaptationMode = "ramp";
            }
        }

        private void OnPlayerJoin(IServerPlayer byPlayer)
        {
            SendConfigToPlayer(byPlayer);
        }

        private void SendConfigToPlayer(IServerPlayer byPlayer)
        {
            // Packs the current config and the separately parsed enforce flag; after a reload this
            // reflects the new values.
            var configSync = new ConfigSync(serverConfig, enforceServerConfig);
            sapi.Network.GetChannel(SERVER_CHANNEL).SendPacket(
                configSync,
                new IServerPlayer[] { byPlayer }
            );
        }
        
        /// <summary>
        /// One ConfigSync is built and sent to each online server player in turn. Online players
        /// that are not IServerPlayer are skipped.
        /// </summary>
        private void BroadcastConfigToAllPlayers()
        {
            var configSync = new ConfigSync(serverConfig, enforceServerConfig);
            foreach (var player in sapi.World.AllOnlinePlayers)
            {
                if (player is IServerPlayer serverPlayer)
                {
                    sapi.Network.GetChannel(SERVER_CHANNEL).SendPacket(
                        configSync,
                        new IServerPlayer[] { serverPlayer }
                    );
                }
            }
        }
        
        private void BroadcastReloadRequest()
        {
            // ForceReload is always true; only the packet's arrival tells clients that enforcement
            // changed.
            var reloadRequest = new ReloadRequest { ForceReload = true };
            foreach (var player in sapi.World.AllOnlinePlayers)
            {
                if (player is IServerPlayer serverPlayer)
                {
                    sapi.Network.GetChannel(RELOAD_CHANNEL).SendPacket(
                        reloadRequest,
                        new IServerPlayer[] { serverPlayer }
                    );
                }
            }
        }

        public override void Dispose()
        {
            // Guards against Dispose on a side where StartServerSide never ran and sapi is unset.
            if (sapi != null)
            {
                sapi.Event.PlayerJoin -= OnPlayerJoin;
            }
            base.Dispose();
        }

        /// <summary>
        /// Copies the default YAML from an embedded resource. If the resource is missing, it logs a
        /// notification and writes nothing.
        /// </summary>
        private void CreateDefaultConfig()
        {
            try
            {
                System.IO.Directory.CreateDirectory(GamePaths.ModConfig);

                var assembly = System.Reflection.Assembly.GetExecutingAssembly();

                string resourcePath = "darkvision.assets.darkvision.config.darkvision-default.yaml";

                using var stream = assembly.GetManifestResourceStream(resourcePath);

                if (stream == null)
                {
                    sapi.Logger.Notification("[DarkVision Server] Embedded resource not found: " + resourcePath);
                    return;
                }

                string path = System.IO.Path.Combine(GamePaths.ModConfig, CONFIG_FILENAME);

                // Checked after opening the resource, so an existing, even unreadable, config file
                // is never replaced.
                if (System.IO.File.Exists(path))
                    return;

                using (var fileStream = System.IO.File.Create(path))
                {
                    stream.CopyTo(fileStream);
                }
                // Stamps the fresh file so the next poll does not treat it as an edit and reload
                // it.
                lastConfigWriteTime = System.IO.File.GetLastWriteTime(path);
                sapi.Logger.Notification("[DarkVision Server] Created default config: " + path);
            }
            catch (Exception ex)
            {
                sapi.Logger.Error("[DarkVision Server] Failed to create default config: " + ex);
            }
        }
        
        /// <summary>
        /// Writes the lists file from an inline string only when the file is absent. The two
        /// deprecated lists are written empty, and the version line is ignored by LoadArraysConfig
        /// because its key is unknown.
        /// </summary>
        private void CreateDefaultArraysConfig()
        {
            try
            {
                string path = System.IO.Path.Combine(GamePaths.ModConfig, ARRAYS_CONFIG_FILENAME);
                if (System.IO.File.Exists(path)) return;
                
                string defaultArraysYaml = "version: 4\r\n\r\n# blocks you want the raycaster and dynamic light system to ignore. will do partial matches. ideally put transparent or not *full* blocks under. use dev mode to determine the blocks' name.\r\ntransparent-blocks: leaves, glass, clutter, tallgrass, water, fern, flower, tallplant, mushroom, wildvine, bush, fence, beam, coral, snowlayer, groundstorage, loosestones, looseflints, looseboulders\r\n\r\n# this is now deprecated and should only be used as fallback. the new universal detection system should detect held and worn items automatically.\r\n# wearable light sources that should disable dark adaptation when worn. use dev mode to determine the item's name.\r\n# uses rudimentary checks to determine if the light is toggleable. if it is unable to determine the light status, then it assumes the light is on when wearing the item at all times.\r\n# if your light has a toggle / not on at all times and is not being detected properly and you are sure the name entered below is correct, please report it.\r\nwearable-light-sources:\r\n\r\n# this is now deprecated and should only be used as fallback. the new universal detection system should detect held and worn items automatically.\r\n# list of item codes used to see if you are holding a light emitting item. will do partial matches. use dev mode to determine the item's name.\r\nlight-sources:\r\n";
                System.IO.File.WriteAllText(path, defaultArraysYaml);
                // Stamped for the same reason as the main default file, so the next poll does not
                // treat the new file as changed.
                lastArraysConfigWriteTime = System.IO.File.GetLastWriteTime(path);
                sapi.Logger.Notification("[DarkVision Server] Created arrays config: " + path);
            }
            catch (Exception ex)
            {
                sapi.Logger.Error("[DarkVision Server] Failed to create arrays config: " + ex);
            }
        }
    }
    
    /// <summary>
    /// Serialized with protobuf for the reload channel; the single field uses member number 1,
    /// which the client's copy of this class must match.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class ReloadRequest
    {
        [ProtoBuf.ProtoMember(1)]
        public bool ForceReload { get; set; }
    }
}
