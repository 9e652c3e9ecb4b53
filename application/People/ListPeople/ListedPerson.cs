using Misadex.Application.Security;

namespace Misadex.Application.People.ListPeople;

/// <summary>One person in the list of people.</summary>
/// <param name="Person">Who.</param>
/// <param name="Deactivated">Whether they are deactivated.</param>
/// <param name="HoldsNothingShown">Whether they hold none of the declared profiles.</param>
/// <param name="LastSeen">When they were last seen; null where they never signed in.</param>
/// <param name="Profiles">The declared profiles they hold.</param>
public sealed record ListedPerson(KnownPerson Person, bool Deactivated, bool HoldsNothingShown, DateTimeOffset? LastSeen,
    IReadOnlyList<AccessProfile> Profiles);
