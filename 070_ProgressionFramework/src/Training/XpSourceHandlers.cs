/*
 * Matching rules for the three built-in XP source kinds; each handler returns false when the event
 * data is not a string or the source lacks the field it matches on.
 */
using System;
using System.Text.RegularExpressions;

namespace ProgressionFramework.Training;

internal sealed class CraftXpHandler : IXpSourceHandler
{
    public bool Matches(TrainingXpSource source, object? eventData)
    {
        if (eventData is not string outputCode) return false;
        if (source.Recipe == null) return false;

        if (source.Recipe.Contains('*'))
        {
            // Example: Recipe "game:plank-*" becomes "^game:plank-.*$", matching "game:plank-oak"
            // ignoring case; other regex characters stay literal.
            string escaped = "^" + Regex.Escape(source.Recipe).Replace(@"\*", ".*") + "$";
            return Regex.IsMatch(outputCode, escaped, RegexOptions.IgnoreCase);
        }
        // Without a star the whole code must match exactly, ignoring case.
        return source.Recipe.Equals(outputCode, StringComparison.OrdinalIgnoreCase);
    }
}

internal sealed class DialogueXpHandler : IXpSourceHandler
{
    public bool Matches(TrainingXpSource source, object? eventData)
    {
        if (eventData is not string triggerName) return false;
        return !string.IsNullOrEmpty(source.Trigger)
            && source.Trigger.Equals(triggerName, StringComparison.OrdinalIgnoreCase);
    }
}

internal sealed class BookXpHandler : IXpSourceHandler
{
    public bool Matches(TrainingXpSource source, object? eventData)
    {
        if (eventData is not string itemCode) return false;
        return !string.IsNullOrEmpty(source.Item)
            && source.Item.Equals(itemCode, StringComparison.OrdinalIgnoreCase);
    }
}
