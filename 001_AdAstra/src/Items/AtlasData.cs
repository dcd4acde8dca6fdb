/*
 * Holds the list of star and constellation entries recorded in an atlas item, plus a free-text
 * note, and persists them as JSON in the stack's "atlasData" attribute. Load builds an instance
 * from limits and permissions supplied by the caller, then overlays only the stored entries and
 * note. Limits therefore always come from the caller and never from saved data. TryAdd checks code
 * uniqueness and the caps before appending, and Remove deletes by code. Code matching is
 * case-insensitive throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Vintagestory.API.Common;

namespace AdAstra.Items;

public class AtlasData
{
    /// <summary>
    /// Case-insensitive names let stored JSON with any property casing load. WhenWritingDefault
    /// leaves out properties holding their default value, such as false flags and zero coordinates,
    /// when saving.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new JsonSerializerOptions
    {
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault
    };

    /// <summary>
    /// The capability properties below are JsonIgnore, so they are never saved; Load sets them on
    /// every read.
    /// </summary>
    [JsonIgnore]
    public bool ShowNames { get; set; }

    [JsonIgnore]
    public bool CanCopy { get; set; }

    [JsonIgnore]
    public int MaxStars { get; set; } = 6;

    [JsonIgnore]
    public int MaxConstellations { get; set; } = 6;

    [JsonIgnore]
    public int MaxTotal { get; set; } = int.MaxValue;

    [JsonIgnore]
    public bool CanRemove { get; set; } = true;

    public List<AtlasEntry> Entries { get; set; } = new List<AtlasEntry>();

    public string Note { get; set; } = string.Empty;

    public int StarCount => Entries.Count(e => !e.IsConstellation);

    public int ConstellationCount => Entries.Count(e => e.IsConstellation);

    public int TotalCount => Entries.Count;

    /// <summary>
    /// Both the per-kind cap and the shared total must have room. For example, with MaxStars 6 and
    /// MaxTotal 8, five stars plus three constellations give StarCount 5 &lt; 6, but TotalCount 8
    /// is not &lt; 8, so no star can be added.
    /// </summary>
    public bool CanAddStar => StarCount < MaxStars && TotalCount < MaxTotal;

    public bool CanAddConstellation => ConstellationCount < MaxConstellations && TotalCount < MaxTotal;

    public bool Contains(string code)
    {
        return Entries.Any(e => e.Code.Equals(code, StringComparison.OrdinalIgnoreCase));
    }

    public AtlasEntry GetEntry(string code)
    {
        return Entries.FirstOrDefault(e => e.Code.Equals(code, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Returns false for a code already present in any casing, or when the entry's kind has no
    /// room; entries are only appended, never replaced.
    /// </summary>
    public bool TryAdd(AtlasEntry entry)
    {
        if (Contains(entry.Code))
        {
            return false;
        }
        if (entry.IsConstellation && !CanAddConstellation)
        {
            return false;
        }
        if (!entry.IsConstellation && !CanAddStar)
        {
            return false;
        }

        Entries.Add(entry);
        return true;
    }

    public bool Remove(string code)
    {
        int index = Entries.FindIndex(e => e.Code.Equals(code, StringComparison.OrdinalIgnoreCase));
        if (index < 0)
        {
            return false;
        }

        Entries.RemoveAt(index);
        return true;
    }

    public static AtlasData Load(
        ItemStack stack,
        int maxStars,
        int maxConstellations,
        int maxTotal,
        bool showNames,
        bool canCopy,
        bool canRemove = true)
    {
        var data = new AtlasData
        {
            MaxStars = maxStars,
            MaxConstellations = maxConstellations,
            MaxTotal = maxTotal,
            ShowNames = showNames,
            CanCopy = canCopy,
            CanRemove = canRemove
        };

        if (stack == null)
        {
            return data;
        }

        string json = stack.Attributes.GetString("atlasData", null);
        if (string.IsNullOrEmpty(json))
        {
            return data;
        }

        // Any deserialization exception is caught, which leaves the empty default entries and note
        // in place.
        try
        {
            AtlasData stored = JsonSerializer.Deserialize<AtlasData>(json, JsonOpts);
            if (stored != null)
            {
                data.Entries = stored.Entries;
                data.Note = stored.Note;
            }
        }
        catch
        {
        }

        return data;
    }

    public void Save(ItemStack stack)
    {
        string json = JsonSerializer.Serialize(this, JsonOpts);
        stack.Attributes.SetString("atlasData", json);
    }
}
