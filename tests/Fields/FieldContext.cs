using System.Globalization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Misadex.Web.Components;
using Misadex.Web.Components.Localization;

namespace Misadex.Tests.Fields;

/// <summary>What a host gives the fields: the texts, the failure words, the clock, in its language (en-GB) whatever the
/// machine's; scripts answer loosely.</summary>
public abstract class FieldContext : BunitContext
{
	protected FieldContext()
	{
		CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("en-GB");
		JSInterop.Mode = JSRuntimeMode.Loose;
		Services.AddLocalization();
		Services.AddInterfaceLanguages([new("en-GB", "English")]);
		Services.AddSingleton(TimeProvider.System);
		SetRendererInfo(new Microsoft.AspNetCore.Components.RendererInfo("Server", isInteractive: true));
	}

	/// <summary>The words the fields say for <paramref name="key"/>, whatever the texts hold.</summary>
	protected string Words(string key, params object[] arguments) =>
		Services.GetRequiredService<IStringLocalizer<ComponentText>>()[key, arguments];
}
