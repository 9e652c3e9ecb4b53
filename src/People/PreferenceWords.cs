using Misadex.Web.Components.Localization;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.People;

/// <summary>
/// A person's own preferences, in the account's own words: the language a culture is offered in, and the colours
/// a person works by.
/// </summary>
internal static class PreferenceWords
{
    /// <summary>A culture's own name, in that culture; the culture itself where the account offers no different name for it.</summary>
    internal static string Language(SupportedLanguages? languages, string culture) =>
        languages?.WithCulture(culture)?.NativeName ?? culture;

    /// <summary>The name of a <c>misadex.colour-mode</c> value, in the account's words; the value itself where it names none.</summary>
    internal static string ColourMode(IStringLocalizer<ComponentText> text, string mode) => mode switch
    {
        "light" => text["ColourMode.Light"],
        "dark" => text["ColourMode.Dark"],
        "system" => text["ColourMode.System"],
        _ => mode
    };
}
