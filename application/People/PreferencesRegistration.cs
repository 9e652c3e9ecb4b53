namespace Misadex.Application.People;

/// <summary>Registered where the host keeps people's preferences, so that they follow the person from browser to
/// browser.</summary>
public sealed class PreferencesRegistration;
