using System.Collections.Generic;
using System.Threading.Tasks;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Shortcuts;
using Misadex.Web.Components.Tables;
using Misadex.Web.Components.Fields;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.DependencyInjection;

namespace Misadex.Web.Components.Controls;

/// <summary>
/// A button, or a link drawn as one, that can say why it is unavailable and carry a keyboard shortcut.
/// </summary>
public sealed partial class Button : ComponentBase, IDisposable
{
    /// <summary>
    /// The id naming the caption telling the reviewer why the button is disabled.
    /// </summary>
    private string ReasonId { get; } = $"misadex-reason-{Interlocked.Increment(ref lastReason)}";
    /// <summary>
    /// Shared by every button in the process, so each instance draws a distinct reason id;
    /// Interlocked keeps two buttons created at once from taking the same number.
    /// </summary>
    private static long lastReason;

    /// <summary>
    /// Held so the previous registration can be disposed when the shortcut changes or the button
    /// goes away.
    /// </summary>
    private IDisposable? shortcutRegistration;
    /// <summary>
    /// The shortcut last registered, compared on each parameter set so an unchanged shortcut is not
    /// registered again.
    /// </summary>
    private KeyboardShortcut? shortcutRegistered;

    /// <summary>
    /// What the button does and what a reviewer reads from its appearance and position.
    /// </summary>
    [Parameter, EditorRequired]
    public ButtonKind? Kind { get; set; }

    /// <summary>
    /// Where a reviewer goes when they press the button.
    /// </summary>
    /// <value>
    /// When set the button renders as a link.
    /// </value>
    [Parameter]
    public string? Href { get; set; }

    /// <summary>
    /// Asks that the button leaves the application when it is pressed.
    /// </summary>
    /// <value>
    /// When true a button that navigates opens on <c>_top</c>. A button without an <see cref="Href"/> refuses it.
    /// </value>
    [Parameter]
    public bool LeavesTheApplication { get; set; }

    /// <summary>
    /// The window a leaving button opens on.
    /// </summary>
    private string? Target => LeavesTheApplication ? "_top" : null;

    /// <summary>
    /// Whether the button has asked once and is waiting for the reviewer to ask again.
    /// </summary>
    /// <value>
    /// The mark speaks (<c>misadex-btn--confirming</c>) and the wording stays. The wording never changes here: a
    /// button that swaps what it says asks the reviewer to reread, which is to say to be unsure.
    /// </value>
    [Parameter]
    public bool Confirming { get; set; }

    /// <summary>
    /// Refuses the operation, so the button will not press.
    /// </summary>
    /// <value>
    /// Setting it onto a button that navigates is refused: a link has no way to be disabled.
    /// </value>
    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// Says why the button is disabled, where a reviewer can find it.
    /// </summary>
    /// <value>
    /// When set the button cannot press, and the reason is its accessible description.
    /// </value>
    [Parameter]
    public string? DisabledReason { get; set; }

    /// <summary>
    /// Puts the reason behind an information mark beside the button.
    /// </summary>
    /// <value>
    /// Off, a disabled button's reason is shown beside it as its <c>aria-describedby</c>. On, the reason sits
    /// behind a mark beside the button, as it always does inside a command bar.
    /// </value>
    [Parameter]
    public bool ReasonBehindMark { get; set; }

    /// <summary>
    /// The high-frequency use the button sits in, if any.
    /// </summary>
    [CascadingParameter] private HighFrequencyUse? HighFrequency { get; set; }

    /// <summary>
    /// The command bar the button sits in, if any, which is told about its shortcut.
    /// </summary>
    [CascadingParameter] private CommandBarScope? InCommandBar { get; set; }

    /// <summary>
    /// Whether a disabled button's reason goes behind a mark rather than beside it.
    /// </summary>
    private bool ReasonIsBehindMark => ReasonBehindMark || InCommandBar is not null;

    /// <summary>
    /// Whether a disabled row action's reason sits in its label, where it shows as the action's tooltip.
    /// </summary>
    private bool ReasonIsInTooltip => IsUnavailable && RowAction is not null && Glyph is not null;

    /// <summary>
    /// The keyboard shortcut that presses the button, shown beside it.
    /// </summary>
    /// <value>
    /// A button with no shortcut is unchanged.
    /// </value>
    [Parameter]
    public KeyboardShortcut? Shortcut { get; set; }

    /// <summary>
    /// Navigates for a button that is a link when its shortcut presses it.
    /// </summary>
    /// <value>
    /// Used only when a shortcut presses the button: the anchor navigates itself on a click.
    /// </value>
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    /// <summary>
    /// The keys to announce as holding the button's activation.
    /// </summary>
    private string? KeyShortcuts => Shortcut?.Keys.AriaKeyShortcuts;

