using System.Globalization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Misadex.Web.Components.Localization;

namespace Misadex.Tests.Tables;

/// <summary>
/// The page the tables, calendars and charts render in, in the invariant culture, with texts that give back their key
/// and arguments, so a test reads what was said.
/// </summary>
public abstract class TablesContext : PageContext
{
    protected TablesContext() : base(services => services.AddSingleton<IStringLocalizer<ComponentText>, KeyText>()) =>
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;

    /// <summary>The text of a key: the key with its arguments, as "RowList.ShowMore(3)".</summary>
    private sealed class KeyText : IStringLocalizer<ComponentText>
    {
        public LocalizedString this[string name] => new(name, name);

        public LocalizedString this[string name, params object[] arguments] =>
            new(name, $"{name}({string.Join(", ", arguments)})");

        public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures) => [];
    }
}
