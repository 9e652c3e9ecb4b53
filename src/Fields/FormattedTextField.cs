/*
 * Provides a rich text field whose editing runs in a browser script module and whose stored value
 * is sanitised HTML. In read mode it shows the value through the FormattedText component. In edit
 * mode, OnAfterRenderAsync imports the module, creates the editor on the captured toolbar and
 * editable elements, and loads the sanitised value into it. The script calls back through the
 * JSInvokable methods: Edited marks the field behind, and Paused, Left or an outside CatchUpAsync
 * start one shared pull. That pull reads the content, restores picture keys from the pictures map,
 * sanitises the text and passes it to ChangeAsync. The edits counter, behind flag and known text
 * decide when to pull again or reload, and a cascading PendingValues is notified as that state
 * moves.
 */
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Misadex.Application.FormattedText;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Misadex.Web.Components.Fields;

// A rich text field: editable formatted text, written as sanitised HTML.
public sealed partial class FormattedTextField : FieldBase<string>, IPendingValue, IAsyncDisposable
{
    /// <summary>
    /// Default cap of 8 × 1024 × 1024 = 8,388,608 bytes, so MaxSize starts there; SizeWords shows
    /// it as "8 MB".
    /// </summary>
    public const long DefaultMaxSize = 8L * 1024 * 1024;

    /// <summary>
    /// Imported once, on the first interactive render in edit mode, and kept across later destroy
    /// and create cycles.
    /// </summary>
    private const string Module = "./_content/Misadex.Web.Components/formatted-text/misadex-formatted-text.js";

    /// <summary>
    /// Every toolbar formatting choice; Tools shows only those whose Element the effective rules
    /// keep. The two headings share the "heading" command and differ only by Value, and indent and
    /// outdent depend on "li" and do not toggle.
    /// </summary>
    private static readonly IReadOnlyList<ToolChoice> Formatting =
    [
        new ToolChoice("bold", null, Glyph.Bold, "FormattedTextField.Bold", true, "b"),
        new ToolChoice("italic", null, Glyph.Italic, "FormattedTextField.Italic", true, "i"),
        new ToolChoice("underline", null, Glyph.Underline, "FormattedTextField.Underline", true, "u", true),
        new ToolChoice("strike", null, Glyph.Strikethrough, "FormattedTextField.Strike", true, "s", true),
        new ToolChoice("heading", "H3", Glyph.Heading, "FormattedTextField.Heading", true, "h3", true),
        new ToolChoice("heading", "H4", Glyph.Subheading, "FormattedTextField.Subheading", true, "h4", true),
        new ToolChoice("bulleted", null, Glyph.BulletedList, "FormattedTextField.Bulleted", true, "ul"),
        new ToolChoice("numbered", null, Glyph.NumberedList, "FormattedTextField.Numbered", true, "ol"),
        new ToolChoice("indent", null, Glyph.Indent, "FormattedTextField.Indent", false, "li", true),
        new ToolChoice("outdent", null, Glyph.Outdent, "FormattedTextField.Outdent", false, "li", true),
        new ToolChoice("quote", null, Glyph.Quote, "FormattedTextField.Quote", true, "blockquote", true),
        new ToolChoice("code", null, Glyph.Code, "FormattedTextField.Code", true, "code", true),
    ];

    /// <summary>
    /// Maps a picture key (see PictureKey) to its full data: address; Hold only adds or overwrites
    /// entries, so keys stay resolvable for later pulls.
    /// </summary>
    private readonly Dictionary<string, string> pictures = new(StringComparer.Ordinal);

