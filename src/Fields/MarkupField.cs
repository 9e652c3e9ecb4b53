using System.Globalization;
using System.Text;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// An editable markup field: a script-driven code editor whose language is chosen with <see cref="Language"/>.
/// </summary>
/// <remarks>
/// <para>
/// The editor exists only while the field is being edited. It reports each edit back, and its buffer is pulled into the
/// value when the user pauses, when the editor loses focus, or when a caller asks through <see cref="CatchUpAsync"/>.
/// </para>
/// <para>
/// <see cref="Diagnostics"/> gives the findings the editor shows. They are also listed below it, and each entry is a button
/// that moves to that finding's line and column.
/// </para>
/// <para>
/// The field registers itself with the cascaded <see cref="PendingValues"/>, so the page can tell that an edit is still outstanding.
/// </para>
/// </remarks>
public sealed class MarkupField : FieldBase<string>, IPendingValue, IAsyncDisposable
{
    private Microsoft.AspNetCore.Components.ElementReference editor;

    private IJSObjectReference? script;
    private DotNetObjectReference<MarkupField>? self;

    // The editor is created on a render in which editing is on and destroyed when editing ends. While it exists,
    // changes in the disabled state, the attributes, the completions, the findings and a Value from outside the
    // editor are reconciled in place.
    private bool created;
    private bool creating;
    private bool ready;
    private bool wasDisabled;

    // Set when an edit applies to the editor. Cleared once the buffer has been pulled back with no edit since,
    // and when the editor is destroyed. While it is set, a render does not reload the editor from a Value that
    // differs from what the editor holds.
    private bool behind;

    // The count of edits that have applied to the editor. A pull compares it before and after reading, so an
    // edit made during the read leaves the field behind.
    private long edits;

    // The value the editor is known to hold (what it was loaded with, or was last pulled back). If Value differs
    // from this on a render, the change came from outside the editor.
    private string? known;

    // Set while the value is being pulled back, so that concurrent callers share one pull.
    private Task? catchingUp;

    // The attributes, completions and findings the editor was last given.
    private IReadOnlyDictionary<string, string>? attributesGiven;
    private IReadOnlyList<MarkupDiagnostic>? diagnosticsGiven;
    private IReadOnlyList<string>? completionsGiven;

    /// <summary>
    /// The findings the editor is to show. They are also listed below the editor, where each is a button that moves to the
    /// finding's line and column.
    /// </summary>
    [Parameter] public IReadOnlyList<MarkupDiagnostic>? Diagnostics { get; set; }

    /// <summary>
    /// Phrases offered in the editor's completion list.
    /// </summary>
    [Parameter] public IReadOnlyList<string>? Completions { get; set; }

    /// <summary>
    /// The editor's language. <see cref="MarkupLanguage.Html"/> gives HTML editing, and any other value gives plain text.
    /// It is read when the editor is created.
    /// </summary>
    [Parameter] public MarkupLanguage Language { get; set; } = MarkupLanguage.Html;

    /// <summary>
    /// The largest value accepted from the code editor, in bytes. A larger value is refused with a note and is not taken.
    /// Defaults to 2 MB.
    /// </summary>
    [Parameter] public long MaxSize { get; set; } = DefaultMaxSize;

    /// <summary>
    /// The editor's attributes as of the last render. They are compared with what the editor was last given, in order to reconcile it.
    /// </summary>
    private IReadOnlyDictionary<string, string> controlAttributes = new Dictionary<string, string>();

    /// <summary>
    /// The default <see cref="MaxSize"/>.
    /// </summary>
    public const long DefaultMaxSize = 2_097_152;

    /// <summary>The phrases handed to the editor script, mapped to the localization keys they are looked up with.</summary>
    private static readonly IReadOnlyDictionary<string, string> PhraseKeys = new Dictionary<string, string>
    {
        ["Completions"] = "MarkupField.Phrase.Completions",
        ["Control character"] = "MarkupField.Phrase.ControlCharacter",
        ["Diagnostics"] = "MarkupField.Phrase.Diagnostics",
        ["No diagnostics"] = "MarkupField.Phrase.NoDiagnostics",
        ["Selection deleted"] = "MarkupField.Phrase.SelectionDeleted",
        ["close"] = "MarkupField.Phrase.Close",
    };