    /// <summary>
    /// The row action scope the button is drawn in, if any.
    /// </summary>
    [CascadingParameter] private RowActionScope? RowAction { get; set; }

    /// <summary>
    /// The button or link itself, for a caller asking <see cref="FocusAsync"/> to send a person where their work was.
    /// </summary>
    private ElementReference Element { get; set; }

    /// <summary>
    /// Asks the browser to put the keyboard here.
    /// </summary>
    public ValueTask FocusAsync() => Element.FocusAsync();

    /// <summary>
    /// The icon shown before the label.
    /// </summary>
    /// <value>
    /// When set without <see cref="ChildContent"/> the button is icon-only.
    /// </value>
    [Parameter]
    public Glyph? Glyph { get; set; }

    /// <summary>
    /// Any other attributes the caller gives, passed on to the button or link.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? Attributes { get; set; }

    /// <summary>
    /// Asks the button to cut a label that will not fit at its own height.
    /// </summary>
    /// <value>
    /// When true the label may be ellipsized, with the whole words kept beside it. When false or absent the
    /// label is drawn as it is.
    /// </value>
    [Parameter]
    public bool Truncate { get; set; }

    /// <summary>
    /// The label, as far as the button's deliberately small rectangle will carry it.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Resolves the shortcut registry and the component text.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = null!;

    /// <summary>
    /// The label of the mark a disabled button's reason sits behind.
    /// </summary>
    private string MarkName =>
        (string)Services.GetRequiredService<IStringLocalizer<ComponentText>>()["Controls.WhyUnavailable"];

    /// <summary>
    /// Whether the caller has said why the button is unavailable.
    /// </summary>
    private bool IsUnavailable => !string.IsNullOrWhiteSpace(DisabledReason);

    /// <summary>
    /// The caller's attributes, with the caption named as this disabled button's own description.
    /// </summary>
    /// <value>
    /// Named as <c>type="button"</c> and <c>aria-disabled</c> rather than disabled: a disabled button cannot be
    /// tabbed to and so could not be explained to a keyboard user, while an <c>aria-disabled</c> one is reported as
    /// disabled and still receives its description on the way past.
    /// </value>
    private Dictionary<string, object> UnavailableAttributes
    {
        get
        {
            // A copy, case-insensitive, so "onClick" or "Disabled" from the caller are caught by
            // the removals below and the caller's dictionary is left untouched.
            var attributes = new Dictionary<string, object>(Attributes ?? new Dictionary<string, object>(), StringComparer.OrdinalIgnoreCase);
            // Removing the caller's handler is what keeps an aria-disabled button from pressing,
            // since it still receives clicks.
            _ = attributes.Remove("onclick");
            // A real disabled attribute would take the button out of the tab order and hide its
            // reason from keyboard users.
            _ = attributes.Remove("disabled");
            attributes["type"] = "button";
            attributes["aria-disabled"] = "true";
            if (KeyShortcuts is not null)
            {
                // TryAdd keeps a value the caller gave for aria-keyshortcuts rather than
                // overwriting it.
                attributes.TryAdd("aria-keyshortcuts", KeyShortcuts);
            }

            // The reason id goes first so it is read before any description the caller already
            // named; for example "misadex-reason-3 help-1".
            attributes["aria-describedby"] =
                attributes.TryGetValue("aria-describedby", out var description)
                    ? $"{ReasonId} {description}"
                    : ReasonId;
            return attributes;
        }
    }

    /// <summary>
    /// The classes the kind and the button's state resolve to.
    /// </summary>
    private string ClassName
    {
        get
        {
            // Cancel and Neutral share one look; an undeclared kind fails here at render rather
            // than drawing an unstyled button.
            var kind = Kind switch
            {
                ButtonKind.Primary => "misadex-btn--primary",
                ButtonKind.Secondary => "misadex-btn--secondary",
                ButtonKind.Cancel => "misadex-btn--neutral",
                ButtonKind.Neutral => "misadex-btn--neutral",
                ButtonKind.Destructive => "misadex-btn--destructive",
                ButtonKind.Inverse => "misadex-btn--inverse",
                _ => throw new InvalidOperationException($"No classes are declared for {Kind}."),
            };
            var result = $"misadex-btn {kind}";
            if (Confirming)
            {
                result += " misadex-btn--confirming";
            }

            if (Truncate)
            {
                result += " misadex-btn--truncate";
            }

            // Glyph-only is decided by the absence of ChildContent, not by an empty label.
            if (Glyph is not null && ChildContent is null)
            {
                result += " misadex-btn--glyph-only";
            }

            return result;
        }
    }

