namespace Misadex.Application.People;

/// <summary>What the application keeps of one person.</summary>
/// <param name="Person">Who they are, by their latest sign-in.</param>
/// <param name="FirstSeen">When they were first seen; null where they never signed in.</param>
/// <param name="LastSeen">When they were last seen; null where they never signed in.</param>
/// <param name="Deactivation">Their deactivation, while it stands.</param>
/// <param name="Preferences">The preferences they chose; null where they chose none.</param>
internal sealed record PersonRecord(
    KnownPerson Person,
    DateTimeOffset? FirstSeen = null,
    DateTimeOffset? LastSeen = null,
    Deactivation? Deactivation = null,
    PersonPreferences? Preferences = null);
