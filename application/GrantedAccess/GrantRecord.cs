using Misadex.Application.Security;

namespace Misadex.Application.GrantedAccess;

/// <summary>The profiles granted to one person, and who last changed them.</summary>
/// <param name="Profiles">The names of the profiles held, never empty.</param>
/// <param name="ChangedAt">When they were last changed.</param>
/// <param name="ChangedBy">By whom.</param>
/// <param name="ChangedByName">Their name, as it was known then.</param>
internal sealed record GrantRecord(IReadOnlySet<string> Profiles, DateTimeOffset ChangedAt, UserIdentity ChangedBy, string? ChangedByName);
