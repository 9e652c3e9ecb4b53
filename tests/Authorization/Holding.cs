using Misadex.Application.Security;

namespace Misadex.Tests.Authorization;

/// <summary>The current user, signed in as "ann" and holding the permissions named.</summary>
internal sealed class Holding(params string[] held) : ICurrentUser
{
    public UserIdentity? EffectiveIdentity => new("ann");

    public bool HasPermission(Permission permission) => held.Contains(permission.Name);
}
