namespace Misadex.Web.Components.Localization;

/// <summary>Every interface language an organisation may offer, and which one an unknown reader starts in.</summary>
public sealed class SupportedLanguages
{
    /// <param name="all">Every language offered; the first is the default.</param>
    public SupportedLanguages(IReadOnlyList<InterfaceLanguage> all)
    {
        // The list is checked once here, so Default's All[0] can never throw. The list is kept as
        // given, not copied, so its order decides the default.
        All = Validated(all);
    }

    /// <summary>Every language in the choice.</summary>
    public IReadOnlyList<InterfaceLanguage> All { get; }

    /// <summary>The language a reader who has not chosen one gets; the first in the list.</summary>
    public InterfaceLanguage Default => All[0];

    /// <summary>The language with this culture, ignoring case, or <c>null</c> when none is offered.</summary>
    public InterfaceLanguage? WithCulture(string culture) =>
        All.FirstOrDefault(language => string.Equals(language.Culture, culture, StringComparison.OrdinalIgnoreCase));

    /// <summary>Refuses a list with no language in it, which is a settings error rather than a choice the selector can show.</summary>
    private static IReadOnlyList<InterfaceLanguage> Validated(IReadOnlyList<InterfaceLanguage> languages)
    {
        ArgumentNullException.ThrowIfNull(languages);

        // An empty list fails at construction, at start-up wiring, rather than when the first
        // reader asks for Default.
        if (languages.Count == 0)
            throw new ArgumentException(
                "An application supports at least one interface language.",
                nameof(languages));

        return languages;
    }
}