    private const string Module = "./_content/Misadex.Web.Components/markup/misadex-markup.js";

    /// <summary>True while an edit has been applied but the user's buffer has not yet been pulled back. See <see cref="CatchUpAsync"/>.</summary>
    public bool IsBehind => behind;

    protected override FieldWidth KindWidth => FieldWidth.Full;

    protected override bool ShowsTheirs => false;

    /// <summary>
    /// True while the field is being edited. This is <see cref="FieldBase{T}.EditMode"/>, or else the enclosing cascade's edit mode,
    /// or else true. The code editor exists only while editing.
    /// </summary>
    private bool IsEditing => EditMode ?? InheritedEditMode ?? true;

    /// <summary>
    /// This is the cascaded registry the field reports outstanding edits to. It is read again on
    /// every parameter set.
    /// </summary>
    [CascadingParameter] private PendingValues? Pending { get; set; }

    [CascadingParameter(Name = "Misadex.Fields.EditMode")] private bool? InheritedEditMode { get; set; }

    /// <summary>The service the code editor is fetched from.</summary>
    [Inject] private IJSRuntime JavaScript { get; init; } = default!;

    [Inject] private IStringLocalizer<ComponentText> Text { get; init; } = default!;

    /// <summary>Why the user's buffer could not be pulled back, shown as the field's note. It is cleared by the next edit.</summary>
    private string? Refusal { get; set; }

    /// <summary>The value as read-only text, passed as the field's display.</summary>
    private RenderFragment? Shown =>
        string.IsNullOrWhiteSpace(Value) ? null : __builder =>
        {
            __builder.OpenElement(0, "pre");
            __builder.AddAttribute(1, "class", "markup-field__shown");
            __builder.AddContent(2, Value);
            __builder.CloseElement();
        };

    /// <summary>
    /// The icon a finding of the given severity is shown with.
    /// </summary>
    private static Glyph GlyphOf(MarkupSeverity severity) =>
        severity switch
        {
            MarkupSeverity.Error => Glyph.Failure,
            MarkupSeverity.Warning => Glyph.Warning,
            _ => Glyph.Information
        };

    /// <summary>
    /// These names are the severity strings passed to the editor script with each finding.
    /// </summary>
    private static string SeverityName(MarkupSeverity severity) =>
        severity switch
        {
            MarkupSeverity.Error => "error",
            MarkupSeverity.Warning => "warning",
            _ => "info"
        };

    /// <summary>
    /// The control's attributes as strings, leaving out null and false ones. The editor's own label, spell-check setting
    /// and disabled state are added to them.
    /// </summary>
    private IReadOnlyDictionary<string, string> ControlAttributes(FieldControl control)
    {
        // Null attributes and false booleans are left out, and true becomes "true". Other values
        // are converted with the invariant culture so that the text does not change with the
        // user's locale.
        var attributes = AttributesFor(control, "markup-field__content")
            .Where(attribute => attribute.Value is not null && (attribute.Value is not bool || (bool)attribute.Value))
            .ToDictionary(
                attribute => attribute.Key,
                attribute => attribute.Value is true
                    ? "true"
                    : Convert.ToString(attribute.Value, CultureInfo.InvariantCulture)!);
        // These are set after the copy, so they override any attribute of the same name.
        attributes["aria-label"] = Label;
        attributes["spellcheck"] = "false";
        if (Disabled)
        {
            attributes["aria-disabled"] = "true";
        }
        return attributes;
    }

    protected override void OnParametersSet()
    {
        // The field registers again when the cascaded PendingValues instance changes, and leaves
        // the old one so that it does not report to a page it is no longer on.
        if (!ReferenceEquals(registeredWith, Pending))
        {
            registeredWith?.Unregister(this);
            registeredWith = Pending;
            registeredWith?.Register(this);
        }
    }

