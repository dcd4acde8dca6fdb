/*
 * Plain data classes describing a constellation, its star nodes, connecting lines, optional
 * ecliptic position, wayfinding data and visibility rules, shaped for System.Text.Json, which maps
 * these public properties by name. Properties marked JsonIgnore are skipped when reading and
 * writing JSON, so their values come only from code that sets them after loading.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace AdAstra.Constellations;

public class ConstellationDefinition
{
    public string Code { get; set; } = string.Empty;

    public string NameLangKey { get; set; } = string.Empty;

    public float BaseBrightness { get; set; } = 1f;

    public string StarTexturePath { get; set; } = string.Empty;

    /// <summary>
    /// Both lists start empty rather than null, so code iterating them still works when the JSON
    /// omits the array.
    /// </summary>
    public List<ConstellationStarNode> Stars { get; set; } = new();

    public List<ConstellationConnection> Connections { get; set; } = new();

    /// <summary>
    /// Circumpolar, EclipticBelt and Slot stay false or empty after deserializing, whatever the
    /// JSON contains.
    /// </summary>
    [JsonIgnore]
    public bool Circumpolar { get; set; }

    [JsonIgnore]
    public bool EclipticBelt { get; set; }

    public EclipticPosition? EclipticPosition { get; set; }

    public WayfindingData? Wayfinding { get; set; }

    public float SeasonalBrightnessAmplitude { get; set; } = 0f;

    public List<ConstellationVisibilityRule> Visibility { get; set; } = new();

    [JsonIgnore]
    public string Slot { get; set; } = string.Empty;
}

public class EclipticPosition
{
    public float Ra { get; set; }

    public float Dec { get; set; }
}

public class WayfindingData
{
    public string RisesBearing { get; set; } = string.Empty;

    public int BoneAttunementPriority { get; set; } = 3;
}

public class ConstellationStarNode
{
    public string Id { get; set; } = string.Empty;

    public float X { get; set; }

    public float Y { get; set; }

    public float Magnitude { get; set; } = 1f;

    public float ColorTemperature { get; set; } = 5500f;

    /// <summary>
    /// Nullable, so a value missing from the JSON stays null instead of reading as zero.
    /// </summary>
    public float? RightAscensionHours { get; set; }

    public float? DeclinationDegrees { get; set; }
}

public class ConstellationConnection
{
    public string From { get; set; } = string.Empty;

    public string To { get; set; } = string.Empty;
}

public class ConstellationVisibilityRule
{
    public int? StartYear { get; set; }

    public int? EndYear { get; set; }

    public float? StartDay { get; set; }

    public float? EndDay { get; set; }

    public float? StartHour { get; set; }

    public float? EndHour { get; set; }
}
