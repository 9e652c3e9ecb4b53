using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Misadex.Application.Security;
using Misadex.Tests.Authorization;
using Misadex.Web.Components;
using Misadex.Web.Components.Authorization;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Shell;

namespace Misadex.Tests.Shell;

/// <summary>
/// An interactive page with the shell's services as a host registers them, where Ann has signed in holding
/// "read-people"; the places are Home, and an Admin group of People (for "read-people") and Audit (for "read-audit").
/// </summary>
public abstract class ShellContext : BunitContext
{
    protected static readonly NavigationEntry Home = NavigationEntry.ToAddress(Glyph.Home, "Home", "", PageAccess.Requiring());

    protected static readonly NavigationEntry People =
        NavigationEntry.ToAddress(Glyph.People, "People", "people", PageAccess.Requiring(new Permission("read-people")));

    protected static readonly NavigationEntry Audit =
        NavigationEntry.ToAddress(Glyph.Search, "Audit", "audit", PageAccess.Requiring(new Permission("read-audit")))
            .WithKeywords("trail");

    protected static readonly IReadOnlyList<NavigationEntry> Places =
        [Home, NavigationEntry.Group(Glyph.Access, "Admin", People, Audit)];

    protected ShellContext()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddLocalization();
        Services.AddInterfaceLanguages([new("en-GB", "English"), new("de-DE", "Deutsch")]);
        // bunit's placeholder stands where the real authorization service would be added.
        Services.RemoveAll<IAuthorizationService>();
        Services.AddPageAuthorization();
        Services.AddKeyboardShortcuts();
        Services.AddColourModes();
        Services.AddScoped<ICurrentUser>(_ => new Holding("read-people"));
        ClaimsPrincipal ann = new(new ClaimsIdentity([new Claim(ClaimTypes.Name, "Ann")], "test"));
        Services.AddCascadingValue(_ => Task.FromResult(new AuthenticationState(ann)));
        AddBunitPersistentComponentState();
        SetRendererInfo(new RendererInfo("Server", isInteractive: true));
    }

    protected NavigationManager Navigation => Services.GetRequiredService<NavigationManager>();
}
