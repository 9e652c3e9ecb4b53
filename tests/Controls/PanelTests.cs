/*
 * Checks Panel and SearchCriteria. It covers the tone class and tone words, the count in the
 * heading, folding down to a summary, the busy state and the info toggle. It also checks that
 * parameter combinations the components reject throw at render time. After each click the tests
 * query the markup again, because bUnit replaces the rendered elements on re-render.
 */
using Misadex.Web.Components.Controls;

namespace Misadex.Tests.Controls;

public sealed class PanelTests : PageContext
{
    [Fact]
    public void A_panel_folds_to_its_summary_and_says_its_tone_and_count()
    {
        // Level 2 makes the heading an h2, which is where the count is looked for below.
        IRenderedComponent<Panel> panel = Render<Panel>(parameters => parameters
            .Add(p => p.Title, "Open requests")
            .Add(p => p.Level, 2)
            .Add(p => p.Count, 4)
            .Add(p => p.Tone, PanelTone.Attention)
            .Add(p => p.ToneWords, "Two are late")
            .Add(p => p.Foldable, true)
            .Add(p => p.Summary, "4 open, 2 late")
            .Add(p => p.ChildContent, "the list"));

        // PanelTone.Attention is expected to appear as the modifier class panel--attention on the
        // section.
        Assert.Contains("panel--attention", panel.Find("section").ClassName);
        Assert.Contains("Two are late", panel.Find(".panel__tone").TextContent);
        Assert.Contains("4", panel.Find("h2").TextContent);

        panel.Find(".panel__fold").Click();

        // Folding sets aria-expanded to false on the toggle and removes the body from the markup
        // entirely, so FindAll returns nothing rather than a hidden element.
        Assert.Equal("false", panel.Find(".panel__fold").GetAttribute("aria-expanded"));
        Assert.Empty(panel.FindAll(".panel__body"));
        // With the body gone, the Summary text stands in its place.
        Assert.Equal("4 open, 2 late", panel.Find(".panel__summary").TextContent);
    }

    [Fact]
    public void A_busy_panel_gives_its_content_way_to_the_busy_block_and_its_info_opens_on_request()
    {
        IRenderedComponent<Panel> panel = Render<Panel>(parameters => parameters
            .Add(p => p.Title, "People")
            .Add(p => p.Level, 2)
            .Add(p => p.Busy, true)
            .Add(p => p.Info, "Everyone who signed in.")
            .Add(p => p.ChildContent, "the list"));

        // While busy, the body element is still rendered but holds none of the child content.
        Assert.Equal("true", panel.Find("section").GetAttribute("aria-busy"));
        Assert.DoesNotContain("the list", panel.Find(".panel__body").TextContent);

        panel.Find(".panel__info-toggle").Click();

        Assert.Contains("Everyone who signed in.", panel.Find(".panel__info").TextContent);
        // Opening the info panel marks the body inert, so it can't be interacted with while the
        // info is open.
        Assert.True(panel.Find(".panel__body").HasAttribute("inert"));
    }

    [Fact]
    public void A_toned_panel_without_words_for_its_tone_is_refused()
    {
        // A tone other than the default needs ToneWords. Without them, rendering throws
        // InvalidOperationException instead of showing a tone conveyed only by colour.
        Assert.Throws<InvalidOperationException>(() => Render<Panel>(parameters => parameters
            .Add(p => p.Title, "People")
            .Add(p => p.Level, 2)
            .Add(p => p.Tone, PanelTone.Failure)
            .Add(p => p.ChildContent, "the list")));
    }

    [Fact]
    public void Search_criteria_stand_as_a_line_on_the_board_and_as_a_foldable_panel_on_a_sheet()
    {
        // Without Sheet, SearchCriteria renders as a line with role=search and an actions slot.
        // With Sheet, it takes panel parameters and folds like a Panel.
        IRenderedComponent<SearchCriteria> line = Render<SearchCriteria>(parameters => parameters
            .Add(p => p.ChildContent, "fields")
            .Add(p => p.Actions, "search"));
        IRenderedComponent<SearchCriteria> sheet = Render<SearchCriteria>(parameters => parameters
            .Add(p => p.Sheet, true)
            .Add(p => p.Title, "Find people")
            .Add(p => p.Level, 2)
            .Add(p => p.Foldable, true)
            .Add(p => p.ChildContent, "fields"));

        Assert.Equal("search", line.Find(".search-criteria").GetAttribute("role"));
        Assert.Equal("search", line.Find(".search-criteria__actions").TextContent);
        sheet.Find(".panel__fold").Click();
        // Once folded, the fields container is removed from the markup.
        Assert.Empty(sheet.FindAll(".search-criteria__fields"));
        // A Title without Sheet is refused, since only the sheet form has a heading.
        Assert.Throws<InvalidOperationException>(() => Render<SearchCriteria>(parameters => parameters
            .Add(p => p.Title, "Find people")
            .Add(p => p.ChildContent, "fields")));
    }
}
