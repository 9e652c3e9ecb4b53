using Misadex.Application.Security;

namespace Misadex.Application.People.DeactivatePerson;

/// <summary>A person to deactivate.</summary>
/// <param name="Person">Who.</param>
/// <param name="Name">Their name, by which a person not known yet becomes known.</param>
public sealed record DeactivatePersonInput(UserIdentity Person, string Name);
