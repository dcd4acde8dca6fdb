using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Vintagestory.API.Client;

namespace DarkVision;

/// <summary>
/// One parsed patch file; Target names a shader file exactly, TargetContains matches by substring
/// of its code, and at least one of them is required.
/// </summary>
internal class PatchFile
{
    public string Target;
    public string? TargetContains;
    public EnumShaderType? TargetType;
    public int Priority;
    public bool Atomic;
    public string SourcePath;
    public List<PatchDef> Patches = [];
}

internal static class PatchParser
{
    public static PatchFile Parse(string text, string sourcePath = "<unknown>")
    {
        PatchFile file = new() { Priority = 0, SourcePath = sourcePath };
        string[] lines = text.Split('\n');
        int i = 0;

        while (i < lines.Length)
        {
            string line = TrimLine(lines[i]);

            if (IsComment(line) || string.IsNullOrWhiteSpace(line))
            {
                i++;
                continue;
            }

            if (line.StartsWith("@@patch"))
                break;

            // @@target_contains is tested before @@target since both share the "@@target" start;
            // the trailing space in each prefix keeps them apart.
            if (line.StartsWith("@@target_contains ")) file.TargetContains = line["@@target_contains ".Length..].Trim();
            else if (line.StartsWith("@@target ")) file.Target = line["@@target ".Length..].Trim();
            else if ((line.StartsWith("@@target_type "))){
                var t = line["@@target_type ".Length..].Trim().ToLowerInvariant();
                // Any value other than "fragment", including a typo, becomes VertexShader.
                file.TargetType = t == "fragment" ? EnumShaderType.FragmentShader : EnumShaderType.VertexShader;
            }
            else if (line.StartsWith("@@priority "))
            {
                // A non-numeric priority leaves the value that TryParse writes on failure, which
                // is 0.
                int.TryParse(line["@@priority ".Length..].Trim(), out file.Priority);
            }
            else if (line == "@@atomic")
            {
                file.Atomic = true;
            }

            i++;
        }

        if (string.IsNullOrWhiteSpace(file.Target) && string.IsNullOrWhiteSpace(file.TargetContains))
            throw new Exception($"Patch file '{sourcePath}' is missing @@target or @@target_contains");

        while (i < lines.Length)
        {
            string line = TrimLine(lines[i]);

            if (IsComment(line) || string.IsNullOrWhiteSpace(line))
            {
                i++;
                continue;
            }

            // Lines between blocks that are not "@@patch name" are skipped without error.
            if (line.StartsWith("@@patch "))
            {
                string name = line["@@patch ".Length..].Trim();
                i++;
                file.Patches.Add(ParsePatchBlock(lines, ref i, name, sourcePath));
            }
            else
            {
                i++;
            }
        }

        return file;
    }

    private static PatchDef ParsePatchBlock(string[] lines, ref int i, string name, string sourcePath)
    {
        // Defaults: exactly one expected match and no regex flags.
        PatchDef def = new() { Name = name, Expect = 1, Flags = RegexOptions.None };
        bool hasOp = false;
        bool hasMatch = false;

        while (i < lines.Length)
        {
            string line = TrimLine(lines[i]);

            if (IsComment(line) || string.IsNullOrWhiteSpace(line))
            {
                i++;
                continue;
            }

            // Key/value lines end at @@pattern; a file that never reaches it falls through to the
            // op/match checks and an empty pattern.
            if (line == "@@pattern") { i++; break; }

            int col = line.IndexOf(':');
            if (col > 0)
            {
                string key = line[..col].Trim().ToLowerInvariant();
                // Values are lower-cased, so op, match and flags are case-insensitive.
                string val = line[(col + 1)..].Trim().ToLowerInvariant();

                switch (key)
                {
                    case "op":
                        def.Op = val switch
                        {
                            "insert_after" => PatchOp.InsertAfter,
                            "insert_before" => PatchOp.InsertBefore,
                            "replace" => PatchOp.Replace,
                            _ => throw new Exception($"Patch '{name}' ({sourcePath}): unknown op '{val}'"),
                        };
                        hasOp = true;
                        break;

                    case "match":
                        def.Match = val switch
                        {
                            "literal" => MatchMode.Literal,
                            "regex" => MatchMode.Regex,
                            _ => throw new Exception($"Patch '{name}' ({sourcePath}): unknown match mode '{val}'"),
                        };
                        hasMatch = true;
                        break;

                    case "flags":
                        // Unknown flag names are silently ignored.
                        foreach (string f in val.Split(','))
                        {
                            switch (f.Trim())
                            {
                                case "singleline": def.Flags |= RegexOptions.Singleline; break;
                                case "ignorecase": def.Flags |= RegexOptions.IgnoreCase; break;
                                case "multiline": def.Flags |= RegexOptions.Multiline; break;
                            }
                        }
                        break;

                    case "expect":
                        // A non-numeric expect resets to 1; zero or negative values are kept as
                        // written.
                        if (!int.TryParse(val, out def.Expect)) def.Expect = 1;
                        break;
                }
            }

            i++;
        }

        if (!hasOp) throw new Exception($"Patch '{name}' ({sourcePath}): missing 'op'");
        if (!hasMatch) throw new Exception($"Patch '{name}' ({sourcePath}): missing 'match'");

        var patternLines = new List<string>();
        while (i < lines.Length)
        {
            if (TrimLine(lines[i]) == "@@content") { i++; break; }
            // Pattern and content lines keep leading whitespace; only trailing spaces and CR are
            // trimmed, and comment lines are kept verbatim here.
            patternLines.Add(TrimLine(lines[i]));
            i++;
        }
        def.Pattern = TrimOuterBlankLines(patternLines);
        
        if (string.IsNullOrEmpty(def.Pattern))
            throw new Exception($"Patch '{name}' ({sourcePath}): @@pattern is empty");

        var contentLines = new List<string>();
        while (i < lines.Length)
        {
            if (TrimLine(lines[i]) == "@@end") { i++; break; }
            contentLines.Add(TrimLine(lines[i]));
            i++;
        }
        def.Content = TrimOuterBlankLines(contentLines);

        // Regex patterns are compiled once at parse time so a bad pattern fails the whole file
        // when it loads, not when a shader loads.
        if (def.Match == MatchMode.Regex)
        {
            try { _ = new Regex(def.Pattern, def.Flags); }
            catch (ArgumentException e)
            {
                throw new Exception($"Patch '{name}' ({sourcePath}): invalid regex pattern: {e.Message}");
            }
        }

        return def;
    }

    /// <summary>
    /// Strips CR so files with CRLF endings parse the same as LF files.
    /// </summary>
    private static string TrimLine(string line) => line.TrimEnd('\r', '\n', ' ');
    private static bool IsComment(string line) => line.StartsWith("#");
    private static string TrimOuterBlankLines(List<string> lines)
    {
        int start = 0, end = lines.Count - 1;
        while (start <= end && string.IsNullOrWhiteSpace(lines[start])) start++;
        while (end >= start && string.IsNullOrWhiteSpace(lines[end])) end--;
        // Returns an empty string when every line is blank, which the pattern check turns into an
        // error.
        return start > end ? string.Empty : string.Join("\n", lines.GetRange(start, end - start + 1));
    }
}