    private PendingValues? registeredWith;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FormField>(0);
        builder.AddComponentParameter(1, "Change", Change);
        builder.AddComponentParameter(2, "Label", Label);
        builder.AddComponentParameter(3, "Hint", Hint);
        builder.AddComponentParameter(4, "Note", Note);
        builder.AddComponentParameter(5, "Error", Error);
        builder.AddComponentParameter(6, "Errors", Errors);
        builder.AddComponentParameter(7, "Field", Field);
        builder.AddComponentParameter(8, "Id", ControlId);
        builder.AddComponentParameter(9, "EditMode", EditMode);
        builder.AddComponentParameter(10, "Width", (FieldWidth?)EffectiveWidth);
        builder.AddComponentParameter(11, "Display", Shown);
        builder.AddAttribute(12, "ChildContent", (RenderFragment<FieldControl>)(control => content =>
        {
            // The attributes are captured here, during render, because OnAfterRenderAsync compares
            // them with what the editor was last given.
            controlAttributes = ControlAttributes(control);
            content.OpenElement(13, "div");
            content.AddAttribute(14, "class", "markup-field");
            content.OpenElement(15, "div");
            // The modifier class is added only while disabled. Otherwise a null is appended, which
            // leaves the base class followed by a space.
            content.AddAttribute(16, "class", "markup-field__editor " + (Disabled ? "markup-field__editor--disabled" : null));
            // aria-busy marks the editor area while it is being set up for editing.
            content.AddAttribute(17, "aria-busy", IsEditing && !ready ? "true" : null);
            content.AddElementReferenceCapture(18, reference => editor = reference);
            content.CloseElement();

            if (Refusal is not null)
            {
                content.OpenElement(19, "p");
                content.AddAttribute(20, "class", "markup-field__refusal");
                content.AddAttribute(21, "role", "status");
                content.OpenComponent<Icon>(22);
                content.AddComponentParameter(23, "Glyph", Glyph.Failure);
                content.CloseComponent();
                content.AddContent(24, " ");
                content.AddContent(25, Refusal);
                content.CloseElement();
            }

            var diagnostics = Diagnostics;
            if (diagnostics is { Count: > 0 })
            {
                content.OpenElement(26, "ul");
                content.AddAttribute(27, "class", "markup-field__findings");
                content.AddAttribute(28, "aria-label", Text["MarkupField.Findings", Label].Value);
                foreach (var diagnostic in diagnostics)
                {
                    content.OpenElement(29, "li");
                    // The severity's enum name, lowercased, forms the modifier class of each
                    // entry.
                    content.AddAttribute(30, "class", "markup-field__finding markup-field__finding--" + diagnostic.Severity.ToString().ToLowerInvariant());
                    content.OpenElement(31, "button");
                    content.AddAttribute(32, "type", "button");
                    content.AddAttribute(33, "class", "markup-field__finding-place");
                    // The buttons stay disabled until the editor has loaded its value, because
                    // goTo needs an editor to move in.
                    content.AddAttribute(34, "disabled", !ready);
                    content.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToAsync(diagnostic)));
                    content.OpenComponent<Icon>(36);
                    content.AddComponentParameter(37, "Glyph", GlyphOf(diagnostic.Severity));
                    content.CloseComponent();
                    content.AddMarkupContent(38, " ");
                    content.OpenElement(39, "span");
                    content.AddAttribute(40, "class", "markup-field__finding-severity");
                    // The localization key is built from the severity's enum name, so each
                    // severity needs its own entry.
                    content.AddContent(41, Text[$"MarkupField.{diagnostic.Severity}"].Value);
                    content.CloseElement();
                    content.AddMarkupContent(42, " ");
                    content.OpenElement(43, "span");
                    content.AddAttribute(44, "class", "markup-field__finding-at");
                    content.AddContent(45, Text["MarkupField.At", diagnostic.Line, diagnostic.Column].Value);
                    content.CloseElement();
                    content.CloseElement();
                    content.AddMarkupContent(46, " ");
                    content.OpenElement(47, "span");
                    content.AddAttribute(48, "class", "markup-field__finding-message");
                    content.AddContent(49, diagnostic.Message);
                    content.CloseElement();
                    content.CloseElement();
                }
                content.CloseElement();
            }

            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // During prerendering there is no JavaScript, so the editor is neither created nor
        // reconciled.
        if (!RendererInfo.IsInteractive)
        {
            return;
        }

        // The editor is created only while editing. When editing ends, it is destroyed.
        if (IsEditing && !created)
        {
            // Creation spans several awaits, and a render in between would start a second editor.
            // This guard makes such a render return early.
            if (creating)
            {
                return;
            }
            creating = true;

            // The module and the object reference are kept across destroy and create, so a field
            // that re-enters editing reuses them.
            script ??= await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);
            self ??= DotNetObjectReference.Create(this);
            // These record what the editor is created with, so the reconciliation below does not
            // resend them on this same render.
            attributesGiven = controlAttributes;
            completionsGiven = Completions;
            // Language is read only here, so changing it takes effect the next time the editor is
            // created.
            await script.InvokeVoidAsync(
                "create", editor, self,
                new
                {
                    language = Language == MarkupLanguage.Html ? "html" : "plain",
                    editable = !Disabled,
                    cooldown = 1000,
                    attributes = controlAttributes,
                    completions = Completions ?? Array.Empty<string>(),
                    phrases = PhraseKeys.ToDictionary(phrase => phrase.Key, phrase => Text[phrase.Value].Value)
                });

            created = true;
            creating = false;
            wasDisabled = Disabled;
            // The value is loaded before ready is set. Until then, finding buttons stay disabled
            // and no findings are sent.
            await LoadAsync(Value);
            // Clearing this forces the findings to be sent again after a load, because they point
            // into the text just loaded.
            diagnosticsGiven = null;
            ready = true;
            StateHasChanged();
        }
        else if (!IsEditing && created)
        {
            await DestroyAsync();
            return;
        }
        else if (created && !behind && !string.Equals(Value, known, StringComparison.Ordinal))
        {
            // A value that came from outside the editor is loaded only while no edit is outstanding.
            await LoadAsync(Value);
            diagnosticsGiven = null;
        }

