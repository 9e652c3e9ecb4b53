using Microsoft.AspNetCore.Http;

namespace Misadex.Web.Components.Shell;

/// <summary>
///     The cookie carrying the chosen colour mode (light, dark, or the matching that follows
///     the operating system), and how its value of any kind is read.
/// </summary>
/// <remarks>
///     A request that cannot vouch for a value falls to the matching that follows the
///     operating system, which is also what an unreadable or out-of-range value yields. The
///     value is lower-case and reads case-insensitively.
/// </remarks>
public static class ColourModeCookie
{
    /// <summary>
    ///     The cookie that holds the chosen colour mode.
    /// </summary>
    public const string Name = "misadex.colour-mode";

    /// <summary>
    ///     How long a choice is remembered on a device.
    /// </summary>
    public static readonly TimeSpan Remembered = TimeSpan.FromDays(365);

    /// <summary>
    ///     The colour mode a request has chosen, or
    ///     <see cref="ColourModePreference.System" /> where there is no request, no cookie,
    ///     or its value is not recognised.
    /// </summary>
    public static ColourModePreference Read(HttpContext? context)
        => Read(context?.Request.Cookies[Name]);

    /// <summary>
    ///     The colour mode named by a cookie's value, falling to
    ///     <see cref="ColourModePreference.System" /> where the value is absent, unreadable,
    ///     or not one the vocabulary defines. An unreadable value could be written only by
    ///     hand or a tampering client, and then defaulting is the safe reading.
    /// </summary>
    public static ColourModePreference Read(string? value)
        => Enum.TryParse<ColourModePreference>(value, ignoreCase: true, out var preference)
            && Enum.IsDefined(preference)
            ? preference
            : ColourModePreference.System;

    /// <summary>
    ///     The cookie's value for a colour mode: its name, lower-cased.
    /// </summary>
    public static string ValueFor(ColourModePreference preference) => preference.ToString().ToLowerInvariant();

    /// <summary>
    ///     The value a document element's <c>data-colour-mode</c> attribute takes for a
    ///     preference alone, or nothing where the selection follows the operating system.
    /// </summary>
    public static string? AttributeFor(ColourModePreference preference) => preference switch
    {
        ColourModePreference.Light => "light",
        ColourModePreference.Dark => "dark",
        _ => null
    };
}
