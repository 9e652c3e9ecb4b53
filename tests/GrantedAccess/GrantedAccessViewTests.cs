/*
 * Checks the granted-access view and its grant dialogue together: the dialogue opens into the
 * separately rendered DialogueHost, so it is found and driven there, while the view is checked for
 * the row that a successful grant adds.
 */
using Misadex.Tests.People;
using Misadex.Web.Components.Dialogues;
using Misadex.Web.Components.GrantedAccess;

namespace Misadex.Tests.GrantedAccess;

public sealed class GrantedAccessViewTests : OwnersPage
{
    [Fact]
    public void A_profile_is_granted_to_the_person_chosen_and_nobody_chosen_is_refused()
    {
        People.As("ada");
        IRenderedComponent<DialogueHost> host = Render<DialogueHost>();
        IRenderedComponent<GrantedAccessView> view = Render<GrantedAccessView>();

        view.Find(".panel__footer button").Click();
        host.Find("form").Submit();
        // Submitting before anyone is chosen is refused with a field failure, and the dialogue
        // stays open for the next steps.
        Assert.Equal("No person is chosen.", host.Find(".field-failure").TextContent.Trim());

        host.FindAll(".field-typeahead__option").Single(option => option.TextContent == "ada name").Click();
        host.Find(".field-check-list__option input").Change(true);
        host.Find("form").Submit();
        host.Find("dialog").TriggerEvent("onclose", EventArgs.Empty);

        // The row appears only after the dialogue closes, so the view is polled instead of read at
        // once.
        view.WaitForAssertion(() => Assert.Equal("ada name", view.Find("tbody .row-list__title").TextContent));
        Assert.Contains("Clerk", view.Find("tbody tr").TextContent);
    }
}
