using System.Security.Claims;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Time.Testing;
using Misadex.Application;
using Misadex.Application.GrantedAccess;
using Misadex.Application.People;
using Misadex.Application.Security;
using Misadex.Web.Components.Localization;

namespace Misadex.Tests.People;

/// <summary>The application layer as a host joins it, with one area ("orders") and one bootstrap person ("owner"), and a
/// scope for each person who signs in; its clock moves only when a test moves it.</summary>
public sealed class SignedInPeople : IDisposable
{
    public static readonly AccessProfile Clerk = new("Clerk", new Permission("read-orders"));
    public static readonly AccessProfile Manager = new("Manager", new Permission("read-orders"), new Permission("grant-orders"));

    private readonly IServiceProvider services;

    public FakeTimeProvider Clock { get; } = new(new DateTimeOffset(2025, 5, 14, 9, 0, 0, TimeSpan.Zero));

    /// <summary>The application layer joined to <paramref name="page"/>'s services as its host joins it, or to services of
    /// its own where no page is given.</summary>
    public SignedInPeople(BunitServiceProvider? page = null)
    {
        IServiceCollection collection = (IServiceCollection?)page ?? new ServiceCollection();
        collection.AddSingleton<TimeProvider>(Clock);
        collection.AddLogging();
        collection.AddSingleton(new SupportedLanguages([new("en-GB", "English"), new("de-DE", "Deutsch")]));
        collection.AddScoped<TestPrincipal>();
        collection.AddScoped<ICurrentPrincipal>(provider => provider.GetRequiredService<TestPrincipal>());
        collection.AddSingleton(new GrantedAccessRegistration("orders", [Clerk, Manager], new Permission("grant-orders")));
        collection.AddPeople(new ConfigurationBuilder().AddInMemoryCollection([new("Bootstrap:0", "owner")]).Build());
        services = (IServiceProvider?)page ?? collection.BuildServiceProvider();
    }

    /// <summary>The services of a request of <paramref name="identity"/> (a new one, unless given), whose sign-in has been
    /// recorded.</summary>
    public IServiceProvider As(string identity, IServiceProvider? request = null)
    {
        IServiceProvider scope = request ?? services.CreateScope().ServiceProvider;
        ClaimsPrincipal principal = Principal(identity);
        scope.GetRequiredService<TestPrincipal>().Principal = principal;
        scope.GetRequiredService<SignInRecorder>().SignedInAsync(principal).GetAwaiter().GetResult();
        return scope;
    }

    /// <summary><paramref name="identity"/> as a host's sign-in hands them on, named "<paramref name="identity"/> name".</summary>
    public static ClaimsPrincipal Principal(string identity) =>
        new(new ClaimsIdentity([new(ClaimTypes.NameIdentifier, identity), new(ClaimTypes.Name, $"{identity} name")], "test"));

    public void Dispose() => (services as ServiceProvider)?.Dispose();

    private sealed class TestPrincipal : ICurrentPrincipal
    {
        public ClaimsPrincipal? Principal { get; set; }
    }
}
