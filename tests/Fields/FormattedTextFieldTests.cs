/*
 * Tests run a formatted-text field against a stubbed editor script. They check that the editor is
 * created once and that its content is read after an edit followed by a pause. The content is
 * passed on with the script element stripped, and is shown as formatted markup once the field
 * leaves edit mode.
 */
using Microsoft.JSInterop;
using Misadex.Web.Components.Fields;

namespace Misadex.Tests.Fields;

public sealed class FormattedTextFieldTests : PageContext
{
    [Fact]
    public void The_editors_text_is_taken_sanitised_when_it_pauses_and_shown_formatted_when_not_edited()
    {
        string? value = null;
        BunitJSModuleInterop editor = JSInterop.SetupModule("./_content/Misadex.Web.Components/formatted-text/misadex-formatted-text.js");
        // The editor's content holds a script element, which must not appear in the value that is
        // passed on.
        editor.Setup<IJSStreamReference>("content", _ => true).SetResult(new MarkupFieldTests.Buffer("<p>Hi <b>there</b><script>alert(1)</script></p>"));
        IRenderedComponent<FormattedTextField> field = Render<FormattedTextField>(parameters => parameters
            .Add(p => p.Label, "Letter")
            .Add(p => p.Value, "<p>Read</p>")
            .Add(p => p.ValueChanged, taken => value = taken));

        Assert.Single(editor.Invocations["create"]);
        // Edited marks the change, and Paused makes the field read the editor's content and pass
        // it on.
        field.InvokeAsync(field.Instance.Edited);
        field.InvokeAsync(field.Instance.Paused);

        field.WaitForAssertion(() => Assert.Equal("<p>Hi <b>there</b></p>", value));
        // The taken value is fed back with EditMode false, so the field renders the markup instead
        // of the editor.
        field.Render(parameters => parameters.Add(p => p.Value, value).Add(p => p.EditMode, false));
        Assert.Equal("there", field.Find(".field__shown b").TextContent);
    }
}
