/*
 * Checks the choice fields. CheckField works as a yes/no switch. CheckListField keeps picks either
 * in option order or in pick order, with moves and announcements. ChoiceField allows an empty
 * choice only for a nullable type, and CategoryField offers eight colour slots with a read-only
 * view. Expected texts come from Words with resource keys, so the tests follow the localized
 * strings.
 */
using Misadex.Web.Components.Fields;

namespace Misadex.Tests.Fields;

public sealed class ChoiceFieldTests : PageContext
{
    /// <summary>
    /// The option order that an unordered check list keeps its picks in.
    /// </summary>
    private static readonly string[] Days = ["Mon", "Tue", "Wed"];

    /// <summary>
    /// Re-renders the field with the held picks and a callback that captures the new list, then
    /// ticks the named day's checkbox. If the callback never fires, the held list comes back
    /// unchanged.
    /// </summary>
    private static IReadOnlyList<string> Ticked(IRenderedComponent<CheckListField<string>> field, string day, IReadOnlyList<string> held)
    {
        IReadOnlyList<string> changed = held;
        field.Render(parameters => parameters.Add(p => p.Value, held).Add(p => p.ValueChanged, read => changed = read));
        field.FindAll("li").Single(option => option.TextContent.Contains(day)).QuerySelector("input")!.Change(true);
        return changed;
    }

    [Fact]
    public void A_check_field_is_a_switch_that_says_yes_or_no()
    {
        bool answer = false;
        IRenderedComponent<CheckField> field = Render<CheckField>(parameters => parameters
            .Add(p => p.Label, "Active")
            .Add(p => p.ValueChanged, read => answer = read));

        // The checkbox carries role=switch, so it is announced as an on/off control.
        Assert.Equal("switch", field.Find("input").GetAttribute("role"));
        field.Find("input").Change(true);

        Assert.True(answer);
        Assert.Equal(Words("Fields.Yes"), field.Find(".field-toggle__state").TextContent);
    }

    [Fact]
    public void A_check_list_keeps_its_picks_in_the_listed_order()
    {
        IRenderedComponent<CheckListField<string>> field = Render<CheckListField<string>>(parameters => parameters
            .Add(p => p.Label, "Days")
            .Add(p => p.Options, Days));

        IReadOnlyList<string> days = Ticked(field, "Wed", []);
        days = Ticked(field, "Mon", days);

        // Ticking Wed and then Mon gives Mon, Wed, because an unordered list follows the option
        // order and not the order of the clicks.
        Assert.Equal(["Mon", "Wed"], days);
    }

    [Fact]
    public void An_ordered_check_list_numbers_its_picks_moves_them_and_says_where_each_went()
    {
        IReadOnlyList<string> days = [];
        IRenderedComponent<CheckListField<string>> field = Render<CheckListField<string>>(parameters => parameters
            .Add(p => p.Label, "Days")
            .Add(p => p.Options, Days)
            .Add(p => p.Ordered, true));

        days = Ticked(field, "Wed", days);
        days = Ticked(field, "Mon", days);
        // An ordered list keeps the pick order instead: Wed, then Mon.
        Assert.Equal(["Wed", "Mon"], days);
        // Binds the field to days so that moves write back into it.
        field.Render(parameters => parameters.Add(p => p.Value, days).Add(p => p.ValueChanged, read => days = read));
        // The picked rows come first in pick order, numbered 1 and 2 (Wed, then Mon), followed by
        // the unpicked Tue with no number.
        Assert.Equal(["1", "2", ""], field.FindAll(".field-check-list__number").Select(number => number.TextContent));

        // Mon has a move-up button; First with a not-disabled check picks the usable one.
        field.FindAll("button").First(button => button.TextContent.Contains(Words("CheckList.MoveUp", "Mon")) && !button.HasAttribute("disabled")).Click();

        Assert.Equal(["Mon", "Wed"], days);
        // Mon now sits at position 1 of 2, and the field announces that place in words.
        Assert.Equal(Words("CheckList.Placed", "Mon", 1, 2), field.Find(".field-announcement").TextContent);
    }

    [Fact]
    public void A_choice_field_picks_an_option_or_none_and_refuses_none_on_a_type_without_it()
    {
        string? day = "Mon";
        IRenderedComponent<ChoiceField<string?>> field = Render<ChoiceField<string?>>(parameters => parameters
            .Add(p => p.Label, "Day")
            .Add(p => p.Options, Days)
            .Add(p => p.NoChoice, "None")
            .Add(p => p.Value, day)
            .Add(p => p.ValueChanged, read => day = read));

        field.Find("select").Change("Wed");
        Assert.Equal("Wed", day);
        // An empty select value maps to null, which is the NoChoice option.
        field.Find("select").Change("");
        Assert.Null(day);

        // int has no null to stand for "none", so asking for NoChoice on ChoiceField<int> throws
        // at render.
        Assert.Throws<InvalidOperationException>(() => Render<ChoiceField<int>>(parameters => parameters
            .Add(p => p.Label, "Count")
            .Add(p => p.Options, [1, 2])
            .Add(p => p.NoChoice, "None")));
    }

    [Fact]
    public void A_category_field_picks_a_colour_and_shows_it_as_its_swatch_and_name()
    {
        int category = 0;
        IRenderedComponent<CategoryField> field = Render<CategoryField>(parameters => parameters
            .Add(p => p.Label, "Colour")
            .Add(p => p.ValueChanged, read => category = read));

        // Eight radio inputs are expected, one per colour slot.
        Assert.Equal(8, field.FindAll("input[type=radio]").Count);
        field.Find("input[value='3']").Change("3");
        Assert.Equal(3, category);

        // Outside edit mode, the inputs go away and the chosen colour is shown by its name.
        field.Render(parameters => parameters.Add(p => p.Value, category).Add(p => p.EditMode, false));
        Assert.Empty(field.FindAll("input"));
        Assert.Contains(Words("CategoryField.Colour", 3), field.Markup);
    }
}
