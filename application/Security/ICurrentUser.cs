namespace Misadex.Application.Security;

/// <summary>The person the current request or circuit acts for, and what they may do.</summary>
public interface ICurrentUser
{
    /// <summary>The person whose view the application gives, the one impersonated where someone impersonates; null where nobody is signed in.</summary>
    UserIdentity? EffectiveIdentity { get; }

    /// <summary>Whether the person holds <paramref name="permission"/>.</summary>
    bool HasPermission(Permission permission);
}
