using Misadex.Application.Security;

namespace Misadex.Application.People;

/// <summary>That a person was deactivated: while it stands, the access granted to them counts for nothing.</summary>
/// <param name="DeactivatedAt">When.</param>
/// <param name="DeactivatedBy">By whom; null where nobody was signed in.</param>
/// <param name="DeactivatedByName">Their name, as it was known then.</param>
public sealed record Deactivation(DateTimeOffset DeactivatedAt, UserIdentity? DeactivatedBy, string? DeactivatedByName);
