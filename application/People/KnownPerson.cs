using System.Security.Claims;
using Misadex.Application.Security;

namespace Misadex.Application.People;

/// <summary>A person the application knows: someone who signed in, or was named when given access.</summary>
/// <param name="Identity">Who they are to the application.</param>
/// <param name="Name">Their name as the sign-in gave it.</param>
/// <param name="Detail">What tells them apart from another of the same name, such as their e-mail address; null where
/// nothing does.</param>
public sealed record KnownPerson(UserIdentity Identity, string Name, string? Detail = null)
{
    /// <summary>The person a signed-in principal's claims name: their identifier (else their name), their name (else
    /// their identifier) and their e-mail address; null for a principal that is not signed in or names nobody.</summary>
    internal static KnownPerson? Of(ClaimsPrincipal? principal)
    {
        if (principal?.Identity?.IsAuthenticated != true)
        {
            return null;
        }

        string? name = principal.FindFirst(ClaimTypes.Name)?.Value ?? principal.Identity.Name;
        string? identity = principal.FindFirst(ClaimTypes.NameIdentifier)?.Value ?? name;
        if (string.IsNullOrWhiteSpace(identity))
        {
            return null;
        }

        return new(new UserIdentity(identity), string.IsNullOrWhiteSpace(name) ? identity : name,
            principal.FindFirst(ClaimTypes.Email)?.Value);
    }
}
