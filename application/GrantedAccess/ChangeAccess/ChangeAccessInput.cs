using Misadex.Application.Security;

namespace Misadex.Application.GrantedAccess.ChangeAccess;

/// <summary>Profiles to grant a person, and profiles to take away, in one change.</summary>
/// <param name="Person">Whose access changes.</param>
/// <param name="Name">Their name, by which a person not known yet becomes known; null where they are known.</param>
/// <param name="Grant">The names of the profiles to grant.</param>
/// <param name="Revoke">The names of the profiles to take away.</param>
public sealed record ChangeAccessInput(UserIdentity Person, string? Name, IReadOnlyCollection<string> Grant, IReadOnlyCollection<string> Revoke);
