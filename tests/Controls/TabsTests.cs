using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Misadex.Application.Results;
using Misadex.Web.Components.Fields;

namespace Misadex.Tests.Controls;

public sealed class TabsTests : PageContext
{
    /// <summary>
    /// The record starts from a copy made by the given function and registers the Name member, so
    /// that changes to it can be tracked and shown on its tab.
    /// </summary>
    private readonly EditedRecord<PersonTabs.Person> record =
        new EditedRecord<PersonTabs.Person>(new PersonTabs.Person { Name = "Pat" }, person => new PersonTabs.Person { Name = person.Name })
            .Member("Name", person => person.Name);

    private NavigationManager Navigation => Services.GetRequiredService<NavigationManager>();

    /// <summary>
    /// When errors is left as null, the component is rendered with no errors at all.
    /// </summary>
    private IRenderedComponent<PersonTabs> Render(IReadOnlyList<ResultError>? errors = null) =>
        Render<PersonTabs>(parameters => parameters.Add(p => p.Record, record).Add(p => p.Errors, errors));

    [Fact]
    public void The_chosen_tab_is_kept_in_the_address_and_taken_from_it()
    {
        IRenderedComponent<PersonTabs> tabs = Render();

        tabs.FindAll("[role=tab]")[1].Click();
        // Choosing the second tab writes tab=access into the query, and the second panel loses its
        // hidden attribute.
        Assert.Equal("http://localhost/?tab=access", Navigation.Uri);
        Assert.False(tabs.FindAll("[role=tabpanel]")[1].HasAttribute("hidden"));

        Navigation.NavigateTo("/");
        // Navigating to an address without the tab query is expected to select the first tab
        // again. WaitForAssertion allows for the re-render that the navigation triggers.
        tabs.WaitForAssertion(() => Assert.Equal("true", tabs.FindAll("[role=tab]")[0].GetAttribute("aria-selected")));
    }

    [Fact]
    public void A_failure_under_a_tab_marks_it_and_brings_it_forward()
    {
        IRenderedComponent<PersonTabs> tabs = Render();

        // A validation error on the Profile field belongs under the second tab. That tab is then
        // expected to be selected and marked as failing, while the first tab gets no failure mark.
        tabs.Render(parameters => parameters.Add(p => p.Errors, [ResultError.Validation("Access.NoProfile", "Choose a profile.", "Profile")]));

        tabs.WaitForAssertion(() => Assert.Equal("true", tabs.FindAll("[role=tab]")[1].GetAttribute("aria-selected")));
        Assert.Contains("tabs__tab--failing", tabs.FindAll("[role=tab]")[1].ClassName);
        Assert.Empty(tabs.FindAll("[role=tab]")[0].QuerySelectorAll(".tabs__failure"));
    }

    [Fact]
    public void A_change_under_a_tab_marks_it()
    {
        IRenderedComponent<PersonTabs> tabs = Render();
        Assert.Empty(tabs.FindAll(".tabs__changed"));

        // Typing into the name input changes the record, and only the first tab is expected to
        // gain a changed mark.
        tabs.Find("input").Input("Pat Doe");

        Assert.Single(tabs.FindAll("[role=tab]")[0].QuerySelectorAll(".tabs__changed"));
    }
}
