using Misadex.Application.Security;

namespace Misadex.Application.GrantedAccess.ListGrantedAccess;

/// <summary>One person who holds access, with what they hold.</summary>
/// <param name="Person">Who.</param>
/// <param name="Name">Their name; null where they are not known.</param>
/// <param name="ChangedAt">When their access was last changed.</param>
/// <param name="ChangedBy">By whom.</param>
/// <param name="ChangedByName">Their name, as it was known then.</param>
/// <param name="Profiles">The declared profiles they hold.</param>
/// <param name="UnknownProfiles">The names of the profiles they hold that are declared no more.</param>
/// <param name="Deactivated">Whether they are deactivated, so that their access counts for nothing.</param>
public sealed record GrantedAccessEntry(
    UserIdentity Person,
    string? Name,
    DateTimeOffset ChangedAt,
    UserIdentity ChangedBy,
    string? ChangedByName,
    IReadOnlyList<AccessProfile> Profiles,
    IReadOnlyList<string> UnknownProfiles,
    bool Deactivated);
