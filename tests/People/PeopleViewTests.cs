/*
 * Renders the people list and a single person's view on the owner's page, with the other people
 * signed in first so that they are known. Ada() makes ada known and opens her view; Words gives
 * the expected texts whatever the resources hold, so the assertions follow the texts.
 */
using Misadex.Application.Security;
using Misadex.Web.Components.Dialogues;
using Misadex.Web.Components.People;

namespace Misadex.Tests.People;

public sealed class PeopleViewTests : OwnersPage
{
    private IRenderedComponent<PersonView> Ada()
    {
        People.As("ada");
        return Render<PersonView>(parameters => parameters.Add(p => p.Person, new UserIdentity("ada")));
    }

    [Fact]
    public void The_list_shows_everybody_known_and_its_filter_narrows_it()
    {
        People.As("ada");
        People.As("bob");
        IRenderedComponent<PeopleView> view = Render<PeopleView>();

        // Everyone known is listed by name in alphabetical order, the owner included.
        Assert.Equal(["ada name", "bob name", "owner name"], view.FindAll("tbody .row-list__title").Select(name => name.TextContent));
        view.Find("input.list-filter__input").Input("bob");
        Assert.Equal(["bob name"], view.FindAll("tbody .row-list__title").Select(name => name.TextContent));
    }

    [Fact]
    public void A_person_is_deactivated_once_it_is_confirmed_and_activated_again()
    {
        IRenderedComponent<PersonView> view = Ada();

        view.Find(".panel__header-actions button").Click();
        // The first header action opens a confirmation, and its second button confirms the
        // deactivation.
        view.FindAll("dialog button")[1].Click();
        Assert.Contains(Words("Person.Deactivated"), view.Find(".field__shown").TextContent);

        // The same header button now activates, and no confirmation is asked for.
        view.Find(".panel__header-actions button").Click();
        Assert.Equal(Words("Person.Active"), view.Find(".field__shown").TextContent);
    }

    [Fact]
    public void Preferences_saved_in_their_dialogue_are_shown()
    {
        IRenderedComponent<DialogueHost> host = Render<DialogueHost>();
        IRenderedComponent<PersonView> view = Ada();

        // The last header action opens the preferences dialogue in the host; its first select is
        // the language and its second the colour mode.
        view.FindAll(".panel__header-actions button").Last().Click();
        host.FindAll("select")[0].Change("de-DE");
        host.FindAll("select")[1].Change("dark");
        host.Find("form").Submit();
        host.Find("dialog").TriggerEvent("onclose", EventArgs.Empty);

        // The last two shown values are the language, by its own name, and the colour mode.
        view.WaitForAssertion(() =>
            Assert.Equal(["Deutsch", Words("ColourMode.Dark")], view.FindAll(".field__shown").TakeLast(2).Select(value => value.TextContent)));
    }
}
