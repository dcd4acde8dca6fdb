/*
 * Upgrades the mod's two YAML config files in the mod config folder by editing their text line by
 * line rather than parsing it as YAML. Each file's version is read from its leading lines. Every
 * migration step above that version then runs in ascending order, each taking the previous step's
 * output text. The version line is set to the current number and the file is rewritten. The steps
 * insert new keys with comments after anchor keys, rename one key, or rewrite comma-separated item
 * lists. A missing or up-to-date file is never written, and an exception before the write leaves
 * the file as it was.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace DarkVision;

/// <summary>
/// Keeps no state besides the client API, which is used only for logging. Both file names are
/// resolved under GamePaths.ModConfig.
/// </summary>
public class ConfigMigration
{
    private readonly ICoreClientAPI capi;
    
    private const string CONFIG_FILENAME = "darkvision.yaml";
    private const string ARRAYS_CONFIG_FILENAME = "darkvision-arrays.yaml";

    /// <summary>
    /// Must equal the highest step in MigrateMainConfig. A file at or above this version is left
    /// alone, and UpdateVersionNumber stamps this value after the steps run. A new step added
    /// without raising it would never run on files already stamped 6.
    /// </summary>
    private const int CURRENT_CONFIG_VERSION = 6;
    /// <summary>
    /// Same role for the arrays file, whose highest step is ArraysV3ToV4.
    /// </summary>
    private const int CURRENT_ARRAYS_VERSION = 4;

    public ConfigMigration(ICoreClientAPI api)
    {
        capi = api;
    }

    /// <summary>
    /// Runs the main migration and then the arrays migration. Each catches its own exceptions, so a
    /// failure in the first does not stop the second. Neither creates a file that does not exist
    /// yet.
    /// </summary>
    public void MigrateConfigIfNeeded()
    {
        MigrateMainConfig();
        MigrateArraysConfig();
    }

    private void MigrateMainConfig()
    {
        string configPath = Path.Combine(GamePaths.ModConfig, CONFIG_FILENAME);
        
        if (!File.Exists(configPath))
        {
            return;
        }

        try
        {
            string currentContent = File.ReadAllText(configPath);
            // A file with no readable version line counts as version 1, so every step runs on it.
            int currentVersion = GetConfigVersion(currentContent);

            // This also covers files newer than this code: they are neither downgraded nor
            // rewritten.
            if (currentVersion >= CURRENT_CONFIG_VERSION)
            {
                return;
            }

            capi.Logger.Notification($"[DarkVision] Migrating main config from version {currentVersion} to {CURRENT_CONFIG_VERSION}");

            string migratedContent = currentContent;

            // These checks are cumulative rather than else-if, so a version-3 file runs V3ToV4,
            // V4ToV5 and V5ToV6 in that order. The order matters: V5ToV6 anchors on
            // exposure-multiplier:, the key that V1ToV2 produces from exposure-mult:.
            if (currentVersion < 2)
            {
                migratedContent = MigrateV1ToV2(migratedContent);
            }
            if (currentVersion < 3)
            {
                migratedContent = MigrateV2ToV3(migratedContent);
            }
            if (currentVersion < 4)
            {
                migratedContent = MigrateV3ToV4(migratedContent);
            }
            if (currentVersion < 5)
            {
                migratedContent = MigrateV4ToV5(migratedContent);
            }
            if (currentVersion < 6)
            {
                migratedContent = MigrateV5ToV6(migratedContent);
            }

            // Runs once after all steps, so a file that started without a version: line only gains
            // one here.
            migratedContent = UpdateVersionNumber(migratedContent, CURRENT_CONFIG_VERSION);

            // Written only after every step has returned. Line breaks come out as
            // Environment.NewLine, whatever the file used before.
            File.WriteAllText(configPath, migratedContent);
            capi.Logger.Notification($"[DarkVision] Main config migration completed");
        }
        catch (Exception e)
        {
            // Only the message is logged and the exception is not rethrown, so the game keeps
            // running.
            capi.Logger.Error($"[DarkVision] Failed to migrate main config: {e.Message}");
        }
    }

    private void MigrateArraysConfig()
    {
        string arraysPath = Path.Combine(GamePaths.ModConfig, ARRAYS_CONFIG_FILENAME);
        
        if (!File.Exists(arraysPath))
        {
            return;
        }

        try
        {
            string currentContent = File.ReadAllText(arraysPath);
            int currentVersion = GetConfigVersion(currentContent);

            if (currentVersion >= CURRENT_ARRAYS_VERSION)
            {
                return;
            }

            capi.Logger.Notification($"[DarkVision] Migrating arrays config from version {currentVersion} to {CURRENT_ARRAYS_VERSION}");

            string migratedContent = currentContent;

            // Same cumulative scheme as the main config: a version-2 file runs ArraysV2ToV3 and
            // then ArraysV3ToV4.
            if (currentVersion < 2)
            {
                migratedContent = MigrateArraysV1ToV2(migratedContent);
            }
            if (currentVersion < 3)
            {
                migratedContent = MigrateArraysV2ToV3(migratedContent);
            }
            if (currentVersion < 4)
            {
                migratedContent = MigrateArraysV3ToV4(migratedContent);
            }

            migratedContent = UpdateVersionNumber(migratedContent, CURRENT_ARRAYS_VERSION);

            File.WriteAllText(arraysPath, migratedContent);
            capi.Logger.Notification($"[DarkVision] Arrays config migration completed");
        }
        catch (Exception e)
        {
            capi.Logger.Error($"[DarkVision] Failed to migrate arrays config: {e.Message}");
        }
    }

    /// <summary>
    /// Returns the number on the first version: line, but only if no other content comes before it.
    /// Blank lines and lines starting with # are skipped, and the scan stops at the first other
    /// line. For example, '# note', '', 'version: 5' yields 5, while 'key: 1' followed by 'version:
    /// 5' yields 1. Case and surrounding whitespace are ignored.
    /// </summary>
    private int GetConfigVersion(string content)
    {
        string[] lines = content.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
        
        foreach (string line in lines)
        {
            string trimmed = line.Trim();
            if (trimmed.StartsWith("version:", StringComparison.OrdinalIgnoreCase))
            {
                // The whole rest of the line must parse as an integer, so 'version: 5 # note' or
                // 'version: abc' fails. Such a line is neither blank nor a comment, so the check
                // below then ends the scan and 1 is returned.
                if (int.TryParse(trimmed.Substring("version:".Length).Trim(), out int version))
                {
                    return version;
                }
            }
            if (!string.IsNullOrWhiteSpace(trimmed) && !trimmed.StartsWith("#"))
            {
                break;
            }
        }
        
        return 1;
    }

    /// <summary>
    /// Rewrites every version: line to the new number, keeping its indent. If the first content
    /// line (not blank, not starting with #) comes before any version: line, an unindented version
    /// line is inserted above it, so leading comments stay at the top. For example, '# c', 'a: 1'
    /// becomes '# c', 'version: 6', 'a: 1'. A file of only comments and blank lines gets no version
    /// line.
    /// </summary>
    private string UpdateVersionNumber(string content, int newVersion)
    {
        string[] lines = content.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
        var result = new List<string>();
        bool versionFound = false;
        bool hasContent = false;
        
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i];
            string trimmed = line.Trim();

            if (!hasContent && !string.IsNullOrWhiteSpace(trimmed) && !trimmed.StartsWith("#"))
            {
                hasContent = true;
            }

            // This branch is checked regardless of versionFound, so version: lines after an
            // inserted line are rewritten too.
            if (trimmed.StartsWith("version:", StringComparison.OrdinalIgnoreCase))
            {
                // The indent is the leading whitespace, i.e. everything before the trimmed text.
                string indent = line.Substring(0, line.IndexOf(trimmed));
                result.Add($"{indent}version: {newVersion}");
                versionFound = true;
            }
            else if (!versionFound && hasContent)
            {
                // Happens only on the first content line, because versionFound becomes true here
                // while hasContent stays true.
                result.Add($"version: {newVersion}");
                result.Add(line);
                versionFound = true;
            }
            else
            {
                result.Add(line);
            }
        }
        
        return string.Join(Environment.NewLine, result);
    }

    /// <summary>
    /// Renames the key exposure-mult to exposure-multiplier, keeping the indent and everything
    /// after the colon, including the value and any inline comment. For example, '  exposure-mult:
    /// 1.5' becomes '  exposure-multiplier: 1.5'. The new key does not start with 'exposure-mult:',
    /// so running this again changes nothing.
    /// </summary>
    private string MigrateV1ToV2(string content)
    {
        string[] lines = content.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
        var result = new List<string>();
        
        foreach (string line in lines)
        {
            string trimmed = line.Trim();
            
            if (trimmed.StartsWith("exposure-mult:", StringComparison.OrdinalIgnoreCase))
            {
                int colonIndex = trimmed.IndexOf(':');
                string valueStr = trimmed.Substring(colonIndex + 1);
                string indent = line.Substring(0, line.IndexOf(trimmed));
                result.Add($"{indent}exposure-multiplier:{valueStr}");
            }
            else
            {
                result.Add(line);
            }
        }
        
        return string.Join(Environment.NewLine, result);
    }

    /// <summary>
    /// Adds enforce-server-config: true with its explanatory comments directly after the first
    /// version: line, unless some trimmed line already starts with that key. The first pass only
    /// detects the key and copies lines unchanged; the second pass does the insertion. Without a
    /// version: line there is no anchor and nothing is inserted.
    /// </summary>
    private string MigrateV2ToV3(string content)
    {
        string[] lines = content.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
        var result = new List<string>();
        bool foundEnforce = false;
        
        foreach (string line in lines)
        {
            string trimmed = line.Trim();
            
            if (trimmed.StartsWith("enforce-server-config:", StringComparison.OrdinalIgnoreCase))
            {
                foundEnforce = true;
                result.Add(line);
            }
            else
            {
                result.Add(line);
            }
        }
        
        if (!foundEnforce)
        {
            var finalResult = new List<string>();
            bool inserted = false;
            
            foreach (string line in result)
            {
                finalResult.Add(line);
                if (!inserted && line.Trim().StartsWith("version:", StringComparison.OrdinalIgnoreCase))
                {
                    finalResult.Add("");
                    finalResult.Add("# when true server enforces its config values, values from classes/abilities always take priority over this config");
                    finalResult.Add("# when false, clients can use their own config values");
                    finalResult.Add("# does nothing in singleplayer");
                    finalResult.Add("# useful if you want to set a general baseline for race or class mods that do not set values for darkvision");
                    finalResult.Add("enforce-server-config: true");
                    inserted = true;
                }
            }
            
            return string.Join(Environment.NewLine, finalResult);
        }
        
        return string.Join(Environment.NewLine, result);
    }

    /// <summary>
    /// Inserts the dynamic-lights block right after the first line starting with
    /// raycast-max-distance:. The block is a blank line, comments and ten keys, each with its
    /// default and range. Without that anchor the text comes back with only its line breaks
    /// normalized.
    /// </summary>
    private string MigrateV3ToV4(string content)
    {
        string[] lines = content.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
        var result = new List<string>();
        bool inserted = false;
        
        foreach (string line in lines)
        {
            result.Add(line);
            
            if (!inserted && line.Trim().StartsWith("raycast-max-distance:", StringComparison.OrdinalIgnoreCase))
            {
                result.Add("");
                result.Add("# Dynamic lights specific");
                result.Add("# Detects nearby dynamic light sources based on FOV and line of sight. ");
                result.Add("# Has an internal priority system. Lights are prioritized and checked based on distance and light intensity.");
                result.Add("");
                result.Add("dynamic-lights-enabled: true # true/false    Enable dynamic light detection system. default = true");
                result.Add("dynamic-lights-max-rings: 10 # 1-15    How many rings (max circle radius) to generate around the light source for detection. Dynamic lights fall off very hard after 6 blocks and almost completely after 10.");
                result.Add("dynamic-lights-update-interval: 500 # 200-2000     How fast should the game check for dynamic light sources in milliseconds. default = 500");
                result.Add("dynamic-lights-max-sources: 5 # 1-20    Maximum number of light sources to check per run. Multiple light sources are checked usually only if they are completely occluded. default = 5");
                result.Add("dynamic-lights-distant-threshold: 20 # 10-50    At which distance from closest light source the mod switches to using a less performance expensive LOS check. default = 20");
                result.Add("dynamic-lights-distant-max-rings: 6 # 1-15   How many rings (max circle radius) to generate around the light source past the threshold distance. default = 6");
                result.Add("dynamic-lights-scan-horizontal-radius: 40 # 5-100    Horizontal radius around the player to scan for light sources. default = 40");
                result.Add("dynamic-lights-scan-vertical-radius: 20 # 5-50    Vertical radius around the player to scan for light sources. default = 20");
                result.Add("dynamic-lights-view-cone-fov: 160 # 60-360    Field of view cone in degrees for light detection. default = 160");
                result.Add("dynamic-lights-full-fov-distance: 5 # 1-10    If you are closer to a dynamic light than this value, FOV check is ignored. Used to disable adaptation if you are looking away from a dynamic light but inside its light radius. default = 5");
                
                inserted = true;
            }
        }
        
        return string.Join(Environment.NewLine, result);
    }

    /// <summary>
    /// Inserts the sky-check comment and its three keys after the first close-range-multiplier:
    /// line; without that anchor nothing is added.
    /// </summary>
    private string MigrateV4ToV5(string content)
    {
        string[] lines = content.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
        var result = new List<string>();
        bool inserted = false;
        
        foreach (string line in lines)
        {
            result.Add(line);
            
            if (!inserted && line.Trim().StartsWith("close-range-multiplier:", StringComparison.OrdinalIgnoreCase))
            {
                result.Add("");
                result.Add("# Disable adaptation at low light levels to mimic human eyesight. Don't report false positives due to this system, it's not 100% accurate and I have no interest in improving it.");
                result.Add("enable-sky-check: false # true/false      Raycasts above the player for sunlight and collision. If the raycast hits a ceiling AND has sampled no sunlight, brings adaptation to 0 using deadaptation time. Not accurate. default = false");
                result.Add("sky-check-max-distance: 50 # 10 - 200      How far to raycast upwards to look for collisions to determine if the player is under the sky. If it hits no blocks, will assume you are under the sky.	default = 50");
                result.Add("sky-check-min-sunlight: 0 # 0 - 24      If sampled sunlight is at or below this value and under a ceiling, adaptation is disabled. default = 0");
                
                inserted = true;
            }
        }
        
        return string.Join(Environment.NewLine, result);
    }

    /// <summary>
    /// Makes two independent insertions. Each is skipped when its key already appears anywhere in
    /// the text, even inside a comment, because Contains is used instead of a line-start match. The
    /// desat-start-light and desat-end-light keys go after the first desaturation-threshold: line.
    /// The two streaks keys go after the first exposure-multiplier: line. The second check runs on
    /// the output of the first.
    /// </summary>
    private string MigrateV5ToV6(string content)
    {
        if (!content.Contains("desat-start-light:", StringComparison.OrdinalIgnoreCase))
        {
            string[] lines = content.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            var result = new List<string>();
            bool inserted = false;
            
            foreach (string line in lines)
            {
                result.Add(line);
                
                if (!inserted && line.Trim().StartsWith("desaturation-threshold:", StringComparison.OrdinalIgnoreCase))
                {
                    result.Add("desat-start-light: 8 # 0-32   At this light level or above, desaturation is 0. Desaturation is also based on the light source strength, so at dawn, even with strength 1, full desaturation won't be reached. default = 8");
                    result.Add("desat-end-light: 3 # 0-32    At this light level, desaturation is at full strength. default = 3");
                    
                    inserted = true;
                }
            }
            
            content = string.Join(Environment.NewLine, result);
        }
        
        if (!content.Contains("streaks-intensity:", StringComparison.OrdinalIgnoreCase))
        {
            string[] lines = content.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            var result = new List<string>();
            bool inserted = false;
            
            foreach (string line in lines)
            {
                result.Add(line);
                
                if (!inserted && line.Trim().StartsWith("exposure-multiplier:", StringComparison.OrdinalIgnoreCase))
                {
                    result.Add("");
                    result.Add("streaks-intensity: 1 # 0-2      Controls how strong light streaks coming from light sources are. Set to 0 to disable. default = 1");
                    result.Add("streaks-length: 0.5 # 0-2      Controls how long the light streaks are. default = 0.5");
                    
                    inserted = true;
                }
            }
            
            content = string.Join(Environment.NewLine, result);
        }
        
        return content;
    }

    /// <summary>
    /// Adds wearable-light-sources with its comments after the first light-sources: line, unless
    /// that key occurs anywhere in the text. A wearable-light-sources: line never serves as the
    /// anchor, because the match is on the start of the trimmed line.
    /// </summary>
    private string MigrateArraysV1ToV2(string content)
    {
        if (content.Contains("wearable-light-sources:", StringComparison.OrdinalIgnoreCase))
        {
            return content;
        }
        
        string[] lines = content.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
        var result = new List<string>();
        bool inserted = false;
        
        foreach (string line in lines)
        {
            result.Add(line);
            
            if (!inserted && line.Trim().StartsWith("light-sources:", StringComparison.OrdinalIgnoreCase))
            {
                result.Add("");
                result.Add("# wearable light sources that should disable dark adaptation when worn. use dev mode to determine the item's name. will do partial matches.");
                result.Add("# uses rudimentary checks to determine if the light is toggleable. if it is unable to determine the light status, then it assumes the light is on at all times.");
                result.Add("# if your light has a toggle / not on at all times and is not being detected properly and you are sure the name entered below is correct, please report it.");
                result.Add("wearable-light-sources: fueledwearablelights:wearablelight");
                
                inserted = true;
            }
        }
        
        return string.Join(Environment.NewLine, result);
    }

    /// <summary>
    /// Qualifies the bare names lantern, candle and oillamp with the game: domain in every
    /// light-sources: line. The dictionary is only enumerated by ReplaceInArrayLine, which does its
    /// own case-insensitive comparisons.
    /// </summary>
    private string MigrateArraysV2ToV3(string content)
    {
        var replacements = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "lantern", "game:lantern" },
            { "candle", "game:candle" },
            { "oillamp", "game:oillamp" }
        };

        return ReplaceInArrayLine(content, "light-sources:", replacements);
    }

    /// <summary>
    /// Rewrites each line whose trimmed text starts with linePrefix. The new line is the indent,
    /// the key up to the first colon, a space, the items joined with ', ', and a trailing comma.
    /// Each item is trimmed and empty items are dropped, so an existing trailing comma is not
    /// doubled. An item equal to a key, ignoring case, becomes its value; any other item is kept as
    /// trimmed. For example, 'light-sources: torch-basic-lit, Lantern,' becomes 'light-sources:
    /// torch-basic-lit, game:lantern,'.
    /// </summary>
    private string ReplaceInArrayLine(string content, string linePrefix, Dictionary<string, string> replacements)
    {
        string[] lines = content.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
        var result = new List<string>();
        
        foreach (string line in lines)
        {
            string trimmed = line.Trim();
            if (trimmed.StartsWith(linePrefix, StringComparison.OrdinalIgnoreCase))
            {
                int colonIndex = trimmed.IndexOf(':');
                if (colonIndex > 0)
                {
                    string key = trimmed.Substring(0, colonIndex + 1);
                    // Only the first colon separates the key, so domain colons inside items such
                    // as game:candle survive the comma split.
                    string arrayContent = trimmed.Substring(colonIndex + 1);
                    string[] items = arrayContent.Split(',');
                    var processedItems = new List<string>();
                    
                    foreach (string item in items)
                    {
                        string itemTrimmed = item.Trim();
                        if (!string.IsNullOrWhiteSpace(itemTrimmed))
                        {
                            bool replaced = false;
                            // The first entry whose key or value matches ends the search. An item
                            // that already equals a value is kept, so qualified names are not
                            // changed again.
                            foreach (var kvp in replacements)
                            {
                                if (itemTrimmed.Equals(kvp.Key, StringComparison.OrdinalIgnoreCase))
                                {
                                    processedItems.Add(kvp.Value);
                                    replaced = true;
                                    break;
                                }
                                if (itemTrimmed.Equals(kvp.Value, StringComparison.OrdinalIgnoreCase))
                                {
                                    processedItems.Add(itemTrimmed);
                                    replaced = true;
                                    break;
                                }
                            }
                            if (!replaced)
                            {
                                processedItems.Add(itemTrimmed);
                            }
                        }
                    }

                    string indent = line.Substring(0, line.IndexOf(trimmed));
                    string processedArray = string.Join(", ", processedItems);
                    result.Add($"{indent}{key} {processedArray},");
                    continue;
                }
            }
            result.Add(line);
        }
        
        return string.Join(Environment.NewLine, result);
    }

    /// <summary>
    /// Puts a deprecation comment, with the line's own indent, above the first
    /// wearable-light-sources: line and above the first light-sources: line. Also adds five block
    /// names to the first transparent-blocks: list. Each flag limits its change to the first
    /// matching line; later matches are copied unchanged.
    /// </summary>
    private string MigrateArraysV3ToV4(string content)
    {
        string[] lines = content.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
        var result = new List<string>();
        bool insertedWearableComment = false;
        bool insertedLightComment = false;
        bool insertedTransparentEntityBlocks = false;
        
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i];
            string trimmed = line.Trim();

            if (!insertedWearableComment && trimmed.StartsWith("wearable-light-sources:", StringComparison.OrdinalIgnoreCase))
            {
                string indent = line.Substring(0, line.IndexOf(trimmed));
                result.Add($"{indent}# this is now deprecated and should only be used as fallback. the new universal detection system should detect held and worn items automatically.");
                result.Add(line);
                insertedWearableComment = true;
            }
            else if (!insertedLightComment && trimmed.StartsWith("light-sources:", StringComparison.OrdinalIgnoreCase))
            {
                string indent = line.Substring(0, line.IndexOf(trimmed));
                result.Add($"{indent}# this is now deprecated and should only be used as fallback. the new universal detection system should detect held and worn items automatically.");
                result.Add(line);
                insertedLightComment = true;
            }
            else if (!insertedTransparentEntityBlocks && trimmed.StartsWith("transparent-blocks:", StringComparison.OrdinalIgnoreCase))
            {
                int colonIndex = trimmed.IndexOf(':');
                if (colonIndex > 0)
                {
                    string key = trimmed.Substring(0, colonIndex + 1);
                    string arrayContent = trimmed.Substring(colonIndex + 1);
                    string[] items = arrayContent.Split(',');
                    var processedItems = new List<string>();
                    
                    foreach (string item in items)
                    {
                        string itemTrimmed = item.Trim().TrimEnd(',');
                        if (!string.IsNullOrWhiteSpace(itemTrimmed))
                        {
                            processedItems.Add(itemTrimmed);
                        }
                    }

                    // A name is appended only if no existing item equals it, ignoring case, and
                    // existing items keep their order. For example, 'transparent-blocks: leaves,
                    // snowlayer' becomes 'transparent-blocks: leaves, snowlayer, groundstorage,
                    // loosestones, looseflints, looseboulders,'.
                    string[] newItems = new[] { "snowlayer", "groundstorage", "loosestones", "looseflints", "looseboulders" };
                    foreach (string newItem in newItems)
                    {
                        if (!processedItems.Any(item => item.Equals(newItem, StringComparison.OrdinalIgnoreCase)))
                        {
                            processedItems.Add(newItem);
                        }
                    }

                    string indent = line.Substring(0, line.IndexOf(trimmed));
                    string processedArray = string.Join(", ", processedItems);
                    // Same output layout as ReplaceInArrayLine: key, a space, items joined with ',
                    // ', and a trailing comma.
                    result.Add($"{indent}{key} {processedArray},");
                    insertedTransparentEntityBlocks = true;
                }
                else
                {
                    result.Add(line);
                }
            }
            else
            {
                result.Add(line);
            }
        }
        
        return string.Join(Environment.NewLine, result);
    }
}
