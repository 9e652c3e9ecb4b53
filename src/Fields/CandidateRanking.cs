using System.Globalization;

namespace Misadex.Web.Components.Fields;

/// <summary>Ranks a type-ahead field's candidates by how their words match what has been
/// typed.</summary>
internal static class CandidateRanking
{
    /// <summary>
    /// Case and accents are ignored, so typing "e" matches "É".
    /// </summary>
    private const System.Globalization.CompareOptions Loosely = System.Globalization.CompareOptions.IgnoreCase | System.Globalization.CompareOptions.IgnoreNonSpace;

    /// <summary>The candidate, or its first word, is what has been typed.</summary>
    public const int Exact = 0;

    /// <summary>The first word begins with what has been typed.</summary>
    public const int Beginning = 1;

    /// <summary>A later word begins with it.</summary>
    public const int WordBeginning = 2;

    /// <summary>Anything else.</summary>
    public const int Elsewhere = 3;

    /// <summary><see cref="Exact"/> through <see cref="Elsewhere"/> for how a candidate's words sit
    /// against what has been typed.</summary>
    public static int RankOf(string words, string typed)
    {
        // The current culture's comparer, so matching follows the user's language.
        var compareInfo = CultureInfo.CurrentCulture.CompareInfo;
        // Surrounding spaces on the candidate do not stop an exact match; the typed text is
        // compared as it is.
        if (compareInfo.Compare(words.Trim(), typed, Loosely) == 0)
        {
            return Exact;
        }

        var starts = WordStarts(words);
        // Compares only the first word's span with the whole of the typed text, so a first word
        // equal to what was typed ranks Exact too.
        if (starts.Count > 0 && compareInfo.Compare(words, starts[0].Start, starts[0].Length, typed, 0, typed.Length, Loosely) == 0)
        {
            return Exact;
        }

        for (var word = 0; word < starts.Count; word++)
        {
            // Each word is tested from its start to the end of the candidate, so typed text can
            // run on past one word into the next.
            if (compareInfo.IsPrefix(words.AsSpan(starts[word].Start), typed.AsSpan(), Loosely))
            {
                return word == 0 ? Beginning : WordBeginning;
            }
        }

        return Elsewhere;
    }

    private static List<(int Start, int Length)> WordStarts(string words)
    {
        var starts = new List<(int Start, int Length)>();
        var from = -1;
        // Runs one position past the end so that a word reaching the end of the text is still
        // closed and added.
        for (var i = 0; i <= words.Length; i++)
        {
            var inWord = i < words.Length && IsWordCharacter(words, i);
            if (inWord && from < 0)
            {
                from = i;
            }
            else if (!inWord && from >= 0)
            {
                starts.Add((from, i - from));
                from = -1;
            }
        }
        return starts;
    }

    /// <summary>A letter or a digit, and of the rest only what belongs to a letter.</summary>
    /// <remarks>Combining marks count as part of a word, so that words in a script whose vowels are
    /// written as marks (<c>SpacingCombiningMark</c> as well as <c>NonSpacingMark</c>) are not split
    /// at them.</remarks>
    private static bool IsWordCharacter(string words, int index)
        => char.IsLetterOrDigit(words, index) || CharUnicodeInfo.GetUnicodeCategory(words, index) is
            UnicodeCategory.NonSpacingMark or UnicodeCategory.SpacingCombiningMark;
}
