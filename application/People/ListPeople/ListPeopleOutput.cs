namespace Misadex.Application.People.ListPeople;

/// <summary>The people the application knows.</summary>
/// <param name="People">Everybody, deactivated people included, by name.</param>
/// <param name="ShowsAccess">Whether the profiles people hold are told.</param>
/// <param name="KnowsLastSeen">Whether when people were last seen is told.</param>
/// <param name="KeepsDeactivations">Whether people are deactivated here.</param>
/// <param name="Areas">The host's areas, in the order declared.</param>
public sealed record ListPeopleOutput(
    IReadOnlyList<ListedPerson> People,
    bool ShowsAccess,
    bool KnowsLastSeen,
    bool KeepsDeactivations,
    IReadOnlyList<ListedArea> Areas);
