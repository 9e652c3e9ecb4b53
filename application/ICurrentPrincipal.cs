using System.Security.Claims;

namespace Misadex.Application;

/// <summary>The signed-in account as the host's sign-in gives it: the claims from which the application knows the person.</summary>
public interface ICurrentPrincipal
{
    /// <summary>The principal of the current request or circuit; null where there is none to read.</summary>
    ClaimsPrincipal? Principal { get; }
}
