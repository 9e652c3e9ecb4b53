using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Misadex.Web.Components;
using Misadex.Web.Components.Localization;

namespace Misadex.Tests;

/// <summary>
/// An interactive page as a host gives it to the components: the texts, the failure words, the clock, in its language
/// (en-GB) whatever the machine's; scripts answer loosely.
/// </summary>
public abstract class PageContext : BunitContext
{
    /// <param name="register">What the test class adds to the host's services: the renderer, made here, takes them all.</param>
    protected PageContext(Action<BunitServiceProvider>? register = null)
    {
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("en-GB");
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddLocalization();
        Services.AddInterfaceLanguages([new("en-GB", "English")]);
        Services.AddSingleton(TimeProvider.System);
        register?.Invoke(Services);
        SetRendererInfo(new RendererInfo("Server", isInteractive: true));
    }

    /// <summary>The words the components say for <paramref name="key"/>, whatever the texts hold.</summary>
    protected string Words(string key, params object[] arguments) =>
        Services.GetRequiredService<IStringLocalizer<ComponentText>>()[key, arguments];
}