    private ElementReference editable;
    private ElementReference toolbar;
    private IJSObjectReference script;
    private DotNetObjectReference<FormattedTextField> self;
    /// <summary>
    /// Set once the script's create call has returned; DestroyAsync clears it when edit mode ends.
    /// </summary>
    private bool created;
    /// <summary>
    /// True while create is awaited, because another after-render pass can arrive during those
    /// awaits and must not create a second editor.
    /// </summary>
    private bool creating;
    /// <summary>
    /// Becomes true only after the first load, and until then the editable element carries
    /// aria-busy.
    /// </summary>
    private bool ready;
    private bool allTools;
    /// <summary>
    /// True from the first Edited call until a pull finishes with no newer edit counted; while
    /// true, an outside Value change does not reload the editor.
    /// </summary>
    private bool behind;
    /// <summary>
    /// Counts Edited calls, so PullAsync can tell whether an edit arrived during its awaits.
    /// </summary>
    private long edits;
    private bool wasDisabled;
    /// <summary>
    /// The text the editor is taken to hold, compared ordinally with Value after each render to
    /// decide whether to reload.
    /// </summary>
    private string known;
    /// <summary>
    /// The pull in progress, shared by concurrent CatchUpAsync calls and reset when that pull ends.
    /// </summary>
    private Task catchingUp;
    /// <summary>
    /// The Rules instance the cached sanitiser was built from.
    /// </summary>
    private FormattedTextRules sanitiserFor;
    private FormattedTextSanitiser sanitiser;
    private PendingValues registeredWith;

    [Parameter]
    public IReadOnlyList<TextLinkRule> LinkRules { get; set; }

    [Parameter]
    public FormattedTextRules Rules { get; set; }

    [Parameter]
    public long MaxSize { get; set; } = DefaultMaxSize;

    [CascadingParameter]
    private PendingValues Pending { get; set; }

    [CascadingParameter(Name = "Misadex.Fields.EditMode")]
    private bool? InheritedEditMode { get; set; }

    [Inject]
    private IJSRuntime JavaScript { get; set; }

