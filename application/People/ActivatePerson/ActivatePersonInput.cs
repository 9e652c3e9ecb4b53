using Misadex.Application.Security;

namespace Misadex.Application.People.ActivatePerson;

/// <summary>A deactivated person to activate again.</summary>
/// <param name="Person">Who.</param>
public sealed record ActivatePersonInput(UserIdentity Person);
