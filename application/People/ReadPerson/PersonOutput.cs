namespace Misadex.Application.People.ReadPerson;

/// <summary>One person, as far as the reader may see and change them.</summary>
/// <param name="Person">Who.</param>
/// <param name="Deactivation">Their deactivation, while it stands.</param>
/// <param name="KeepsDeactivations">Whether people are deactivated here.</param>
/// <param name="MayDeactivate">Whether the reader may deactivate and activate them.</param>
/// <param name="IsReader">Whether they are the reader.</param>
/// <param name="KnowsSeen">Whether when they were first and last seen is told.</param>
/// <param name="FirstSeen">When they were first seen; null where they never signed in.</param>
/// <param name="LastSeen">When they were last seen; null where they never signed in.</param>
/// <param name="ShowsAccess">Whether the profiles they hold are told, in the areas the reader may grant in.</param>
/// <param name="Administration">What they hold in administration, where the reader administers access.</param>
/// <param name="Areas">What they hold in each area the reader may grant in.</param>
/// <param name="UnknownProfiles">The names of the profiles they hold that are declared no more.</param>
/// <param name="KeepsPreferences">Whether their preferences are kept here.</param>
/// <param name="MayChangePreferences">Whether the reader may change their preferences.</param>
/// <param name="Preferences">The preferences they chose; null where they chose none.</param>
public sealed record PersonOutput(
    KnownPerson Person,
    Deactivation? Deactivation,
    bool KeepsDeactivations,
    bool MayDeactivate,
    bool IsReader,
    bool KnowsSeen,
    DateTimeOffset? FirstSeen,
    DateTimeOffset? LastSeen,
    bool ShowsAccess,
    PersonArea? Administration,
    IReadOnlyList<PersonArea> Areas,
    IReadOnlyList<string> UnknownProfiles,
    bool KeepsPreferences,
    bool MayChangePreferences,
    PersonPreferences? Preferences);
