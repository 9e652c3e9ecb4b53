/*
 * Tests run a markup field against a stubbed editor script and a cascaded PendingValues. An edit
 * leaves the field pending until SettleAsync reads the editor's buffer and passes it to
 * ValueChanged, and settling clears the pending state. Buffer stands in for the script's stream
 * reference. Diagnostics passed in render as findings carrying a severity class.
 */
using System.Text;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Misadex.Web.Components.Fields;

namespace Misadex.Tests.Fields;

public sealed class MarkupFieldTests : PageContext
{
    /// <summary>The editor's buffer, as its script hands it back.</summary>
    internal sealed class Buffer(string text) : IJSStreamReference
    {
        /// <summary>
        /// The text is encoded once as UTF-8, so Length counts bytes, not characters.
        /// </summary>
        private readonly byte[] bytes = Encoding.UTF8.GetBytes(text);

        public long Length => bytes.Length;

        /// <summary>
        /// A buffer larger than the allowed size throws. Otherwise each call returns a new
        /// MemoryStream over the same bytes, so the buffer can be read more than once.
        /// </summary>
        public ValueTask<Stream> OpenReadStreamAsync(long maxAllowedSize = 512000, CancellationToken cancellationToken = default) =>
            Length > maxAllowedSize ? throw new ArgumentOutOfRangeException(nameof(maxAllowedSize)) : ValueTask.FromResult<Stream>(new MemoryStream(bytes));

        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }

    [Fact]
    public void An_edit_is_pending_until_the_editor_pauses_and_its_buffer_is_taken()
    {
        string? value = null;
        // The field registers its unsettled edit with the PendingValues cascaded to it, which is
        // what IsAnyBehind reports.
        PendingValues pending = new();
        BunitJSModuleInterop editor = JSInterop.SetupModule("./_content/Misadex.Web.Components/markup/misadex-markup.js");
        editor.Setup<IJSStreamReference>("content", _ => true).SetResult(new Buffer("<p>Changed</p>"));
        IRenderedComponent<MarkupField> field = Render<MarkupField>(parameters => parameters
            .AddCascadingValue(pending)
            .Add(p => p.Label, "Body")
            .Add(p => p.Value, "<p>Read</p>")
            .Add(p => p.ValueChanged, taken => value = taken)
            .Add(p => p.Diagnostics, [new MarkupDiagnostic(1, 4, MarkupSeverity.Warning, "Unclosed")]));

        Assert.Single(editor.Invocations["create"]);
        field.InvokeAsync(field.Instance.Edited);
        Assert.True(pending.IsAnyBehind);
        // Settling reads the editor's buffer through "content" and only then passes the value on.
        field.InvokeAsync(pending.SettleAsync);

        field.WaitForAssertion(() => Assert.Equal("<p>Changed</p>", value));
        Assert.False(pending.IsAnyBehind);
        Assert.Contains("markup-field__finding--warning", field.Find(".markup-field__findings li").ClassName);
    }
}
