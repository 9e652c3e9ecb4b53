using Misadex.Application.Security;

namespace Misadex.Application.People.ChangePreferences;

/// <summary>A person's preferences as they are to be.</summary>
/// <param name="Person">Whose.</param>
/// <param name="Language">The culture of the language; null for none.</param>
/// <param name="ColourMode">One of <see cref="ChangePreferences.ColourModes"/>; null for none.</param>
/// <param name="Whole">Whether both preferences are given, so that a null clears one; where not, a null leaves it as it
/// was.</param>
public sealed record ChangePreferencesInput(UserIdentity Person, string? Language, string? ColourMode, bool Whole);
