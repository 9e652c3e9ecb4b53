namespace Misadex.Application.GrantedAccess.ChangeGrantedAccessSettings;

/// <summary>The settings of granting as they are to be.</summary>
/// <param name="SupersMayGrantSuper">See <see cref="GrantedAccessSettings.SupersMayGrantSuper"/>.</param>
public sealed record ChangeGrantedAccessSettingsInput(bool SupersMayGrantSuper);
