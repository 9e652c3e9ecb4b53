using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace Misadex.Web.Components.Shell;

/// <summary>
/// Names the place the page it is rendered in stands at, through <see cref="NamedPlace"/>, so the
/// navigation menu can mark it as current. It names the place again after each navigation and lets
/// it go when the page is disposed.
/// </summary>
public sealed class PlaceInForce : ComponentBase, IDisposable
{
    /// <summary>The place the page stands in.</summary>
    [Parameter]
    public string? Address { get; set; }

    /// <summary>Finds the <see cref="NamedPlace"/> the place is named through.</summary>
    [Inject] private IServiceProvider Services { get; set; } = default!;

    /// <summary>Where the application is, heard for each navigation.</summary>
    [Inject] private NavigationManager Addresses { get; set; } = default!;

    private NamedPlace named = default!;
    private bool disposed;

    protected override void OnInitialized()
    {
        // The service is required here, unlike in the menu: naming a place without it would do
        // nothing.
        named = Services.GetService<NamedPlace>()
            ?? throw new InvalidOperationException(
                "A page names its place in force through the navigation's registration: " +
                "call AddPageAuthorization() where the application registers its services.");

        Addresses.LocationChanged += AddressChanged;
    }

    /// <summary>
    /// Named on each parameter set, so a changed Address replaces the earlier naming.
    /// </summary>
    protected override void OnParametersSet() => Name();

    /// <summary>
    /// This component names the page's place and renders nothing of its own, so it is never re-rendered.
    /// </summary>
    protected override bool ShouldRender() => false;

    /// <summary>Returns the place this component named, when its page leaves.</summary>
    public void Dispose()
    {
        disposed = true;

        Addresses.LocationChanged -= AddressChanged;
        // Lets go of this component's naming only, keyed by this instance.
        named?.Let(this);
    }

    private void Name() => named?.Name(this, NavigationTrail.AddressIn(Addresses), Address);

    /// <summary>
    /// Names the place again after a navigation, once the render batch the event arrives in has
    /// finished, unless the component was disposed meanwhile.
    /// </summary>
    private void AddressChanged(object? sender, LocationChangedEventArgs args) => InvokeAsync(async () =>
    {
        // Yields so the naming follows the render the navigation causes, after the previous page's
        // component has had the chance to let go.
        await Task.Yield();

        if (!disposed)
        {
            Name();
        }
    });
}
