/*
 * Implements a chat command that shows or changes live config values through reflection. The one
 * text argument is split on spaces into a category, a dotted property path and a value. The
 * category is matched by name against the public properties of the WatershedsConfigAccess
 * instance, and the path is walked through nested objects. The value is parsed in invariant
 * culture and written with SetValue. One word lists the category's settable properties, two words
 * show the current value, and three or more words set it. Only the in-memory objects change;
 * nothing here writes the JSON files.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Vintagestory.API.Common;
using Watersheds.Config;

namespace Watersheds.Commands;

public class ConfigOverrideCommands
{
    /// <summary>
    /// Display text only, used in the usage and unknown-category messages. The real category match
    /// is made by reflection in FindCategoryProperty, so a name is accepted only when the access
    /// class has a property with that name.
    /// </summary>
    private static readonly string[] CategoryNames = new[]
    {
        "TerrainAnalysis", "FlowSimulation", "StreamGeneration", "StreamPathing",
        "StreamMapping", "StreamNoise", "Meandering", "Braided", "StreamDimensions",
        "StreambedFeatures", "StreamWater", "StreambankVegetation", "StreambedDecoration",
        "StreamSound", "RiversCompatibility", "TerrainErosion"
    };

    /// <summary>
    /// Full "Category.Path" keys that can be shown but not set. They are checked only in set mode,
    /// after the path has resolved. The set compares case-insensitively, so any casing of the typed
    /// path still matches.
    /// </summary>
    private static readonly HashSet<string> ProtectedConfigs = new(StringComparer.OrdinalIgnoreCase)
    {
        "FlowSimulation.FlowStageIterationsPerChunk",
        "FlowSimulation.PressureTowardsDrainRadiusInChunks",
        "StreamGeneration.MaxStreamLength",
        "StreamGeneration.StreamTerrainInfluenceRadius",
        "StreamPathing.StreamConflictChainDepth"
    };

    /// <summary>
    /// Types must match exactly, so a nullable int, long, enum, string or list is neither listed
    /// nor settable. Any other class-typed property is treated as a container and searched
    /// recursively.
    /// </summary>
    private static readonly HashSet<Type> SupportedTypes = new()
    {
        typeof(int), typeof(float), typeof(double), typeof(bool), typeof(float[])
    };

    /// <summary>
    /// Each rejection returns an Error result, while usage, listing, showing and setting return
    /// Success. Checks run in a fixed order: category, path, setter, type, then the protected
    /// check. The protected check runs only when a value was given.
    /// </summary>
    public TextCommandResult CmdTestConfigChange(TextCommandCallingArgs args)
    {
        if (args.Parsers[0].IsMissing)
            return ShowUsage();

        // The argument is taken as one free-text string and split here. Dropping empty entries
        // collapses repeated spaces, so "A  B   1" still gives three parts.
        string rawInput = ((string)args[0]).Trim();
        string[] parts = rawInput.Split(' ', StringSplitOptions.RemoveEmptyEntries);

        string categoryName = parts[0];

        // Checked before any reflection, because every category object is read from this instance.
        var accessInstance = WatershedsConfigAccess.InstanceOrNull;
        if (accessInstance == null)
            return TextCommandResult.Error("Config not initialised yet.");

        // Find category property
        PropertyInfo categoryProp = FindCategoryProperty(categoryName);
        if (categoryProp == null)
            return TextCommandResult.Error($"Unknown category '{categoryName}'. Valid categories: {string.Join(", ", CategoryNames)}");

        object categoryObj = categoryProp.GetValue(accessInstance);
        if (categoryObj == null)
            return TextCommandResult.Error($"Category '{categoryName}' has no config object.");

        // List mode: show available properties
        if (parts.Length < 2)
            return ListProperties(categoryProp.Name, categoryObj);

        string propPath = parts[1];

        // Navigate dotted path to find target object and property
        if (!TryNavigatePropertyPath(categoryObj, propPath, out object targetObj, out PropertyInfo targetProp, out string navError))
            return TextCommandResult.Error($"Unknown property '{propPath}' in {categoryProp.Name}. {navError}");

        // Only the final property needs a public setter; intermediate segments are only read.
        if (targetProp.GetSetMethod() == null)
            return TextCommandResult.Error($"Property '{propPath}' is read-only.");

        if (!SupportedTypes.Contains(targetProp.PropertyType))
            return TextCommandResult.Error($"Property '{propPath}' has unsupported type '{targetProp.PropertyType.Name}'.");

        // Show current value mode
        object currentValue = targetProp.GetValue(targetObj);
        if (parts.Length < 3)
        {
            string typeLabel = GetTypeLabel(targetProp.PropertyType);
            string formattedValue = FormatValue(currentValue);
            return TextCommandResult.Success($"{propPath} is currently {formattedValue} ({typeLabel})");
        }

        // Combines the reflected category name with the path as typed. The case-insensitive set
        // means casing does not matter for the match.
        string fullPath = $"{categoryProp.Name}.{propPath}";
        if (ProtectedConfigs.Contains(fullPath))
            return TextCommandResult.Error($"'{propPath}' can't be changed at runtime for a world that's already been created" +
                $" without corrupting the watershed model. Change it in the config file and start a new world instead.");

        // Everything after the path is rejoined with single spaces. For example, a float[] typed
        // as "1.0, 2.5" arrives as the parts "1.0," and "2.5", is rebuilt to "1.0, 2.5", and
        // TryParseValue then trims each entry.
        string valueString = string.Join(" ", parts.Skip(2));
        if (!TryParseValue(valueString, targetProp.PropertyType, out object parsedValue, out string parseError))
            return TextCommandResult.Error($"Cannot parse '{valueString}' as {GetTypeLabel(targetProp.PropertyType)}. Expected: {parseError}");

        // Writes directly onto the parent object returned by the navigation. No file is saved,
        // which is why the message warns about a restart.
        targetProp.SetValue(targetObj, parsedValue);

        string oldFormatted = FormatValue(currentValue);
        string newFormatted = FormatValue(parsedValue);
        return TextCommandResult.Success(
            $"{propPath} is set to {newFormatted}, Previous: {oldFormatted}. " +
            $"This setting will reset to the config file values on next restart. Regenerate some chunks with \"/wgen regen\" to see your changes."
            );
    }

    /// <summary>
    /// Returned as Success, not Error, when the argument is missing.
    /// </summary>
    private static TextCommandResult ShowUsage()
    {
        return TextCommandResult.Success(
            $"Usage: testconfigchange [Category] [PropertyPath] [Value]\n" +
            $"Categories: {string.Join(", ", CategoryNames)}");
    }

    /// <summary>
    /// Compares public instance property names of WatershedsConfigAccess case-insensitively and
    /// returns the first match. Returns null when nothing matches, and the caller reports that with
    /// the CategoryNames list.
    /// </summary>
    private static PropertyInfo FindCategoryProperty(string categoryName)
    {
        var accessType = typeof(WatershedsConfigAccess);
        var properties = accessType.GetProperties(BindingFlags.Public | BindingFlags.Instance);
        return properties.FirstOrDefault(p => p.Name.Equals(categoryName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Navigates a dotted property path through nested objects.
    /// Returns the parent object of the final property, plus the PropertyInfo of the final property.
    /// </summary>
    private static bool TryNavigatePropertyPath(object rootObj, string path, out object targetObj, out PropertyInfo targetProp, out string errorMessage)
    {
        // Example: for path "A.B" on category object C, A is looked up on C and its value read,
        // then B is looked up on that value's runtime type, and the result is (value of A,
        // PropertyInfo of B).
        string[] segments = path.Split('.');
        object current = rootObj;
        Type currentType = rootObj.GetType();

        for (int i = 0; i < segments.Length; i++)
        {
            // IgnoreCase lets users type any casing; the returned PropertyInfo carries the real
            // name.
            PropertyInfo prop = currentType.GetProperty(segments[i], BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (prop == null)
            {
                // Lists supported-type paths below the level that failed, with names relative to
                // that level. A miss on the second segment therefore suggests names inside the
                // first.
                List<string> validProps = GetSettablePropertyNames(currentType, "");
                errorMessage = $"Valid properties: {string.Join(", ", validProps)}";
                targetObj = null;
                targetProp = null;
                return false;
            }

            if (i < segments.Length - 1)
            {
                // Intermediate segment — must be a nested class
                object child = prop.GetValue(current);
                if (child == null)
                {
                    errorMessage = $"Intermediate property '{segments[i]}' is null.";
                    targetObj = null;
                    targetProp = null;
                    return false;
                }
                current = child;
                currentType = child.GetType();
            }
            else
            {
                // The last property is not read here. Its parent is returned so the caller can
                // both get and set it.
                targetObj = current;
                targetProp = prop;
                errorMessage = null;
                return true;
            }
        }

        targetObj = null;
        targetProp = null;
        errorMessage = "Empty property path.";
        return false;
    }

    /// <summary>
    /// Works in two passes. A type-only walk decides the "no settable properties" message, then an
    /// instance walk builds the listing. The second pass skips null nested objects, so it can list
    /// fewer entries than the first counted.
    /// </summary>
    private static TextCommandResult ListProperties(string categoryName, object categoryObj)
    {
        var entries = GetSettablePropertyNames(categoryObj.GetType(), "");
        if (entries.Count == 0)
            return TextCommandResult.Success($"{categoryName} has no settable properties.");

        // Recursively collect all settable property paths with types
        var allEntries = new List<string>();
        CollectPropertyEntries(categoryObj, categoryObj.GetType(), "", allEntries);

        var sb = new StringBuilder();
        sb.AppendLine($"Settable properties for {categoryName}:");
        foreach (string entry in allEntries)
            sb.AppendLine($"  {entry}");

        return TextCommandResult.Success(sb.ToString().TrimEnd());
    }

    /// <summary>Returns flat list of property names for error messages (no types or descriptions).</summary>
    private static List<string> GetSettablePropertyNames(Type type, string prefix)
    {
        var result = new List<string>();
        foreach (PropertyInfo prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            // Only properties with a public setter count, nested containers included, so a
            // read-only nested object is not searched.
            if (prop.GetSetMethod() == null) continue;

            string path = string.IsNullOrEmpty(prefix) ? prop.Name : $"{prefix}.{prop.Name}";

            if (SupportedTypes.Contains(prop.PropertyType))
            {
                result.Add(path);
            }
            else if (prop.PropertyType != typeof(string) && prop.PropertyType.IsClass)
            {
                // Recursion uses the declared type and needs no instance. Names are listed even
                // where the nested object would be null.
                result.AddRange(GetSettablePropertyNames(prop.PropertyType, path));
            }
        }
        return result;
    }

    /// <summary>Collects flat entries with types for the /testconfigchange listing command.</summary>
    private static void CollectPropertyEntries(object obj, Type type, string prefix, List<string> entries)
    {
        // Walks the live instances and gives each entry its type label, for example "X.Y (float)".
        foreach (PropertyInfo prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            if (prop.GetSetMethod() == null) continue;

            string path = string.IsNullOrEmpty(prefix) ? prop.Name : $"{prefix}.{prop.Name}";

            if (SupportedTypes.Contains(prop.PropertyType))
            {
                string typeLabel = GetTypeLabel(prop.PropertyType);
                entries.Add($"{path} ({typeLabel})");
            }
            else if (prop.PropertyType != typeof(string) && prop.PropertyType.IsClass)
            {
                object nested = prop.GetValue(obj);
                // A null nested object adds no entries.
                if (nested != null)
                    CollectPropertyEntries(nested, prop.PropertyType, path, entries);
            }
        }
    }

    /// <summary>
    /// Every branch parses in invariant culture, so "." is always the decimal separator. On
    /// failure, result stays null and errorHint holds the expected format for the caller's message.
    /// </summary>
    private static bool TryParseValue(string input, Type targetType, out object result, out string errorHint)
    {
        result = null;
        errorHint = null;

        if (targetType == typeof(int))
        {
            // NumberStyles.Integer allows surrounding whitespace and a leading sign but no
            // decimals or group separators, so "12" parses and "12.0" fails.
            if (int.TryParse(input, NumberStyles.Integer, CultureInfo.InvariantCulture, out int intVal))
            {
                result = intVal;
                return true;
            }
            errorHint = "an integer number (e.g. 12)";
            return false;
        }

        if (targetType == typeof(float))
        {
            // NumberStyles.Float accepts a sign, a decimal point and an exponent, such as "1.5" or
            // "2e-3". "1,5" fails because group separators are not allowed.
            if (float.TryParse(input, NumberStyles.Float, CultureInfo.InvariantCulture, out float floatVal))
            {
                result = floatVal;
                return true;
            }
            errorHint = "a decimal number (e.g. 1.5)";
            return false;
        }

        if (targetType == typeof(double))
        {
            if (double.TryParse(input, NumberStyles.Float, CultureInfo.InvariantCulture, out double doubleVal))
            {
                result = doubleVal;
                return true;
            }
            errorHint = "a decimal number (e.g. 1.5)";
            return false;
        }

        if (targetType == typeof(bool))
        {
            // bool.TryParse accepts "true" or "false" in any casing.
            if (bool.TryParse(input, out bool boolVal))
            {
                result = boolVal;
                return true;
            }
            errorHint = "true or false";
            return false;
        }

        if (targetType == typeof(float[]))
        {
            // Entries are trimmed but empty ones are kept, so "1,,2" fails on the empty middle
            // entry. The new array's length is the entry count, whatever the old length was: "1.0,
            // 2.5" gives {1.0f, 2.5f}.
            string[] values = input.Split(',', StringSplitOptions.TrimEntries);
            float[] arr = new float[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                // Parses straight into the array slot; if any entry fails, the partly filled array
                // is discarded.
                if (!float.TryParse(values[i], NumberStyles.Float, CultureInfo.InvariantCulture, out arr[i]))
                {
                    errorHint = "comma-separated decimal numbers (e.g. 1.0,2.5,3.0)";
                    return false;
                }
            }
            result = arr;
            return true;
        }

        errorHint = $"unsupported type {targetType.Name}";
        return false;
    }

    /// <summary>
    /// Uses C# keyword names for the supported types, so float shows as "float" rather than the CLR
    /// name "Single". Other types fall back to the CLR type name.
    /// </summary>
    private static string GetTypeLabel(Type type)
    {
        if (type == typeof(int)) return "int";
        if (type == typeof(float)) return "float";
        if (type == typeof(double)) return "double";
        if (type == typeof(bool)) return "bool";
        if (type == typeof(float[])) return "float[]";
        return type.Name;
    }

    /// <summary>Formats a config value in invariant culture (always use "." as seperation for all decimal numbers).</summary>
    private static string FormatValue(object value)
    {
        // Float, double and float[] are printed in invariant culture, so a shown value can be
        // typed back into the command. float[] is joined with plain commas to match the parser.
        // int and bool use ToString; bool prints "True" or "False", which bool.TryParse also
        // accepts.
        if (value is float[] arr)
            return string.Join(",", arr.Select(f => f.ToString(CultureInfo.InvariantCulture)));

        if (value is float floatVal)
            return floatVal.ToString(CultureInfo.InvariantCulture);

        if (value is double doubleVal)
            return doubleVal.ToString(CultureInfo.InvariantCulture);

        return value?.ToString() ?? "null";
    }
}
