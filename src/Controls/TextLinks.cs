/*
 * Splits plain text into lines made of plain and link pieces, and separately lists each link with
 * its character offset in the text. Pieces scans one line using finders built from the caller's
 * rules, followed by a web-address pattern and a mail-address pattern. For each scan position,
 * Earliest picks the match that starts first. Only an href that LinkAddress.IsSafe accepts becomes
 * a link. Web matches are cut back by TrimmedAddress so that trailing sentence punctuation stays
 * plain text.
 */
using System.Text.RegularExpressions;

using Misadex.Application.FormattedText;

namespace Misadex.Web.Components.Controls;

/// <summary>
/// One run of a line; Href is null for plain text, and Words is null whenever the rule gave blank
/// or no words.
/// </summary>
internal sealed record TextPiece(string Text, string? Href = null, bool OpensInNewTab = false, string? Words = null);

internal static partial class TextLinks
{
    internal static IReadOnlyList<TextLine> Lines(string? text,
        IReadOnlyList<TextLinkRule>? rules)
    {
        if (string.IsNullOrEmpty(text))
            return [];

        // ReplaceLineEndings makes "\r\n" and "\r" split like "\n"; a null rule list leaves only
        // the built-in web and mail finders.
        return [.. text.ReplaceLineEndings("\n").Split('\n')
            .Select(line => new TextLine(Pieces(line, rules ?? []), IsQuoted(line)))];
    }

    internal static IReadOnlyList<TextLink> Links(string? text,
        IReadOnlyList<TextLinkRule>? rules)
    {
        List<TextLink> links = [];

        // Offsets count into the given text itself, so each line's start is the sum of earlier
        // line lengths plus one per removed "\n".
        int lineStart = 0;

        foreach (string line in (text ?? string.Empty).Split('\n'))
        {
            int pieceStart = lineStart;

            foreach (TextPiece piece in Pieces(line, rules ?? []))
            {
                if (piece.Href is not null)
                    links.Add(new(
                        pieceStart,
                        piece.Text.Length,
                        piece.Href,
                        piece.Words,
                        piece.OpensInNewTab));

                pieceStart += piece.Text.Length;
            }

            lineStart += line.Length + 1;
        }

        return links;
    }

    private static bool IsQuoted(string line)
        => line.TrimStart().StartsWith('>');

    private static List<TextPiece> Pieces(string line, IReadOnlyList<TextLinkRule> rules)
    {
        List<TextPiece> pieces = [];

        // Finder order decides ties on start index: caller rules win over web addresses, and web
        // addresses win over mail addresses.
        List<Finder> finders = [.. rules
            .Select(rule => new Finder(rule.Pattern, match => rule.Href(match),
                rule.OpensInNewTab, false, rule.Words))
            .Append(new(WebAddress(), WebHref, true, true, null))
            .Append(new(MailAddress(), match => $"mailto:{match.Value}", false, false, null))];

        int position = 0;
        int previousEnd = 0;

        while (position < line.Length)
        {
            if (Earliest(finders, line, position) is not { } current)
                break;

            (Finder finder, Match match, int matchLength) = current;

            // An empty match, or a web match trimmed down to nothing, cannot become a link.
            string? href = matchLength is 0 ? null : finder.Href(match);

            // Only a safe address may become a link; an unusable one stays
            // text, exactly as it was written.
            if (href is not null && LinkAddress.IsSafe(href))
            {
                // Text between the previous link and this one, including any rejected matches,
                // becomes a single plain piece.
                if (match.Index > previousEnd)
                    pieces.Add(new(line[previousEnd..match.Index]));

                string? words = finder.Words?.Invoke(match);

                pieces.Add(new(
                    line.Substring(match.Index, matchLength),
                    href,
                    finder.OpensInNewTab,
                    string.IsNullOrWhiteSpace(words) ? null : words));
                previousEnd = match.Index + matchLength;
            }

            // Advancing at least one character keeps an empty or rejected match from being found
            // again at the same spot forever.
            position = match.Index + Math.Max(matchLength, 1);
        }

        // An empty line still yields one empty plain piece, so every line has at least one piece.
        if (previousEnd < line.Length || pieces.Count is 0)
            pieces.Add(new(line[previousEnd..]));

        return pieces;
    }

    private static (Finder Finder, Match Match, int MatchLength)? Earliest(
        List<Finder> finders, string line, int position)
    {
        (Finder Finder, Match Match, int MatchLength)? earliest = null;

        foreach (Finder finder in finders)
        {
            Match match = finder.Pattern.Match(line, position);

            if (!match.Success)
                continue;

            // Only a strictly earlier start replaces the current pick, which keeps the earlier
            // finder on a tie.
            if (earliest is { } current && match.Index >= current.Match.Index)
                continue;

            // A web address stops where sentence punctuation begins, so a full
            // stop or a comma after one is not taken for part of the link.
            int matchLength = finder.EndsBeforePunctuation
                ? TrimmedAddress(match.Value).Length
                : match.Length;

            earliest = (finder, match, matchLength);
        }

        return earliest;
    }

    private static string? WebHref(Match match)
    {
        string address = TrimmedAddress(match.Value);

        return address.Length is 0 ? null : address;
    }

    private static string TrimmedAddress(string address)
    {
        int end = address.Length;

        while (end > 0 && ShouldTrim(address, end))
            end--;

        string trimmed = address[..end];

        // A bare scheme with nothing after it is no address at all.
        return trimmed.EndsWith("://", StringComparison.Ordinal) ? string.Empty : trimmed;
    }

    /// <summary>Whether the character just before end is sentence punctuation not part of the address.</summary>
    private static bool ShouldTrim(string text, int end)
    {
        switch (text[end - 1])
        {
            case '.' or ',' or ';' or ':' or '!' or '?' or '"' or '\'':
                return true;

            // A closing bracket with no matching opening one before it is
            // punctuation or surroundings, not part of the address.
            case ')':
                // Counts only the characters before end, so a ')' that closes a '(' inside the
                // address is kept.
                return Occurrences(text, end, '(') < Occurrences(text, end, ')');
            case ']':
                return Occurrences(text, end, '[') < Occurrences(text, end, ']');
            case '}':
                return Occurrences(text, end, '{') < Occurrences(text, end, '}');
        }

        return false;
    }

    private static int Occurrences(string text, int end, char character)
        =>
            text.AsSpan(0, end).Count(character);

    /// <summary>
    /// Both patterns carry a one-second timeout, after which matching throws
    /// RegexMatchTimeoutException.
    /// </summary>
    [GeneratedRegex(@"\bhttps?://[^\s<>""'`]+", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, 1000)]
    private static partial Regex WebAddress();

    /// <summary>
    /// The lookbehind stops a match from starting partway through a longer local part or a word.
    /// </summary>
    [GeneratedRegex(@"(?<![\w.%+-])[A-Za-z0-9._%+-]+@[A-Za-z0-9-]+(?:\.[A-Za-z0-9-]+)*\.[A-Za-z]{2,}\b", RegexOptions.CultureInvariant, 1000)]
    private static partial Regex MailAddress();

    private sealed record Finder(
        Regex Pattern,
        Func<Match, string?> Href,
        bool OpensInNewTab,
        bool EndsBeforePunctuation,
        Func<Match, string?>? Words);
}
