namespace Misadex.Application.People;

/// <summary>How a person wants the application: the language it speaks to them in and its colours.</summary>
/// <param name="Language">The culture of the language, such as "en"; null where the person chose none.</param>
/// <param name="ColourMode">One of <see cref="ChangePreferences.ChangePreferences.ColourModes"/>; null where the person
/// chose none.</param>
public sealed record PersonPreferences(string? Language, string? ColourMode);
