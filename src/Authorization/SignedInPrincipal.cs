using System.Security.Claims;

using Misadex.Application;

using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Misadex.Web.Components.Authorization;

/// <summary>
/// The signed-in account, read from the request where there is one, and otherwise from the
/// authentication state an interactive circuit was started with.
/// </summary>
internal sealed class SignedInPrincipal(IHttpContextAccessor requests, IServiceProvider services) : ICurrentPrincipal
{
    public ClaimsPrincipal? Principal => requests.HttpContext?.User ?? OfTheCircuit();

    /// <summary>
    /// A circuit's authentication state is settled when the circuit starts, so a finished answer
    /// is read as it stands; an unanswered one reads as nobody.
    /// </summary>
    private ClaimsPrincipal? OfTheCircuit()
    {
        try
        {
            Task<AuthenticationState>? state = services.GetService<AuthenticationStateProvider>()?.GetAuthenticationStateAsync();
            return state is { IsCompletedSuccessfully: true } ? state.Result.User : null;
        }
        catch (InvalidOperationException)
        {
            // Asked outside a component's scope, where nothing has set the state.
            return null;
        }
    }
}
