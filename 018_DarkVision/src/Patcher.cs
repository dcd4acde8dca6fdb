using System;
using System.Text.RegularExpressions;

namespace DarkVision;

internal static class Patcher
{
    public static string Apply(string code, PatchDef patch)
        => patch.Match == MatchMode.Literal ? ApplyLiteral(code, patch) : ApplyRegex(code, patch);

    private static string ApplyLiteral(string code, PatchDef patch)
    {
        int count = 0;
        int searchStart = 0;

        while (true)
        {
            // Ordinal comparison so shader text is matched byte-for-byte regardless of culture.
            int idx = code.IndexOf(patch.Pattern, searchStart, StringComparison.Ordinal);
            if (idx < 0) break;
            count++;

            string replacement = BuildReplacement(patch.Pattern, patch.Content, patch.Op);
            code = code[..idx] + replacement + code[(idx + patch.Pattern.Length)..];
            // Searching resumes after the inserted text, so content that itself contains the
            // pattern is not matched again. Example: pattern "a", insert_after "a", code "a" gives
            // "a\na" with count 1.
            searchStart = idx + replacement.Length;
        }

        CheckMatchCount(patch, count);
        return code;
    }

    private static string ApplyRegex(string code, PatchDef patch)
    {
        int matchCount = 0;
        // Every match is rewritten before the count is checked, so the expect count never limits
        // how many are changed.
        string result = Regex.Replace(code, patch.Pattern, m =>
        {
            matchCount++;
            return BuildReplacement(m.Value, patch.Content, patch.Op);
        }, patch.Flags);

        CheckMatchCount(patch, matchCount);
        return result;
    }

    private static string BuildReplacement(string matched, string content, PatchOp op) => op switch
    {
        PatchOp.InsertAfter => matched + "\n" + content,
        PatchOp.InsertBefore => content + "\n" + matched,
        PatchOp.Replace => content,
        _ => matched,
    };

    private static void CheckMatchCount(PatchDef patch, int count)
    {
        // A mismatch throws after the text is built, so the caller decides whether the partial
        // result is kept.
        if (count != patch.Expect)
            throw new Exception($"Patch '{patch.Name}': expected {patch.Expect} match(es), got {count}");
    }
}
