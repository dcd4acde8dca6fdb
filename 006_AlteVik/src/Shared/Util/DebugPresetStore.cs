/*
 * Keeps client-side debug presets in a list that is filled from a JSON file the first time any
 * public method runs. A preset is identified by its profile key plus its name, both compared
 * case-insensitively. Saves replace a match or append a new entry, deletes remove every match, and
 * each change rewrites the whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace AlteVik.Shared.Util;

internal sealed class DebugPresetStore
{
    private const string FolderName = "AlteVik";
    private const string FileName = "debug-presets.json";
    private readonly ICoreClientAPI capi;
    private readonly List<ClutterDebugPreset> presets = new();
    /// <summary>
    /// loaded is set before the read, so a missing or broken file is not retried; loadFailed marks
    /// the broken case for SaveFile.
    /// </summary>
    private bool loaded;
    private bool loadFailed;

    public DebugPresetStore(ICoreClientAPI capi)
    {
        this.capi = capi;
    }

    /// <summary>
    /// Returns a new array sorted by name case-insensitively, so later saves or deletes do not
    /// change it.
    /// </summary>
    public IReadOnlyList<ClutterDebugPreset> GetPresets(string profileKey)
    {
        EnsureLoaded();
        return presets
            .Where(preset => string.Equals(preset.ProfileKey, profileKey, StringComparison.OrdinalIgnoreCase))
            .OrderBy(preset => preset.Name, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    public void SavePreset(ClutterDebugPreset preset)
    {
        EnsureLoaded();
        // Presets with a blank name are dropped without saving, the same filter that loading
        // applies.
        if (string.IsNullOrWhiteSpace(preset.Name))
        {
            return;
        }

        int existingIndex = presets.FindIndex(existing =>
            string.Equals(existing.ProfileKey, preset.ProfileKey, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(existing.Name, preset.Name, StringComparison.OrdinalIgnoreCase));
        if (existingIndex >= 0)
        {
            presets[existingIndex] = preset;
        }
        else
        {
            presets.Add(preset);
        }

        SaveFile();
    }

    public bool TryGetPreset(string profileKey, string name, out ClutterDebugPreset preset)
    {
        EnsureLoaded();
        preset = presets.FirstOrDefault(existing =>
            string.Equals(existing.ProfileKey, profileKey, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(existing.Name, name, StringComparison.OrdinalIgnoreCase))!;
        // preset is null when nothing matches; the ! only silences the nullable warning.
        return preset != null;
    }

    public bool DeletePreset(string profileKey, string name)
    {
        EnsureLoaded();
        if (string.IsNullOrWhiteSpace(profileKey) || string.IsNullOrWhiteSpace(name))
        {
            return false;
        }

        // RemoveAll also clears duplicate entries the file may hold, since loading does not merge
        // them.
        int removed = presets.RemoveAll(existing =>
            string.Equals(existing.ProfileKey, profileKey, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(existing.Name, name, StringComparison.OrdinalIgnoreCase));
        if (removed <= 0)
        {
            return false;
        }

        SaveFile();
        return true;
    }

    private void EnsureLoaded()
    {
        if (loaded)
        {
            return;
        }

        loaded = true;
        string filePath = GetFilePath();
        if (!File.Exists(filePath))
        {
            return;
        }

        try
        {
            DebugPresetFile file = JsonConvert.DeserializeObject<DebugPresetFile>(File.ReadAllText(filePath));
            // A file that deserializes to null or has no Presets array leaves the list as it is,
            // without marking a failure.
            if (file?.Presets == null)
            {
                return;
            }

            presets.Clear();
            presets.AddRange(file.Presets.Where(preset => !string.IsNullOrWhiteSpace(preset.Name)));
        }
        catch (Exception ex)
        {
            // Read or parse errors only log a warning; callers then work from whatever the list
            // holds.
            loadFailed = true;
            capi.Logger.Warning("[AlteVik.Code] Could not load debug presets: " + ex.Message);
        }
    }

    private void SaveFile()
    {
        try
        {
            string filePath = GetFilePath();
            Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);
            if (loadFailed)
            {
                // The file that could not be read is kept beside the new one, not overwritten.
                File.Copy(filePath, filePath + ".unreadable", true);
                // If File.Copy throws, the flag stays set and nothing is written, so the next save
                // tries the copy again.
                loadFailed = false;
            }

            DebugPresetFile file = new()
            {
                Presets = presets
            };
            File.WriteAllText(filePath, JsonConvert.SerializeObject(file, Formatting.Indented));
        }
        catch (Exception ex)
        {
            capi.Logger.Warning("[AlteVik.Code] Could not save debug presets: " + ex.Message);
        }
    }

    private string GetFilePath()
    {
        // The file sits at AlteVik/debug-presets.json inside the client's ModData data path.
        return Path.Combine(capi.GetOrCreateDataPath("ModData"), FolderName, FileName);
    }

    private sealed class DebugPresetFile
    {
        public List<ClutterDebugPreset> Presets { get; set; } = new();
    }
}