    [Inject]
    private IServiceProvider Services { get; set; }

    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; }

    public bool IsBehind => behind;

    protected override FieldWidth KindWidth => FieldWidth.Full;

    protected override bool ShowsTheirs => false;

    /// <summary>
    /// An explicit EditMode wins, then the cascaded edit mode, and with neither the field edits.
    /// </summary>
    private bool IsEditing => EditMode ?? InheritedEditMode ?? true;

    /// <summary>
    /// Message shown under the editor; the next Edited call clears it.
    /// </summary>
    private string Refusal { get; set; }

    /// <summary>
    /// Caches a sanitiser per Rules instance, compared by reference, so new rules must come as a
    /// new object to take effect. Without Rules it uses a registered FormattedTextSanitiser or the
    /// default one.
    /// </summary>
    private FormattedTextSanitiser Sanitiser
    {
        get
        {
            FormattedTextRules rules = Rules;
            if (rules != null)
            {
                if (!ReferenceEquals(sanitiserFor, rules))
                {
                    sanitiserFor = rules;
                    sanitiser = new FormattedTextSanitiser(rules);
                }
                return sanitiser;
            }
            return Services.GetService<FormattedTextSanitiser>() ?? FormattedTextSanitiser.Default;
        }
    }

    private FormattedTextRules EffectiveRules => Sanitiser.Rules;

    /// <summary>
    /// Filters lazily, so the list follows the effective rules on every render.
    /// </summary>
    private IEnumerable<ToolChoice> Tools => Formatting.Where(tool => EffectiveRules.Keeps(tool.Element));

    private bool OffersLinks => EffectiveRules.Keeps("a");

    /// <summary>
    /// Colour tools appear only when the rules keep the matching CSS property, not an element.
    /// </summary>
    private bool OffersTextColour => EffectiveRules.CssProperties.Contains("color");

    private bool OffersHighlight => EffectiveRules.CssProperties.Contains("background-color");

    private bool OffersPictures => EffectiveRules.Keeps("img");

    private bool OffersTables => EffectiveRules.Keeps("table");

    private string LinkFormId => ControlId + "-link";

    private string LinkAddressId => ControlId + "-link-address";

    private string LinkRefusalId => ControlId + "-link-refusal";

    private string TextColourId => ControlId + "-text-colour";

    private string HighlightId => ControlId + "-highlight";

    /// <summary>
    /// Gives no display fragment for a null, empty or whitespace value; otherwise it renders the
    /// raw Value with LinkRules through FormattedText.
    /// </summary>
    private RenderFragment Shown
    {
        get
        {
            if (string.IsNullOrWhiteSpace(Value))
            {
                return null;
            }
            return builder =>
            {
                builder.OpenComponent<Controls.FormattedText>(0);
                builder.AddComponentParameter(1, "Html", Value);
                builder.AddComponentParameter(2, "LinkRules", LinkRules);
                builder.CloseComponent();
            };
        }
    }

    private void ToggleAllTools()
    {
        allTools = !allTools;
    }

    /// <summary>
    /// For a colour value "#c00" this yields "--formatted-text-swatch: #c00"; an empty or null
    /// value yields an empty style.
    /// </summary>
    private static string SwatchStyle(PaletteColour colour)
    {
        return string.IsNullOrEmpty(colour.Value) ? string.Empty : "--formatted-text-swatch: " + colour.Value;
    }

    /// <summary>
    /// Copies the attributes AttributesFor gives the control and adds the textbox roles, so the
    /// editable element keeps the id and other control attributes.
    /// </summary>
    private IReadOnlyDictionary<string, object> EditableAttributes(FieldControl control)
    {
        var attributes = new Dictionary<string, object>(AttributesFor(control, "field-control formatted-text formatted-text-field__editable"))
        {
            ["role"] = "textbox",
            ["aria-multiline"] = "true",
            ["aria-label"] = Label,
            ["spellcheck"] = "true",
        };
        if (Disabled)
        {
            attributes["aria-disabled"] = "true";
        }
        if (IsEditing && !ready)
        {
            attributes["aria-busy"] = "true";
        }
        return attributes;
    }

    /// <summary>
    /// Moves registration only when the cascaded instance changes, unregistering from the old one
    /// first so the field is never held by two.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (!ReferenceEquals(registeredWith, Pending))
        {
            registeredWith?.Unregister(this);
            registeredWith = Pending;
            registeredWith?.Register(this);
        }
    }

    /// <summary>
    /// Static and prerendered passes cannot call the script, so they do nothing.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!RendererInfo.IsInteractive)
        {
            return;
        }

        // First interactive pass in edit mode: import, create, load, then mark ready.
        if (IsEditing && !created)
        {
            if (creating)
            {
                return;
            }
            creating = true;
            // The ??= keeps the module and self reference when the editor is recreated after
            // leaving and re-entering edit mode.
            script ??= await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);
            self ??= DotNetObjectReference.Create(this);
            // Schemes go lowercased, so a rule scheme "HTTPS" is sent as "https".
            await script.InvokeVoidAsync("create", editable, toolbar, self, new
            {
                maxImageBytes = EffectiveRules.MaxImageBytes,
                enabled = !Disabled,
                pause = 1000,
                schemes = EffectiveRules.Schemes.Select(scheme => scheme.ToLowerInvariant()).ToArray(),
            });
            created = true;
            creating = false;
            // The enabled state went with the create options, so it is recorded here and the check
            // below does not resend it.
            wasDisabled = Disabled;
            await LoadAsync(Value);
            ready = true;
            // Re-render so aria-busy is dropped now that the editor holds the value.
            StateHasChanged();
        }
        else if (!IsEditing && created)
        {
            // Leaving edit mode disposes the editor in the script, and the return skips the
            // enabled sync for an editor that no longer exists.
            await DestroyAsync();
            return;
        }
        else if (created && !behind && !string.Equals(Value, known, StringComparison.Ordinal))
        {
            await LoadAsync(Value);
        }

        // Pushes a change of Disabled to a live editor only when it differs from what was last
        // sent.
        if (created && script != null && wasDisabled != Disabled)
        {
            wasDisabled = Disabled;
            await script.InvokeVoidAsync("setEnabled", editable, !Disabled);
        }
    }

    /// <summary>
    /// Completes at once when nothing is pending or there is no editor; otherwise every caller
    /// awaits the same pull.
    /// </summary>
    public Task CatchUpAsync()
    {
        if (!behind || script == null || !created)
        {
            return Task.CompletedTask;
        }
        return catchingUp ??= PullAsync();
    }

    [JSInvokable]
    public Task Edited()
    {
        edits++;
        behind = true;
        Refusal = null;
        registeredWith?.Notify();
        StateHasChanged();
        return Task.CompletedTask;
    }

    [JSInvokable]
    public Task Paused() => CatchUpAsync();

    [JSInvokable]
    public Task Left() => CatchUpAsync();

    [JSInvokable]
    public async Task<DotNetStreamReference> Paste(IJSStreamReference fragment)
    {
        string html;
        try
        {
            await using Stream stream = await fragment.OpenReadStreamAsync(MaxSize);
            using var reader = new StreamReader(stream, Encoding.UTF8);
            html = await reader.ReadToEndAsync();
        }
        catch (Exception exception) when (exception is IOException or ArgumentOutOfRangeException or InvalidOperationException)
        {
            Refusal = Text["FormattedTextField.PasteTooLarge", SizeWords(MaxSize)];
            StateHasChanged();
            html = string.Empty;
        }
        string clean = Sanitiser.Sanitise(html);
        return new DotNetStreamReference(new MemoryStream(Encoding.UTF8.GetBytes(clean)), leaveOpen: false);
    }

    [JSInvokable]
    public Task PictureRefused(string why, long bytes)
    {
        // The reason "type" gives the not-a-picture message and any other reason the size message;
        // for example, 3,500,000 bytes becomes "3.3 MB".
        Refusal = why == "type"
            ? Text["FormattedTextField.NotAPicture"]
            : Text["FormattedTextField.PictureTooLarge", SizeWords(bytes), SizeWords(EffectiveRules.MaxImageBytes)];
        StateHasChanged();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Reads the editor in two steps. It first asks for content where known pictures stay as
    /// "misadex-picture:" keys. Only when a key has no held address does it read the whole content
    /// again. edits is taken before the first await, so a later Edited call leaves behind true and
    /// a further pull picks up the newer text.
    /// </summary>
    private async Task PullAsync()
    {
        // Snapshot taken before the first await; see the summary above.
        long editsAsked = edits;
        try
        {
            string html = await ReadAsync(false);
            // A full restore avoids the second, whole read.
            if (html != null && WithPictures(html) is string restored)
            {
                html = restored;
            }
            else if (html != null)
            {
                html = await ReadAsync(true);
            }

            // Set before the null check, so a newer edit during the reads keeps the field behind.
            behind = edits != editsAsked;
            // Null means a read failed or went over MaxSize, so the value and known are left as
            // they were.
            if (html == null)
            {
                Refusal = Text["FormattedTextField.TooLarge", SizeWords(MaxSize)];
                registeredWith?.Notify();
                StateHasChanged();
                return;
            }

            // Holds addresses from the raw read before sanitising, so the next pull can resolve
            // their keys.
            Hold(html);
            string clean = Sanitiser.Sanitise(html);
            // Set before ChangeAsync, so when Value returns as this text the after-render check
            // finds them equal and does not reload the editor.
            known = clean;
            registeredWith?.Notify();
            await ChangeAsync(clean);
            StateHasChanged();
        }
        finally
        {
            // Cleared even if the pull throws, so the next CatchUpAsync can start a new one.
            catchingUp = null;
        }
    }

    /// <summary>
    /// Asks the script for the content as a stream, whole or with picture keys. It returns null
    /// when opening or reading the stream fails, including content over MaxSize.
    /// </summary>
    private async Task<string> ReadAsync(bool whole)
    {
        await using IJSStreamReference content = await script.InvokeAsync<IJSStreamReference>("content", editable, whole);
        try
        {
            await using Stream stream = await content.OpenReadStreamAsync(MaxSize);
            using var reader = new StreamReader(stream, Encoding.UTF8);
            return await reader.ReadToEndAsync();
        }
        catch (Exception exception) when (exception is IOException or ArgumentOutOfRangeException or InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>
    /// Swaps each "misadex-picture:" key back to the data address held for it. Returns null if any
    /// key is unknown, so the caller falls back to a whole read instead of saving a broken
    /// reference.
    /// </summary>
    private string WithPictures(string html)
    {
        bool missing = false;
        // Each match is rebuilt as a complete double-quoted src attribute around the held address.
        string restored = PictureReference().Replace(html, match =>
        {
            if (pictures.TryGetValue(match.Groups["key"].Value, out string address))
            {
                return "src=\"" + address + "\"";
            }
            missing = true;
            // An unknown key is left in place and flags the whole result as unusable.
            return match.Value;
        });
        return missing ? null : restored;
    }

    /// <summary>
    /// Keys depend only on the address, so the same picture held twice overwrites the same entry.
    /// </summary>
    private void Hold(string html)
    {
        foreach (Match match in PictureAddress().Matches(html))
        {
            string address = match.Groups["address"].Value;
            pictures[PictureKey(address)] = address;
        }
    }

    /// <summary>
    /// A SHA-256 hash is 32 bytes, which unpadded URL-safe base64 turns into 43 characters drawn
    /// only from A–Z, a–z, 0–9, "-" and "_", the set PictureReference matches.
    /// </summary>
    private static string PictureKey(string address)
    {
        return Base64Url.EncodeToString(SHA256.HashData(Encoding.UTF8.GetBytes(address)));
    }

    /// <summary>
    /// Matches only double-quoted src attributes holding a key.
    /// </summary>
    [GeneratedRegex("src=\"misadex-picture:(?<key>[A-Za-z0-9_-]+)\"", RegexOptions.CultureInvariant)]
    private static partial Regex PictureReference();

    /// <summary>
    /// Captures a data:image address up to its closing double quote.
    /// </summary>
    [GeneratedRegex("src=\"(?<address>data:image/[^\"]+)\"", RegexOptions.CultureInvariant)]
    private static partial Regex PictureAddress();

    /// <summary>
    /// Sends the value sanitised for showing, with colours as properties, but records the raw value
    /// as known, because known is compared with Value. The pictures in the sent text are held so
    /// their keys resolve on the next pull.
    /// </summary>
    private async Task LoadAsync(string value)
    {
        string html = Sanitiser.SanitiseForShowing(value, new FormattedTextShowing { ColoursAsProperties = true });
        known = value;
        Hold(html);
        using var stream = new MemoryStream(Encoding.UTF8.GetBytes(html));
        using var reference = new DotNetStreamReference(stream, leaveOpen: true);
        await script.InvokeVoidAsync("load", editable, reference);
    }

    /// <summary>
    /// Resets the flags, so a return to edit mode creates and loads a fresh editor and any unpulled
    /// edits are dropped. The script module itself is kept.
    /// </summary>
    private async Task DestroyAsync()
    {
        created = false;
        ready = false;
        behind = false;
        registeredWith?.Notify();
        if (script != null)
        {
            await script.InvokeVoidAsync("dispose", editable);
        }
    }

    /// <summary>
    /// Examples: 1,048,576 gives "1 MB", 1,572,864 gives "1.5 MB", 1,500 gives "1 kB" and 512 gives
    /// "512 B"; the decimal separator follows the current culture.
    /// </summary>
    private static string SizeWords(long bytes)
    {
        if (bytes >= 1048576L)
        {
            string format = bytes % 1048576L == 0L ? "0" : "0.0";
            return (bytes / 1048576d).ToString(format, CultureInfo.CurrentCulture) + " MB";
        }
        if (bytes >= 1024L)
        {
            return (bytes / 1024d).ToString("0", CultureInfo.CurrentCulture) + " kB";
        }
        return bytes.ToString(CultureInfo.CurrentCulture) + " B";
    }

    /// <summary>
    /// Unregisters first, then disposes the editor if one exists and then the module.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        registeredWith?.Unregister(this);
        registeredWith = null;
        try
        {
            if (script != null)
            {
                if (created)
                {
                    await script.InvokeVoidAsync("dispose", editable);
                }
                await script.DisposeAsync();
            }
        }
        catch (JSDisconnectedException)
        {
            // The browser is gone, so there is nothing left to clean up there.
        }
        // Outside the try, so the self reference is released even when the browser has
        // disconnected.
        self?.Dispose();
    }

    /// <summary>
    /// Wraps everything in FormField, which gets the display fragment for read mode and an editor
    /// fragment that receives the FieldControl.
    /// </summary>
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
        // The editor fragment is built for the FieldControl FormField passes, so the editable
        // element gets that control's attributes.
        builder.AddComponentParameter(12, "ChildContent", (RenderFragment<FieldControl>)(control => content => BuildEditor(content, control)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays out the toolbar with its popovers and the hidden file input, then the editable element
    /// and any refusal. Fixed sequence numbers keep the renderer's diffing stable across renders.
    /// </summary>
    private void BuildEditor(RenderTreeBuilder builder, FieldControl control)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "formatted-text-field");

        builder.OpenElement(2, "div");
        // The modifier class is added only while all tools are shown.
        builder.AddAttribute(3, "class", "formatted-text-field__toolbar " + (allTools ? "formatted-text-field__toolbar--all" : null));
        builder.AddAttribute(4, "role", "toolbar");
        builder.AddAttribute(5, "aria-label", Text["FormattedTextField.Toolbar", Label].Value);
        builder.AddAttribute(6, "aria-controls", ControlId);
        // The captured toolbar element is what create receives alongside the editable one.
        builder.AddElementReferenceCapture(7, reference => toolbar = reference);

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "formatted-text-field__group");
        foreach (ToolChoice tool in Tools)
        {
            builder.OpenComponent<FormattedTextTool>(10);
            builder.AddComponentParameter(11, "Command", tool.Command);
            builder.AddComponentParameter(12, "Value", tool.Value);
            builder.AddComponentParameter(13, "Glyph", tool.Glyph);
            builder.AddComponentParameter(14, "Words", Text[tool.Words].Value);
            builder.AddComponentParameter(15, "Toggles", tool.Toggles);
            builder.AddComponentParameter(16, "Rare", tool.Rare);
            builder.AddComponentParameter(17, "Disabled", Disabled);
            builder.CloseComponent();
        }
        if (OffersLinks)
        {
            AddTool(builder, 18, Glyph.Link, "FormattedTextField.Link", opens: LinkFormId);
            // Whitespace between inline buttons.
            builder.AddMarkupContent(19, "\n");
            AddTool(builder, 20, Glyph.Unlink, "FormattedTextField.Unlink", command: "unlink", rare: true);
        }
        if (OffersTextColour)
        {
            AddTool(builder, 21, Glyph.TextColour, "FormattedTextField.TextColour", opens: TextColourId, rare: true);
        }
        if (OffersHighlight)
        {
            AddTool(builder, 22, Glyph.Highlight, "FormattedTextField.Highlight", opens: HighlightId, rare: true);
        }
        if (OffersPictures)
        {
            AddTool(builder, 23, Glyph.Picture, "FormattedTextField.Picture", command: "picture");
        }
        if (OffersTables)
        {
            AddTool(builder, 24, Glyph.Table, "FormattedTextField.Table", command: "table", rare: true);
        }
        AddTool(builder, 25, Glyph.ClearFormatting, "FormattedTextField.Clear", command: "clear", rare: true);
        builder.AddMarkupContent(26, "\n");
        AddTool(builder, 27, Glyph.Undo, "FormattedTextField.Undo", command: "undo");
        builder.AddMarkupContent(28, "\n");
        AddTool(builder, 29, Glyph.Redo, "FormattedTextField.Redo", command: "redo", rare: true);
        builder.AddMarkupContent(30, "\n");

        builder.OpenElement(31, "button");
        builder.AddAttribute(32, "type", "button");
        builder.AddAttribute(33, "class", "icon-control formatted-text-field__tool formatted-text-field__more");
        // Marks the more button as a toolbar tool through a data attribute.
        builder.AddAttribute(34, "data-tool");
        builder.AddAttribute(35, "aria-label", Text["FormattedTextField.More"].Value);
        builder.AddAttribute(36, "aria-expanded", allTools ? "true" : "false");
        builder.AddAttribute(37, "disabled", Disabled);
        builder.AddAttribute(38, "tabindex", "-1");
        // Toggling only flips allTools, which changes the toolbar class, aria-expanded and the
        // icon on the next render.
        builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAllTools));
        builder.OpenComponent<Icon>(40);
        builder.AddComponentParameter(41, "Glyph", allTools ? Glyph.ShowLess : Glyph.More);
        builder.CloseComponent();
        builder.AddMarkupContent(42, "\n");
        builder.OpenElement(43, "span");
        builder.AddAttribute(44, "class", "icon-control__label");
        builder.AddContent(45, Text["FormattedTextField.More"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Table tools are rendered hidden and marked with data-in-table.
        if (OffersTables)
        {
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "formatted-text-field__group formatted-text-field__group--table");
            builder.AddAttribute(48, "data-in-table");
            builder.AddAttribute(49, "hidden");
            builder.AddAttribute(50, "role", "group");
            builder.AddAttribute(51, "aria-label", Text["FormattedTextField.TableTools"].Value);
            AddTool(builder, 52, Glyph.RowAdd, "FormattedTextField.RowAdd", command: "row-add");
            builder.AddMarkupContent(53, "\n");
            AddTool(builder, 54, Glyph.ColumnAdd, "FormattedTextField.ColumnAdd", command: "column-add");
            builder.AddMarkupContent(55, "\n");
            AddTool(builder, 56, Glyph.RowDelete, "FormattedTextField.RowDelete", command: "row-delete");
            builder.AddMarkupContent(57, "\n");
            AddTool(builder, 58, Glyph.ColumnDelete, "FormattedTextField.ColumnDelete", command: "column-delete");
            builder.AddMarkupContent(59, "\n");
            AddTool(builder, 60, Glyph.Delete, "FormattedTextField.TableDelete", command: "table-delete");
            builder.CloseElement();
        }

        if (OffersLinks)
        {
            // The link popover is opened by the link tool through Opens; its refusal paragraph
            // starts hidden and describes the address input.
            builder.OpenElement(61, "form");
            builder.AddAttribute(62, "id", LinkFormId);
            builder.AddAttribute(63, "class", "formatted-text-field__popover");
            builder.AddAttribute(64, "popover");
            builder.OpenElement(65, "label");
            builder.AddAttribute(66, "class", "formatted-text-field__popover-label");
            builder.AddAttribute(67, "for", LinkAddressId);
            builder.AddContent(68, Text["FormattedTextField.LinkAddress"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(69, "\n");
            builder.OpenElement(70, "input");
            builder.AddAttribute(71, "id", LinkAddressId);
            builder.AddAttribute(72, "class", "field-control");
            builder.AddAttribute(73, "name", "address");
            builder.AddAttribute(74, "type", "text");
            builder.AddAttribute(75, "autocomplete", "off");
            builder.AddAttribute(76, "aria-describedby", LinkRefusalId);
            builder.CloseElement();
            builder.AddMarkupContent(77, "\n");
            builder.OpenElement(78, "p");
            builder.AddAttribute(79, "id", LinkRefusalId);
            builder.AddAttribute(80, "class", "formatted-text-field__refusal");
            builder.AddAttribute(81, "data-link-refusal");
            builder.AddAttribute(82, "hidden");
            builder.OpenComponent<Icon>(83);
            builder.AddComponentParameter(84, "Glyph", Glyph.Failure);
            builder.CloseComponent();
            builder.AddContent(85, " ");
            builder.AddContent(86, Text["FormattedTextField.LinkRefused"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(87, "\n");
            builder.OpenComponent<Button>(88);
            builder.AddComponentParameter(89, "Kind", (ButtonKind?)ButtonKind.Primary);
            builder.AddComponentParameter(90, "Glyph", (Glyph?)Glyph.Link);
            builder.AddComponentParameter(91, "type", "submit");
            builder.AddComponentParameter(92, "ChildContent", (RenderFragment)(content => content.AddContent(0, Text["FormattedTextField.LinkInsert"].Value)));
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (OffersTextColour)
        {
            // Each palette is a popover opened by the matching tool through its id.
            AddPalette(builder, 93, TextColourId, "FormattedTextField.TextColour", "text-colour", FormattedTextPalette.TextColours);
        }
        if (OffersHighlight)
        {
            AddPalette(builder, 94, HighlightId, "FormattedTextField.Highlight", "highlight", FormattedTextPalette.Highlights);
        }

        if (OffersPictures)
        {
            // A hidden file input for picture choice, limited to PNG, JPEG, GIF and WebP and
            // allowing several files.
            builder.OpenElement(95, "input");
            builder.AddAttribute(96, "type", "file");
            builder.AddAttribute(97, "accept", "image/png,image/jpeg,image/gif,image/webp");
            builder.AddAttribute(98, "multiple");
            builder.AddAttribute(99, "hidden");
            builder.AddAttribute(100, "data-pictures");
            builder.AddAttribute(101, "aria-label", Text["FormattedTextField.Picture"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(102, "\n");
        builder.OpenElement(103, "div");
        // Rendered last so every script call can target this element through the captured
        // reference.
        builder.AddMultipleAttributes(104, EditableAttributes(control));
        builder.AddElementReferenceCapture(105, reference => editable = reference);
        builder.CloseElement();

        // Shown as a status so assistive technology announces refusals from paste, picture or
        // pull.
        if (Refusal != null)
        {
            builder.OpenElement(106, "p");
            builder.AddAttribute(107, "class", "formatted-text-field__refusal");
            builder.AddAttribute(108, "role", "status");
            builder.OpenComponent<Icon>(109);
            builder.AddComponentParameter(110, "Glyph", Glyph.Failure);
            builder.CloseComponent();
            builder.AddContent(111, " ");
            builder.AddContent(112, Refusal);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// A region gives the tool its own sequence numbers 0 to 6, so they never clash with the
    /// caller's. Optional parameters are added only when set, so FormattedTextTool keeps its own
    /// defaults for the rest.
    /// </summary>
    private void AddTool(RenderTreeBuilder builder, int sequence, Glyph glyph, string words, string command = null, string opens = null, bool rare = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<FormattedTextTool>(0);
        if (rare)
        {
            builder.AddComponentParameter(1, "Rare", true);
        }
        if (command != null)
        {
            builder.AddComponentParameter(2, "Command", command);
        }
        if (opens != null)
        {
            builder.AddComponentParameter(3, "Opens", opens);
        }
        builder.AddComponentParameter(4, "Glyph", glyph);
        builder.AddComponentParameter(5, "Words", Text[words].Value);
        builder.AddComponentParameter(6, "Disabled", Disabled);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Also wrapped in a region; each swatch carries its command and colour value as data
    /// attributes and its localised name as text.
    /// </summary>
    private void AddPalette(RenderTreeBuilder builder, int sequence, string id, string words, string command, IEnumerable<PaletteColour> colours)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", id);
        builder.AddAttribute(2, "class", "formatted-text-field__popover formatted-text-field__palette");
        builder.AddAttribute(3, "popover");
        builder.AddAttribute(4, "role", "group");
        builder.AddAttribute(5, "aria-label", Text[words].Value);
        foreach (PaletteColour colour in colours)
        {
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "type", "button");
            builder.AddAttribute(8, "class", "formatted-text-field__swatch");
            builder.AddAttribute(9, "data-command", command);
            builder.AddAttribute(10, "data-value", colour.Value);
            builder.AddAttribute(11, "style", SwatchStyle(colour));
            builder.AddMarkupContent(12, "<span class=\"formatted-text-field__swatch-colour\" aria-hidden=\"true\"></span>");
            builder.AddContent(13, Text[colour.Words].Value);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Element is the HTML element the rules must keep for the tool to appear; Rare defaults to
    /// false.
    /// </summary>
    private sealed record ToolChoice(string Command, string Value, Glyph Glyph, string Words, bool Toggles, string Element, bool Rare = false);
}
