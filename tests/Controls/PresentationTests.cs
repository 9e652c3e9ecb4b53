/*
 * Checks how presentation controls turn their parameters into markup. It covers markers, key
 * figures, timelines, category swatches, column layouts, pinned notes, dropdowns and markup
 * previews. Most assertions compare class lists or attributes exactly, so an extra or reordered
 * class fails them. Nested child components are built with RenderTreeBuilder inside a
 * RenderFragment, in the same way the parent would receive them.
 */
using Microsoft.AspNetCore.Components;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Icons;

namespace Misadex.Tests.Controls;

public sealed class PresentationTests : PageContext
{
    [Fact]
    public void A_marker_is_drawn_in_its_shape_and_tone()
    {
        IRenderedComponent<Marker> marker = Render<Marker>(parameters => parameters
            .Add(p => p.Tone, MarkerTone.Urgent)
            .Add(p => p.Shape, MarkerShape.Note)
            .Add(p => p.ChildContent, "Overdue"));

        // The class order is base, then shape, then tone; Equal makes that order part of what is
        // checked.
        Assert.Equal("marker marker--note marker--urgent", marker.Find(".marker").ClassName);
        Assert.Contains("Overdue", marker.Markup);
    }

    [Fact]
    public void A_toned_key_figure_says_its_tone_in_words()
    {
        // KeyFigure is rendered as a child of KeyFigures, because it is meant to sit inside that
        // container.
        IRenderedComponent<KeyFigures> figures = Render<KeyFigures>(parameters => parameters
            .Add(p => p.ChildContent, (RenderFragment)(builder =>
            {
                builder.OpenComponent<KeyFigure>(0);
                builder.AddComponentParameter(1, nameof(KeyFigure.Label), "Open requests");
                // The value is a decimal, given as 12m, and the figure text is only expected to
                // contain "12", leaving number formatting open.
                builder.AddComponentParameter(2, nameof(KeyFigure.Value), 12m);
                builder.AddComponentParameter(3, nameof(KeyFigure.Tone), KeyFigureTone.Warning);
                builder.AddComponentParameter(4, nameof(KeyFigure.ToneWords), "More than planned");
                builder.CloseComponent();
            })));

        Assert.Contains("key-figure--warning", figures.Find(".key-figure").ClassName);
        Assert.Contains("12", figures.Find(".key-figure__figure").TextContent);
        Assert.Contains("More than planned", figures.Markup);
    }

    [Fact]
    public void A_timeline_groups_its_entries_by_day_and_shows_earlier_ones_on_request()
    {
        // Two entries fall on one day and the third on the day before. With PageSize 2, only the
        // first two show, and both belong to one day group.
        var monday = new DateOnly(2025, 3, 3);
        (DateOnly Day, string Text)[] entries = [(monday, "a"), (monday, "b"), (monday.AddDays(-1), "c")];
        // ChildContent is a RenderFragment of the entry, so each entry's text is written as its
        // own content.
        IRenderedComponent<Timeline<(DateOnly Day, string Text)>> timeline = Render<Timeline<(DateOnly Day, string Text)>>(parameters => parameters
            .Add(p => p.Items, entries)
            .Add(p => p.Day, entry => entry.Day)
            .Add(p => p.PageSize, 2)
            .Add(p => p.ChildContent, entry => builder => builder.AddContent(0, entry.Text)));

        Assert.Single(timeline.FindAll(".timeline__day"));
        // Showing more brings in the third entry under a second day group. The more control then
        // disappears, because no entries remain hidden.
        timeline.Find(".timeline__more button").Click();

        // Entries keep the order they were given in, across day groups.
        Assert.Equal(["a", "b", "c"], timeline.FindAll(".timeline__entry").Select(entry => entry.TextContent));
        Assert.Equal(2, timeline.FindAll(".timeline__day").Count);
        Assert.Empty(timeline.FindAll(".timeline__more"));
    }

