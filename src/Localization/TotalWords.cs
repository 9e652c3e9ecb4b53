using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Localization;

/// <summary>The two phrasings a row count can have (DESIGN.md sections 20.6 and 28.6).</summary>
/// <remarks>
/// A count of one is a different string rather than "1" dropped into a sentence built around 2, so a language
/// can phrase the singular its own way.
/// </remarks>
public static class TotalWords
{
    /// <summary><c>Showing 1 of 1 rows</c> beside the lists a person has made.</summary>
    public static string TotalOfRowsShown(this IStringLocalizer<ComponentText> text, int rows)
    {
        ArgumentNullException.ThrowIfNull(text);

        // Only exactly 1 takes the singular resource. A count of 0, or a negative one, uses the
        // plural. The count is passed as a format argument, so "Total.OfRowsShown" with 5 fills
        // its placeholder with 5.
        return text[rows == 1 ? "Total.OfOneRowShown" : "Total.OfRowsShown", rows];
    }

    /// <summary>The same sentence without the "Showing": the whole list, rather than the part of it shown.</summary>
    public static string TotalOfAllRows(this IStringLocalizer<ComponentText> text, int rows)
    {
        ArgumentNullException.ThrowIfNull(text);

        // The key is chosen by the same rule as TotalOfRowsShown, so the two sentences agree on
        // which counts read as singular.
        return text[rows == 1 ? "Total.OfOneRow" : "Total.OfAllRows", rows];
    }
}
