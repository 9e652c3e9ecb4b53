using Microsoft.Extensions.Options;
using Misadex.Application.GrantedAccess;
using Misadex.Application.People;

namespace Misadex.Application.Security;

/// <summary>The signed-in person, as <see cref="ICurrentPrincipal"/> gives them, with the permissions of the profiles
/// granted to them; a deactivated person holds none.</summary>
public sealed class CurrentUser(
    ICurrentPrincipal principal,
    PeopleRecords people,
    GrantedAccessRecords records,
    IEnumerable<GrantedAccessRegistration> areas,
    IOptions<GrantedAccessOptions> options) : ICurrentUser
{
    public UserIdentity? EffectiveIdentity => KnownPerson.Of(principal.Principal)?.Identity;

    public bool HasPermission(Permission permission)
    {
        ArgumentNullException.ThrowIfNull(permission);
        if (EffectiveIdentity is not { } person || people.Find(person)?.Deactivation is not null)
        {
            return false;
        }

        // The bootstrap people hold the administration of access by the host's setting, granted or not.
        IReadOnlySet<string> held = options.Value.Held(person, records);
        return GrantedAccessRegistration.Declared(areas)
            .Where(profile => held.Contains(profile.Name))
            .Any(profile => profile.Permissions.Contains(permission));
    }
}