    [Fact]
    public void A_category_swatch_takes_its_slot_and_refuses_one_past_the_last()
    {
        IRenderedComponent<CategorySwatch> swatch = Render<CategorySwatch>(parameters => parameters
            .Add(p => p.Category, 3)
            .Add(p => p.ChildContent, "Holiday"));

        // Category 3 yields the modifier category-swatch--3 on the element marked aria-hidden,
        // which keeps the colour out of what screen readers announce.
        Assert.Equal("category-swatch category-swatch--3", swatch.Find("[aria-hidden]").ClassName);
        // A category one above CategorySlots.Count must throw. ThrowsAny accepts any exception
        // type here, so the exact type is left open.
        Assert.ThrowsAny<Exception>(() => Render<CategorySwatch>(parameters => parameters
            .Add(p => p.Category, CategorySlots.Count + 1)
            .Add(p => p.ChildContent, "Holiday")));
    }

    [Fact]
    public void Content_columns_split_only_with_a_secondary_column()
    {
        IRenderedComponent<ContentColumns> single = Render<ContentColumns>(parameters => parameters.Add(p => p.Main, "main"));
        IRenderedComponent<ContentColumns> split = Render<ContentColumns>(parameters => parameters
            .Add(p => p.Main, "main")
            .Add(p => p.Secondary, "side")
            .Add(p => p.SecondaryShare, ColumnShare.Half));

        // Without Secondary, only the base class is present and no split modifiers are added.
        Assert.Equal("content-columns", single.Find("div").ClassName);
        // With Secondary and ColumnShare.Half, both the split and the half modifiers are added, in
        // that order.
        Assert.Equal("content-columns content-columns--split content-columns--half", split.Find("div").ClassName);
    }

    [Fact]
    public void Pinned_notes_hold_their_notes_under_their_headings()
    {
        IRenderedComponent<PinnedNotes> notes = Render<PinnedNotes>(parameters => parameters
            .Add(p => p.ChildContent, (RenderFragment)(builder =>
            {
                builder.OpenComponent<PinnedNote>(0);
                // Both Heading and ChildContent are RenderFragments, so any markup can go in them,
                // not only plain text.
                builder.AddComponentParameter(1, nameof(PinnedNote.Heading), (RenderFragment)(heading => heading.AddContent(0, "Closed on Friday")));
                builder.AddComponentParameter(2, nameof(PinnedNote.ChildContent), (RenderFragment)(body => body.AddContent(0, "Back on Monday.")));
                builder.CloseComponent();
            })));

        Assert.Equal("Closed on Friday", notes.Find(".pinned-note__title").TextContent.Trim());
        Assert.Contains("Back on Monday.", notes.Find(".pinned-note").TextContent);
    }

    [Fact]
    public void A_dropdown_trigger_opens_its_menu_by_id()
    {
        IRenderedComponent<Dropdown> dropdown = Render<Dropdown>(parameters => parameters
            .Add(p => p.Id, "more")
            .Add(p => p.Label, "More actions")
            .Add(p => p.Glyph, Glyph.Information)
            .Add(p => p.ChildContent, "Export"));

        // The trigger's popovertarget equals Id, and the menu carries that same id with
        // popover=auto. This uses the HTML popover attribute to link trigger and menu without
        // script.
        Assert.Equal("more", dropdown.Find("button").GetAttribute("popovertarget"));
        Assert.Equal("auto", dropdown.Find("#more").GetAttribute("popover"));
    }

    [Fact]
    public void Markup_is_previewed_in_a_sandbox_and_none_is_said_in_words()
    {
        IRenderedComponent<MarkupPreview> preview = Render<MarkupPreview>(parameters => parameters
            .Add(p => p.Html, "<p>Hello</p>")
            .Add(p => p.Title, "Preview")
            .AddUnmatched("sandbox", "allow-scripts"));
        IRenderedComponent<MarkupPreview> empty = Render<MarkupPreview>(parameters => parameters
            .Add(p => p.Html, " ")
            .Add(p => p.Title, "Preview")
            .Add(p => p.Empty, "Nothing yet"));

        Assert.Equal("", preview.Find("iframe").GetAttribute("sandbox"));
        Assert.Equal("<p>Hello</p>", preview.Find("iframe").GetAttribute("srcdoc"));
        Assert.Equal("Nothing yet", empty.Find("p").TextContent);
    }
}
