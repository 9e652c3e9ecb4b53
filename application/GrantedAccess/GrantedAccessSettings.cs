namespace Misadex.Application.GrantedAccess;

/// <summary>How granting access is held back.</summary>
/// <param name="SupersMayGrantSuper">Whether those who hold <see cref="Security.AccessProfile.SuperAdmin"/> may grant it to
/// others; where not, only the bootstrap people (<see cref="GrantedAccessOptions.Bootstrap"/>) may.</param>
public sealed record GrantedAccessSettings(bool SupersMayGrantSuper);
