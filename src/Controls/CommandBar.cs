using System.Linq;
using System.Threading.Tasks;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Shortcuts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.DependencyInjection;

namespace Misadex.Web.Components.Controls;

/// <summary>
/// The commands a reviewer can work a record with, drawn together.
/// </summary>
/// <remarks>
/// The bar shows a legend of the shortcuts its commands carry, which opens <see cref="PageHelp"/>, where the
/// shortcuts in use on the page are drawn.
/// </remarks>
public sealed class CommandBar : ComponentBase, IDisposable
{
    /// <summary>
    /// The commands, in the order the reviewer meets them.
    /// </summary>
    [Parameter, EditorRequired]
    public RenderFragment ChildContent { get; set; } = null!;

    /// <summary>
    /// What the bar is for, read aloud as its name.
    /// </summary>
    [Parameter, EditorRequired]
    public string Label { get; set; } = null!;

    [Inject] private IServiceProvider Services { get; set; } = null!;

    /// <summary>
    /// May stay null when the application registers no PageHelp; the legend is then not drawn.
    /// </summary>
    private PageHelp? pageHelp;

    /// <summary>
    /// One scope for the life of the bar, cascaded as fixed, so the buttons keep the same instance
    /// to report to.
    /// </summary>
    private readonly CommandBarScope scope = new();

    /// <summary>
    /// The modifier every shortcut inside the bar presses, for the bar to announce once.
    /// </summary>
    /// <value>One modifier only: <c>null</c> when the bar holds no shortcut, holds more than one modifier or
    /// holds none, and the legend then says what it always said rather than a false claim about the whole bar.</value>
    private KeyCombination? SharedModifiers =>
        scope.Shortcuts.Select(shortcut => shortcut.Keys.Modifiers).Distinct().ToList() is [{ } modifier]
        && modifier != KeyModifiers.None
            ? new KeyCombination(modifier, "K")
            : null;

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        this.pageHelp = Services.GetService<PageHelp>();
        // Registrations happen in child buttons without rendering the bar, so it re-renders on
        // this event to show or hide the legend.
        this.scope.Changed += this.ShortcutsChanged;
    }

    /// <summary>
    /// The event may be raised off the renderer's context, so the re-render is dispatched through
    /// InvokeAsync.
    /// </summary>
    private void ShortcutsChanged() => InvokeAsync(StateHasChanged);

    private Task ShowShortcutsAsync() => this.pageHelp?.ShowAsync(true) ?? Task.CompletedTask;

    /// <inheritdoc />
    public void Dispose() => this.scope.Changed -= this.ShortcutsChanged;

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        // A blank label would give the section an empty accessible name, so it is refused like a
        // missing one.
        if (string.IsNullOrWhiteSpace(Label))
        {
            throw new InvalidOperationException("A command bar says what its commands act on — the record the page is about: give it a Label.");
        }

        if (ChildContent is null)
        {
            throw new InvalidOperationException("A command bar holds the record's commands: give it some.");
        }
    }

    [Inject] private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "command-bar");
        __builder.AddAttribute(2, "aria-label", this.Label);

        // The legend shows only when the bar holds a shortcut and the page has help to show it in.
        if (this.scope.Shortcuts.Count > 0 && this.pageHelp is not null)
        {
            __builder.OpenElement(3, "button");
            __builder.AddAttribute(4, "class", "command-bar__legend");
            __builder.AddAttribute(5, "type", "button");
            __builder.AddAttribute(6, "aria-haspopup", "dialog");

            // The modifier rides on the button, once for the whole bar. Omitted — not empty — when it
            // does not apply.
            __builder.AddAttribute(7, "data-modifiers", this.SharedModifiers?.ModifierNames);
            // A null pageHelp is ruled out by the surrounding condition, so the click always opens
            // help.
            __builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.ShowShortcutsAsync));

            __builder.OpenElement(9, "span");
            __builder.AddAttribute(10, "class", "command-bar__legend-name");
            __builder.AddContent(11, (string)this.Text["Shortcuts.Entry"]);
            __builder.CloseElement();

            // Computed again here; when it is null the keyboard icon stands in for the modifier
            // text.
            if (this.SharedModifiers is { } modifiers)
            {
                __builder.OpenElement(12, "span");
                __builder.AddAttribute(13, "aria-hidden", "true");
                __builder.OpenComponent<ShortcutKeys>(14);
                __builder.AddComponentParameter(15, nameof(ShortcutKeys.Keys), modifiers);
                __builder.AddComponentParameter(16, nameof(ShortcutKeys.ModifiersOnly), true);
                __builder.CloseComponent();
                __builder.AddContent(17, " ");
                __builder.AddContent(18, (string)this.Text["Shortcuts.Legend"]);
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenComponent<Icon>(19);
                __builder.AddComponentParameter(20, nameof(Icon.Glyph), Glyph.Keyboard);
                __builder.CloseComponent();
            }

            __builder.CloseElement();
        }

        __builder.OpenComponent<CascadingValue<CommandBarScope>>(21);
        __builder.AddComponentParameter(22, "Value", scope);
        // Fixed: the scope instance never changes, so children are not re-rendered on its account.
        __builder.AddComponentParameter(23, "IsFixed", true);
        __builder.AddAttribute(24, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.AddContent(25, ChildContent);
        }));
        __builder.CloseComponent();

        __builder.CloseElement();
    }
}
