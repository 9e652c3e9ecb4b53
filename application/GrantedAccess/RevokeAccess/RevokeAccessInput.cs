using Misadex.Application.Security;

namespace Misadex.Application.GrantedAccess.RevokeAccess;

/// <summary>A profile to take away from a person.</summary>
/// <param name="Person">Who holds it.</param>
/// <param name="Profile">The profile's name.</param>
public sealed record RevokeAccessInput(UserIdentity Person, string Profile);
