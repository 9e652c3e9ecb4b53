using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Misadex.Web.Components.Shell;

/// <summary>
/// Reads the cookie of the navigation map's group positions the reader has opened by
/// hand.
/// </summary>
/// <remarks>
/// The value is a list of positions in map order, dots between them — absent until the
/// reader opens a group.
/// </remarks>
internal static class NavigationGroupsCookie
{
    /// <summary>The cookie's name, under the application's <c>misadex.</c> prefix.</summary>
    public const string Name = "misadex.navigation-groups";

    /// <summary>The value's separator.</summary>
    public const char Separator = '.';

    /// <summary>Reads this request's group positions, by map order.</summary>
    /// <param name="context">The request's context.</param>
    /// <returns>The group positions the cookie holds.</returns>
    public static IReadOnlySet<int> Read(HttpContext context)
        => Parse(context.Request.Cookies[Name]);

    /// <summary>
    /// Parses the cookie's value, tolerating anything a stray hand could have left in
    /// it: anything that is not an unsigned number, a negative one included, is skipped.
    /// </summary>
    /// <param name="value">The raw cookie value, or null.</param>
    /// <returns>The positions it holds.</returns>
    public static IReadOnlySet<int> Parse(string? value)
    {
        // A missing or empty cookie means no group has been opened by hand.
        if (string.IsNullOrEmpty(value))
        {
            return new HashSet<int>();
        }

        var opened = new HashSet<int>();

        // Empty pieces are skipped, so "1..3" and ".1.3." both yield 1 and 3.
        foreach (var word in value.Split(Separator, StringSplitOptions.RemoveEmptyEntries))
        {
            // NumberStyles.None accepts digits only. Signs, spaces and decimal points make
            // TryParse fail, and so does a number too large for an int. Each of these is skipped,
            // not thrown.
            if (int.TryParse(word, NumberStyles.None, CultureInfo.InvariantCulture, out var position))
            {
                // The set drops repeats, so "2.2" yields one position.
                opened.Add(position);
            }
        }

        return opened;
    }

    /// <summary>
    /// Writes positions in the form the client keeps: ascending, dot-separated.
    /// </summary>
    /// <param name="opened">The positions to write.</param>
    /// <returns>The value for the cookie, possibly empty.</returns>
    public static string Write(IEnumerable<int> opened)
        => string.Join(Separator, System.Linq.Enumerable.Order(opened)
               .Select(position => position.ToString(CultureInfo.InvariantCulture)));
}
