namespace Misadex.Application.GrantedAccess.ListGrantedAccess;

/// <summary>The key of an area of the host, as its <see cref="GrantedAccessRegistration"/> declares it.</summary>
/// <param name="Value">The key.</param>
public sealed record AreaKey(string Value);
