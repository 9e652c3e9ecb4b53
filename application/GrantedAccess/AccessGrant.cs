using Misadex.Application.Security;

namespace Misadex.Application.GrantedAccess;

/// <summary>A profile granted to a person.</summary>
/// <param name="Person">Who holds it.</param>
/// <param name="Profile">The profile's name.</param>
public sealed record AccessGrant(UserIdentity Person, string Profile);
