using Misadex.Application.Security;

namespace Misadex.Application.GrantedAccess.GrantAccess;

/// <summary>A profile to grant a person.</summary>
/// <param name="Person">Who is granted it.</param>
/// <param name="Name">Their name, by which a person not known yet becomes known.</param>
/// <param name="Profile">The profile's name.</param>
public sealed record GrantAccessInput(UserIdentity Person, string Name, string Profile);
