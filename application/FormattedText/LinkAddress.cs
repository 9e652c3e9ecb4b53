using System.Text.RegularExpressions;

namespace Misadex.Application.FormattedText;

/// <summary>Which addresses a link may lead to.</summary>
public static partial class LinkAddress
{
    /// <summary>The schemes a link may use: the web's and mail's.</summary>
    internal static IReadOnlyList<string> Schemes { get; } = ["http", "https", "mailto"];

    /// <summary>
    /// Whether a link may lead to <paramref name="address"/>: a web or mail address, or one within this application; never a
    /// script, data or any other scheme, and nothing with spaces or control characters in it.
    /// </summary>
    public static bool IsSafe(string address)
    {
        if (string.IsNullOrWhiteSpace(address) || address.Any(letter => char.IsWhiteSpace(letter) || char.IsControl(letter)))
        {
            return false;
        }
        return Scheme().Match(address) is not { Success: true } scheme
            || Schemes.Contains(scheme.Groups["name"].Value, StringComparer.OrdinalIgnoreCase);
    }

    [GeneratedRegex(@"^(?<name>[A-Za-z][A-Za-z0-9+.-]*):")]
    private static partial Regex Scheme();
}
