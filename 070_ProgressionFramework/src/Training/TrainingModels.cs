/*
 * Shapes of the training config JSON: professions group trainings, each training lists its levels
 * in order, and XP sources say which event earns how much XP for which training.
 */
using System.Collections.Generic;

namespace ProgressionFramework.Training;

public class Profession
{
    public string Code { get; set; } = "";
    public string Color { get; set; } = "#C8B691";
    public List<Training> Trainings { get; set; } = new();

    // Set when the file is loaded
    [Newtonsoft.Json.JsonIgnore]
    public string Domain { get; set; } = "game";
}

public class Training
{
    public string Code { get; set; } = "";
    public List<TrainingLevel> Levels { get; set; } = new();

    // Set when the file is loaded
    [Newtonsoft.Json.JsonIgnore]
    public string Domain { get; set; } = "game";
}

public class TrainingLevel
{
    public int Level { get; set; }
    /// <summary>
    /// Total accumulated XP needed to pass this entry; AwardXP walks Levels by list position, not
    /// by Level.
    /// </summary>
    public float Xp { get; set; }
    public string? Color { get; set; }
    public string Title { get; set; } = "";
    public string Trait { get; set; } = "";
}

public class TrainingXpSource
{
    /// <summary>
    /// Handler kind such as craft, dialogue or book; it decides which of Recipe, Item or Trigger is
    /// matched.
    /// </summary>
    public string Type { get; set; } = "";
    public string Training { get; set; } = "";
    public string? Recipe { get; set; }
    public string? Item { get; set; }
    public string? Trigger { get; set; }
    public float Xp { get; set; }
}
