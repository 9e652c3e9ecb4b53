using Misadex.Application.People.ListPeople;
using Misadex.Application.Results;
using Misadex.Application.Security;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Fields;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.People;

/// <summary>
/// The standing list of people an operator works with. Deactivated people are shown
/// only when asked for.
/// </summary>
/// <remarks>
/// How areas and profiles are named, and where a row opens, are given by the host, so
/// the page takes them as parameters.
/// </remarks>
public sealed partial class PeopleView : ComponentBase
{
    private ListPeopleOutput? output;
    private ResultError? failure;
    private bool showDeactivated;

    [Inject] private IStringLocalizer<ComponentText> Text { get; set; } = default!;

    [Inject] private Misadex.Application.People.ListPeople.ListPeople List { get; set; } = default!;

    /// <summary>Where a row of the list opens. Null where there is nowhere to go yet.</summary>
    [Parameter] public Func<UserIdentity, string?>? PersonHref { get; set; }

    /// <summary>The title of the panel holding the list, overriding the page's. Optional.</summary>
    [Parameter] public string? Title { get; set; }

    /// <summary>How an area's name reads on this host.</summary>
    [Parameter] public Func<string, string> AreaName { get; set; } = name => name;

    /// <summary>How a profile's name reads on this host.</summary>
    [Parameter] public Func<string, string> ProfileName { get; set; } = name => name;

    /// <summary>The heading level of the panel.</summary>
    [Parameter] public int Level { get; set; } = 2;

    /// <summary>The glyph of the panel.</summary>
    [Parameter] public Glyph? PanelGlyph { get; set; } = Glyph.People;

    protected override async Task OnInitializedAsync()
    {
        // A failed result leaves output null, so only the error is drawn and the panel is skipped.
        Result<ListPeopleOutput> result = await List.ExecuteAsync();
        if (result.IsSuccess)
        {
            output = result.Value;
        }
        else
        {
            failure = result.Error;
        }
    }

    /// <summary>The rows on screen, narrowed to the active where that is asked.</summary>
    private IReadOnlyList<ListedPerson> Shown => showDeactivated ? output!.People : [.. output!.People.Where(person => !person.Deactivated)];

    /// <summary>Whether any row shows a cell where the flag belongs, so the column exists at all only where it speaks.</summary>
    private bool HasFlags => output!.ShowsAccess || output!.KeepsDeactivations;

    /// <summary>Whether any row is deactivated, whether or not currently shown.</summary>
    private bool AnyDeactivated => output!.People.Any(person => person.Deactivated);

    /// <summary>The flag as the Flag column filters on it.</summary>
    private string FlagText(ListedPerson row)
    {
        if (row.Deactivated)
        {
            return Text["People.Deactivated"];
        }

        // Deactivation wins over missing access, matching the markup's order; a row with neither
        // gives an empty string, so a filter on the flag never matches it.
        return output!.ShowsAccess && row.HoldsNothingShown ? Text["People.NoAccess"] : string.Empty;
    }

    /// <summary>The profiles a person holds, each after the name of its area where it has one. A person holding none shows a dash.</summary>
    private string AccessText(ListedPerson row) => row.Profiles.Count == 0 ? "–" : string.Join(", ", row.Profiles.Select(profile =>
        InNoArea(profile) ? ProfileTextOf(profile) : $"{AreaName(output!.Areas.First(area => area.All.Contains(profile)).Key)}: {ProfileTextOf(profile)}"));

    /// <summary>When a person was last seen, as a local date. A person never seen shows a dash.</summary>
    private string LastSeenText(ListedPerson row) =>
        row.LastSeen?.ToLocalTime().ToString("d", System.Globalization.CultureInfo.CurrentCulture) ?? "–";

    /// <summary>Where a row opens, or null where the host gives nowhere.</summary>
    private Func<ListedPerson, string?>? HrefOf()
    {
        // The parameter is copied into a local so each row link uses the delegate held when the
        // links were built.
        Func<UserIdentity, string?>? href = PersonHref;
        return href is null ? null : row => href(row.Person.Identity);
    }

    /// <summary>
    /// The toggle is offered only when some row is deactivated; with none, null leaves the panel
    /// without criteria, since the switch would change nothing.
    /// </summary>
    private RenderFragment? CriteriaOf() => AnyDeactivated
        ? criteria =>
        {
            criteria.OpenComponent<SearchCriteria>(0);
            criteria.AddComponentParameter(1, "aria-label", Text["People.ShowDeactivated"]);
            // Sequence numbers restart at zero inside the nested fragment because each fragment
            // keeps its own sequence space.
            criteria.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<CheckField>(0);
                content.AddComponentParameter(1, "Label", (string)Text["People.ShowDeactivated"]);
                content.AddComponentParameter(2, "Value", showDeactivated);
                // Writing the field through an EventCallback bound to this component re-renders
                // it, so Shown is recomputed with the new filter.
                content.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => showDeactivated = value));
                content.CloseComponent();
            }));
            criteria.CloseComponent();
        }
        : null;

    /// <summary>Whether a profile belongs to none of the listed areas.</summary>
    private bool InNoArea(AccessProfile profile) =>
        !output!.Areas.Any(area => area.All.Contains(profile));

    private string ProfileTextOf(AccessProfile profile) => ProfileName(profile.Name);

    private string ProfileTitleOf(AccessProfile profile) => ProfileName(profile.Name);
}
