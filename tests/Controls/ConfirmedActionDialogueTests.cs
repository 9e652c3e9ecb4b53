/*
 * Checks ConfirmedActionDialogue: pressing its button opens a dialog with the question, confirming
 * runs OnConfirm, and closing either way removes the dialog so the next press asks again.
 */
using Misadex.Web.Components.Controls;

namespace Misadex.Tests.Controls;

public sealed class ConfirmedActionDialogueTests : PageContext
{
    private int confirmed;

    private IRenderedComponent<ConfirmedActionDialogue> Render() => Render<ConfirmedActionDialogue>(parameters => parameters
        .Add(p => p.Kind, ButtonKind.Destructive)
        .Add(p => p.Label, "Delete")
        .Add(p => p.Question, "Delete Pat Doe?")
        .Add(p => p.ConfirmLabel, "Yes, delete")
        .Add(p => p.CloseLabel, "Not now")
        .Add(p => p.OnConfirm, () => confirmed++)
        .Add(p => p.ChildContent, "Pat Doe goes to the trash can."));

    [Fact]
    public void Pressing_asks_the_question_and_confirming_does_the_act()
    {
        IRenderedComponent<ConfirmedActionDialogue> action = Render();
        // No dialog is rendered until the button is pressed.
        Assert.Empty(action.FindAll("dialog"));

        action.Find("button").Click();
        Assert.Equal("Delete Pat Doe?", action.Find("dialog .misadex-dialogue__question").TextContent);
        // The dialog is opened through a JavaScript call.
        Assert.Contains(JSInterop.Invocations, invocation => invocation.Identifier == "openDialogue");

        // The second dialog button confirms; the first closes without acting.
        action.FindAll("dialog button")[1].Click();
        // The test sends the close event the browser would send once the dialog shuts.
        action.Find("dialog").TriggerEvent("onclose", EventArgs.Empty);

        Assert.Equal(1, confirmed);
        Assert.False(action.Instance.Confirming);
        Assert.Empty(action.FindAll("dialog"));
    }

    [Fact]
    public void Closing_the_question_does_nothing_and_asks_again_next_time()
    {
        IRenderedComponent<ConfirmedActionDialogue> action = Render();

        action.Find("button").Click();
        action.FindAll("dialog button")[0].Click();
        action.Find("dialog").TriggerEvent("onclose", EventArgs.Empty);
        action.Find("button").Click();

        Assert.Equal(0, confirmed);
        // The dialog is back, and still only one.
        Assert.Single(action.FindAll("dialog"));
    }
}
