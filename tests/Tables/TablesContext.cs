using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Misadex.Web.Components.Localization;

namespace Misadex.Tests.Tables;

/// <summary>
/// The context the tables, calendars and charts render in: the invariant culture, an interactive renderer,
/// JS in loose mode, the host's TimeProvider, and texts that give back their key and arguments, so a test
/// reads what was said.
/// </summary>
public abstract class TablesContext : BunitContext
{
	protected TablesContext()
	{
		CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
		JSInterop.Mode = JSRuntimeMode.Loose;
		Services.AddSingleton(TimeProvider.System);
		Services.AddSingleton<IStringLocalizer<ComponentText>, KeyText>();
		SetRendererInfo(new RendererInfo("Server", isInteractive: true));
	}

	/// <summary>The text of a key: the key with its arguments, as "RowList.ShowMore(3)".</summary>
	private sealed class KeyText : IStringLocalizer<ComponentText>
	{
		public LocalizedString this[string name] => new(name, name);

		public LocalizedString this[string name, params object[] arguments] =>
			new(name, $"{name}({string.Join(", ", arguments)})");

		public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures) => [];
	}
}