    /// <summary>
    /// Draws what the button holds: its glyph, its label and its shortcut.
    /// </summary>
    /// <remarks>
    /// The glyph comes first in the sequence it contributes: a leading icon is read before the word it
    /// decorates, and stating them in that order makes a change of order a reviewed change rather than
    /// a re-layout.
    /// </remarks>
    private void Content(RenderTreeBuilder builder)
    {
        if (Glyph is not null)
        {
            builder.OpenComponent<Icon>(0);
            builder.AddComponentParameter(1, "Glyph", Glyph.Value);
            builder.CloseComponent();
        }

        // Truncation applies unless the button is a row action with a glyph, which takes the
        // labelled branch below.
        if (Truncate && (RowAction is null || Glyph is null))
        {
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "misadex-btn__text");
            builder.AddContent(8, ChildContent);

            // The whole label is nested inside the cut text and hidden from assistive technology,
            // so the words are read once.
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "misadex-btn__whole");
            builder.AddAttribute(11, "aria-hidden", "true");
            builder.AddContent(12, ChildContent);
            builder.CloseElement();

            builder.CloseElement();
        }
        else if (RowAction is not null && Glyph is not null)
        {
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", "misadex-btn__label");
            builder.AddContent(5, ChildContent);
            // The reason sits inside the label span and is aria-hidden there; the button still
            // points to it through aria-describedby.
            if (this.ReasonIsInTooltip)
            {
                builder.OpenElement(30, "span");
                builder.AddAttribute(31, "class", "misadex-btn__reason");
                builder.AddAttribute(32, "id", ReasonId);
                builder.AddAttribute(33, "aria-hidden", "true");
                builder.AddContent(34, DisabledReason);
                builder.CloseElement();
            }

            builder.CloseElement();
        }
        else
        {
            builder.AddContent(2, ChildContent);
        }

        // Both a compact and a full chord are drawn, all aria-hidden; the keys are announced
        // through aria-keyshortcuts instead.
        if (Shortcut is not null)
        {
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "misadex-btn__shortcut");
            builder.AddAttribute(15, "aria-hidden", "true");

            builder.OpenComponent<ShortcutKeys>(16);
            builder.AddComponentParameter(17, nameof(ShortcutKeys.Keys), Shortcut.Keys);
            builder.AddComponentParameter(18, nameof(ShortcutKeys.Compact), true);
            builder.CloseComponent();

            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "misadex-btn__chord");

            builder.OpenComponent<ShortcutKeys>(21);
            builder.AddComponentParameter(22, nameof(ShortcutKeys.Keys), Shortcut.Keys);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
    }

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        if (Kind is null)
        {
            throw new InvalidOperationException("A button says what it is for: give it a Kind.");
        }
        // Either a Disabled flag or a non-blank reason counts as disabled, and neither may be
        // given to a link.
        if ((Disabled || this.IsUnavailable) && Href is not null)
        {
            throw new InvalidOperationException("A link cannot be disabled. Render a button, or leave the link enabled and refuse the operation where it arrives.");
        }

        if (LeavesTheApplication && Href is null)
        {
            throw new InvalidOperationException("Only a link leaves the application: give a button that leaves it an Href.");
        }

        // Runs on every parameter set; RegisterShortcut returns early when the shortcut is
        // unchanged.
        RegisterShortcut();
    }

    /// <summary>
    /// Registers the button with the registry that presses it, once its shortcut changes.
    /// </summary>
    private void RegisterShortcut()
    {
        // OnParametersSet runs on every render; the registration is re-made only when
        // the shortcut changed.
        if (Equals(Shortcut, shortcutRegistered))
        {
            return;
        }

        // The old registration and the bar's record of it are cleared before anything new is made,
        // so a change to a null shortcut leaves nothing behind.
        this.shortcutRegistration?.Dispose();
        this.shortcutRegistration = null;
        this.shortcutRegistered = null;
        this.InCommandBar?.Lets(this);

        if (Shortcut is null)
        {
            return;
        }

        // Resolved only when a shortcut is set, so pages without shortcuts need not register the
        // service.
        var shortcuts = Services.GetService<KeyboardShortcuts>()
            ?? throw new InvalidOperationException("A button with a Shortcut registers it with KeyboardShortcuts: call AddKeyboardShortcuts() where the application registers its services.");
        if (Href is null)
        {
            // A button has nothing to do on a shortcut without an onclick, so the missing handler
            // fails at registration rather than silently at the first keypress.
            var onClick = Attributes?.GetValueOrDefault("onclick");
            if (onClick is not (EventCallback<MouseEventArgs> or EventCallback))
            {
                throw new InvalidOperationException($"A button with a Shortcut is pressed by it, so it is given what a press does with @onclick: \"{Shortcut.Words}\" has none.");
            }
        }

        // Registration comes before the bar is told, so the legend never shows a shortcut that is
        // not registered.
        this.shortcutRegistration = shortcuts.Register(Shortcut, this.PressedByShortcutAsync);
        this.shortcutRegistered = Shortcut;
        this.InCommandBar?.Holds(this, Shortcut);
    }

    /// <summary>
    /// Presses the button, through whichever face it declared.
    /// </summary>
    private Task PressedByShortcutAsync()
    {
        // Checked at press time, because the button may have become unavailable since its shortcut
        // was registered.
        if (Disabled || this.IsUnavailable)
        {
            return Task.CompletedTask;
        }

        if (Href is not null)
        {
            // The second argument forces a full load when the link leaves the application,
            // matching the _top target a click would use.
            this.Navigation.NavigateTo(Href, LeavesTheApplication);
            return Task.CompletedTask;
        }

        // A button that does not navigate declared its press as onclick (RegisterShortcut
        // requires it). Such presses carry no arguments to fabricate: an EventCallback<MouseEventArgs>
        // is asked for a press with no pointer, which is what a shortcut is.
        var handler = Attributes?.GetValueOrDefault("onclick");
        return handler is EventCallback<MouseEventArgs> onclick
            ? onclick.InvokeAsync(new MouseEventArgs())
            : handler is EventCallback press ? press.InvokeAsync() : Task.CompletedTask;
    }

    /// <summary>
    /// Stops this button being the one its chord presses.
    /// </summary>
    public void Dispose()
    {
        // Also called when parameters change; disposing here ends the registration so a removed
        // button's chord no longer presses it.
        this.shortcutRegistration?.Dispose();
        this.InCommandBar?.Lets(this);
    }

    /// <summary>
    /// Draws the button as a link, as a button, or as an unavailable button with its reason.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Href is not null)
        {
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "class", ClassName);
            builder.AddAttribute(2, "href", Href);
            builder.AddAttribute(3, "target", Target);
            builder.AddAttribute(4, "aria-keyshortcuts", KeyShortcuts);
            builder.AddMultipleAttributes(5, Attributes);
            builder.AddElementReferenceCapture(6, element => Element = element);
            builder.AddContent(7, (RenderFragment)Content);
            builder.CloseElement();
            return;
        }

        // An available, or Disabled-only, button uses the native disabled attribute; only a button
        // with a reason takes the aria-disabled path.
        if (!IsUnavailable)
        {
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "class", ClassName);
            builder.AddAttribute(10, "type", "button");
            builder.AddAttribute(11, "disabled", Disabled);
            builder.AddAttribute(12, "aria-keyshortcuts", KeyShortcuts);
            builder.AddMultipleAttributes(13, Attributes);
            builder.AddElementReferenceCapture(14, element => Element = element);
            builder.AddContent(15, (RenderFragment)Content);
            builder.CloseElement();
            return;
        }

        if (this.ReasonIsInTooltip)
        {
            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "class", ClassName);
            builder.AddMultipleAttributes(18, UnavailableAttributes);
            builder.AddElementReferenceCapture(19, element => Element = element);
            builder.AddContent(20, (RenderFragment)Content);
            builder.CloseElement();
            return;
        }

        // Inside a command bar the reason always goes behind the mark, whatever ReasonBehindMark
        // says.
        if (ReasonIsBehindMark)
        {
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "misadex-btn-reasoned misadex-btn-reasoned--mark");

            builder.OpenElement(23, "button");
            builder.AddAttribute(24, "class", ClassName);
            builder.AddMultipleAttributes(25, UnavailableAttributes);
            builder.AddElementReferenceCapture(26, element => Element = element);
            builder.AddContent(27, (RenderFragment)Content);
            builder.CloseElement();

            builder.AddMarkupContent(28, "\n        ");

            builder.OpenComponent<FieldTip>(29);
            builder.AddComponentParameter(30, "Label", MarkName);
            builder.AddComponentParameter(31, "MarkLabel", MarkName);
            builder.AddComponentParameter(32, "Id", ReasonId);
            builder.AddAttribute(33, "ChildContent", (RenderFragment)(reason => reason.AddContent(34, DisabledReason)));
            builder.CloseComponent();

            builder.CloseElement();
            return;
        }

        // The reason caption comes before the button in document order, and its id is what
        // aria-describedby names.
        builder.OpenElement(35, "span");
        builder.AddAttribute(36, "class", "misadex-btn-reasoned");

        builder.OpenElement(37, "span");
        builder.AddAttribute(38, "class", "misadex-btn-reason");
        builder.AddAttribute(39, "id", ReasonId);
        builder.AddContent(40, DisabledReason);
        builder.CloseElement();

        builder.AddMarkupContent(41, "\n        ");

        builder.OpenElement(42, "button");
        builder.AddAttribute(43, "class", ClassName);
        builder.AddMultipleAttributes(44, UnavailableAttributes);
        builder.AddElementReferenceCapture(45, element => Element = element);
        builder.AddContent(46, (RenderFragment)Content);
        builder.CloseElement();

        builder.CloseElement();
    }
}