        if (!created || script is null)
        {
            return;
        }

        if (wasDisabled != Disabled)
        {
            wasDisabled = Disabled;
            await script.InvokeVoidAsync("setEnabled", editor, !Disabled);
        }

        // The dictionary is rebuilt on every render, so only its content is compared. Ordering by
        // key makes the comparison ignore insertion order.
        if (attributesGiven is null
            || !attributesGiven.OrderBy(a => a.Key).SequenceEqual(controlAttributes.OrderBy(a => a.Key)))
        {
            attributesGiven = controlAttributes;
            await script.InvokeVoidAsync("setAttributes", editor, controlAttributes);
        }

        // Completions are compared by reference. A new list with the same phrases is resent, but a
        // list changed in place is not noticed.
        if (!ReferenceEquals(completionsGiven, Completions))
        {
            completionsGiven = Completions;
            await script.InvokeVoidAsync("setCompletions", editor, Completions ?? Array.Empty<string>());
        }

        // Findings are drawn once the editor exists and has loaded its value, since they point into that value.
        if (!ReferenceEquals(diagnosticsGiven, Diagnostics) && ready)
        {
            diagnosticsGiven = Diagnostics;
            await script.InvokeVoidAsync("setDiagnostics", editor,
                (Diagnostics ?? Array.Empty<MarkupDiagnostic>()).Select(diagnostic =>
                    new { line = diagnostic.Line, column = diagnostic.Column, severity = SeverityName(diagnostic.Severity), message = diagnostic.Message })
                .ToArray());
        }
    }

    /// <summary>Pulls the editor's buffer back into the value while an edit is outstanding. Concurrent callers share one pull.</summary>
    public Task CatchUpAsync()
    {
        // With nothing outstanding or no editor, there is nothing to pull and callers finish at
        // once.
        if (!behind || script is null || !created)
        {
            return Task.CompletedTask;
        }

        // The first caller starts the pull and later callers get the same task until PullAsync
        // clears it in its finally block. Without the shared task, two pulls could interleave and
        // apply their values out of order.
        return catchingUp ??= PullAsync();
    }

    /// <summary>Called by the editor script when an edit applies.</summary>
    [JSInvokable]
    public Task Edited()
    {
        // Pulls compare this count before and after their read.
        edits++;
        behind = true;
        // A new edit makes an earlier refusal out of date, so the note is removed.
        Refusal = null;
        // The page is told at once that an edit is now outstanding.
        registeredWith?.Notify();
        StateHasChanged();
        return Task.CompletedTask;
    }

    /// <summary>Called by the editor script when the user pauses typing.</summary>
    [JSInvokable]
    public Task Paused()
    {
        return CatchUpAsync();
    }

    /// <summary>Called by the editor script when the editor loses focus.</summary>
    [JSInvokable]
    public Task Left()
    {
        return CatchUpAsync();
    }

    private async Task GoToAsync(MarkupDiagnostic diagnostic)
    {
        // Clicks that arrive after the editor was destroyed do nothing.
        if (script is not null && created)
        {
            await script.InvokeVoidAsync("goTo", editor, diagnostic.Line, diagnostic.Column);
        }
    }

    /// <summary>
    /// editsAsked records the edit count before the read, for the comparison after it.
    /// </summary>
    private async Task PullAsync()
    {
        var editsAsked = edits;
        try
        {
            var text = await ReadAsync();
            // An edit that arrived while the buffer was being read leaves the field behind, so the
            // next pause or blur pulls again. If no edit came in, the field counts as caught up
            // even when the read is refused below.
            behind = edits != editsAsked;

            if (text is null)
            {
                // A refused buffer is not taken. Value and known stay as they were, so the next
                // render does not reload the editor, and the user's text stays on screen with the
                // note.
                Refusal = Text["MarkupField.TooLarge", SizeWords(MaxSize)];
                registeredWith?.Notify();
                StateHasChanged();
                return;
            }

            // known is set before ChangeAsync. When the new Value renders back, it then matches
            // known and is not pushed into the editor again.
            known = text;
            registeredWith?.Notify();
            await ChangeAsync(text);
            StateHasChanged();
        }
        finally
        {
            catchingUp = null;
        }
    }

    private async Task<string?> ReadAsync()
    {
        await using var content = await script!.InvokeAsync<IJSStreamReference>("content", editor);

        try
        {
            // The read is capped at MaxSize bytes. A larger buffer fails with one of the
            // exceptions caught below, and null is returned instead of any text.
            await using var stream = await content.OpenReadStreamAsync(MaxSize);
            using var reader = new StreamReader(stream, Encoding.UTF8);
            return await reader.ReadToEndAsync();
        }
        catch (Exception exception) when (exception is IOException or ArgumentOutOfRangeException or InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>Pushes <paramref name="value"/> into the editor.</summary>
    private async Task LoadAsync(string? value)
    {
        // known is set before the push, so a render during the await does not see the value as
        // coming from outside the editor.
        known = value;

        using var stream = new MemoryStream(Encoding.UTF8.GetBytes(value ?? string.Empty));
        // The stream stays open here because the using on the MemoryStream above disposes it after
        // the call.
        using var reference = new DotNetStreamReference(stream, leaveOpen: true);
        await script!.InvokeVoidAsync("load", editor, reference);
    }

    private async Task DestroyAsync()
    {
        // Before the dispose is awaited: anything that re-renders while it is in flight must read the
        // field as having no document behind it.
        created = false;
        ready = false;
        behind = false;
        attributesGiven = null;
        diagnosticsGiven = null;
        registeredWith?.Notify();
        if (script is not null)
        {
            await script.InvokeVoidAsync("dispose", editor);
        }
    }

    /// <summary>
    /// Sizes of 1024 and above are divided by 1024 for kB or by 1024 * 1024 for MB. For example,
    /// 2_097_152 gives "2 MB", 1_572_864 gives "1.5 MB" and 2048 gives "2 kB". Whole megabytes show
    /// no decimal place.
    /// </summary>
    private static string SizeWords(long bytes) =>
        bytes >= 1024 * 1024
            ? ((double)bytes / (1024 * 1024)).ToString(bytes % (1024 * 1024) == 0 ? "0" : "0.0", CultureInfo.CurrentCulture) + " MB"
            : bytes >= 1024
                ? ((double)bytes / 1024).ToString("0", CultureInfo.CurrentCulture) + " kB"
                : bytes.ToString(CultureInfo.CurrentCulture) + " B";

    public async ValueTask DisposeAsync()
    {
        // The field leaves PendingValues first, so the page does not count it as pending after
        // disposal.
        registeredWith?.Unregister(this);
        registeredWith = null;

        try
        {
            if (script is not null)
            {
                if (created)
                {
                    // The editor instance is disposed only if one exists, and the module reference
                    // is released after it.
                    await script.InvokeVoidAsync("dispose", editor);
                }
                await script.DisposeAsync();
            }
        }
        catch (JSDisconnectedException)
        {
            // The circuit is gone, so there is nothing left to dispose on the page.
        }

        // The object reference is released last, after the script can no longer call back into the
        // field.
        self?.Dispose();
    }
}
