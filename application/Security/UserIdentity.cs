namespace Misadex.Application.Security;

/// <summary>Who a person is to the application: the identifier of their account, which stays when their name changes.</summary>
/// <param name="Value">The account's identifier as the sign-in gives it.</param>
public sealed record UserIdentity(string Value);
