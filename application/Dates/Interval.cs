namespace Misadex.Application.Dates;

/// <summary>
/// How a range is typed and written as one text: two ends joined by a dash, "9:00 – 17:00". Either end may be left out
/// for a range open on that side, "5 –"; one value on its own is a range whose two ends are that value.
/// </summary>
/// <remarks>
/// A dash (–, —), or "..", joins the ends wherever it stands. A hyphen does where a space stands beside it, or where it is
/// the text's only hyphen past the first character: so "-5 - -2" and "9-17" read, while "2025-05-01" stays one end.
/// </remarks>
public static class Interval
{
    /// <summary>The text a range is written with between its ends.</summary>
    private const string Joint = " – ";

    private static readonly string[] Joints = ["–", "—", ".."];

    /// <summary>The two ends of a typed range, each trimmed, and null where blank.</summary>
    public static (string? Start, string? End) Split(string? text)
    {
        string typed = text?.Trim() ?? "";
        if (typed.Length == 0)
        {
            return (null, null);
        }

        foreach (string joint in Joints)
        {
            int at = typed.IndexOf(joint, StringComparison.Ordinal);
            if (at >= 0)
            {
                return Ends(typed[..at], typed[(at + joint.Length)..]);
            }
        }

        // A hyphen with a space beside it joins; one at the start without a space is the first end's sign.
        for (int at = 0; at < typed.Length; at++)
        {
            if (typed[at] == '-' && (at > 0 && char.IsWhiteSpace(typed[at - 1]) || at + 1 < typed.Length && char.IsWhiteSpace(typed[at + 1])))
            {
                return Ends(typed[..at], typed[(at + 1)..]);
            }
        }

        // A bare hyphen joins only where it is the one hyphen that is neither the first character nor the sign after another.
        int[] bare = [.. Enumerable.Range(1, typed.Length - 1).Where(at => typed[at] == '-' && typed[at - 1] != '-')];
        if (bare.Length == 1)
        {
            return Ends(typed[..bare[0]], typed[(bare[0] + 1)..]);
        }

        return (typed, typed);
    }

    /// <summary>
    /// The two ends of a typed range, each read by <paramref name="read"/>, and null where left out; null where the text
    /// holds no range, or an end that does not read.
    /// </summary>
    internal static (T? Start, T? End)? Read<T>(string? text, Func<string, T?> read)
        where T : struct
    {
        var (start, end) = Split(text);
        if (start is null && end is null)
        {
            return null;
        }
        T? first = null, last = null;
        if (start is not null && (first = read(start)) is null)
        {
            return null;
        }
        if (end is not null && (last = read(end)) is null)
        {
            return null;
        }
        return (first, last);
    }

    /// <summary>Whether the text holds no range at all.</summary>
    public static bool IsEmpty(string? text) => string.IsNullOrWhiteSpace(text);

    /// <summary>The two ends written as one text, a missing end left blank; empty where both are missing.</summary>
    public static string Written(string? start, string? end) =>
        start is null && end is null ? "" : ((start ?? "") + Joint + (end ?? "")).Trim();

    private static (string? Start, string? End) Ends(string start, string end) =>
        (Blank(start.Trim()), Blank(end.Trim()));

    private static string? Blank(string end) => end.Length == 0 ? null : end;
}
