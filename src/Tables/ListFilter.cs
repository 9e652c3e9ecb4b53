using System;
using System.Threading;
using System.Threading.Tasks;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Tables;

/// <summary>
/// The field of a <see cref="SharedListFilter"/> that the page creates and gives to the lists that read it,
/// followed by one "no match" notice when the filter matches nothing (Design Manual §6.4.5).
/// </summary>
public sealed class ListFilter : ComponentBase, IDisposable
{
	private SharedListFilter? listening;

	/// <summary>The filter this control is the field of.</summary>
	[Parameter, EditorRequired]
	public SharedListFilter Filter { get; set; } = null!;

	/// <summary>Where work starts, which sets the class the field's input takes.</summary>
	[Parameter]
	public WorkStart Start { get; set; }

	/// <inheritdoc />
	protected override void OnParametersSet()
	{
		if (Filter is null)
		{
			throw new InvalidOperationException("A ListFilter is the field of a SharedListFilter the page creates and gives to the lists that read it: give it that filter as Filter.");
		}

		// The same filter given again keeps its one subscription; subscribing again would double
		// each re-render.
		if (ReferenceEquals(listening, Filter))
		{
			return;
		}

		// A new filter replaces the old one, so the old subscription is dropped first and the old
		// filter keeps no reference to this component.
		Detach();

		listening = Filter;
		listening.Changed += OnFilterChanged;
	}

	private void OnFilterChanged() => StateHasChanged();

	/// <inheritdoc />
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "list-filter");
		// The field is its own component so typing re-renders it alone; this component re-renders
		// only to show or hide the notice.
		builder.AddContent(2, ListFilterField.Of(Filter, null, Start));
		builder.CloseElement();

		// The notice follows the field once, however many lists read the filter.
		if (Filter.MatchesNothing)
		{
			builder.AddContent(3, ListFilterNoMatch.Of(Filter));
		}
	}

	private void Detach()
	{
		if (listening is not null)
		{
			listening.Changed -= OnFilterChanged;
			listening = null;
		}
	}

	/// <inheritdoc />
	public void Dispose() => Detach();
}

/// <summary>
/// A slot that draws the content it is given, and re-renders on its own when asked to.
/// </summary>
internal sealed class ListFilterSlot : ComponentBase
{
    /// <summary>
    /// The content the slot draws.
    /// </summary>
    [Parameter, EditorRequired]
    public Func<RenderFragment> Content { get; set; } = null!;

    /// <summary>
    /// Marshalled onto the renderer's dispatcher because Refresh can be called from outside a
    /// render.
    /// </summary>
    internal void Refresh() => InvokeAsync(StateHasChanged);

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
        => builder.AddContent(0, Content());
}

/// <summary>
/// The filter's field as its own component, so that typing re-renders this field and nothing of the page it
/// is built in.
/// </summary>
internal sealed class ListFilterField : ComponentBase, IDisposable
{
    /// <summary>
    /// Shared by all instances; Interlocked keeps ids unique when several circuits create fields at
    /// once.
    /// </summary>
    private static int lastId;

    private string Id { get; } = $"list-filter-{Interlocked.Increment(ref lastId)}";

    private SharedListFilter? listening;
    private ElementReference input;
    private bool focusPending;

    /// <summary>The filter the field is for.</summary>
    [Parameter, EditorRequired]
    public SharedListFilter Filter { get; set; } = null!;

    /// <summary>
    /// Another element that also describes the input, after the count. Null when there is none.
    /// </summary>
    [Parameter]
    public string? AlsoDescribedBy { get; set; }

    /// <summary>
    /// Where work starts, which sets the class the input takes.
    /// </summary>
    [Parameter]
    public WorkStart Start { get; set; }

    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    // Set when the field sits inside a subordinate part; the input is then marked as not a start.
    [CascadingParameter]
    private SubordinatePart? Subordinate { get; set; }

    /// <summary>
    /// The one way this field is drawn, so that every owner renders the same markup.
    /// </summary>
    internal static RenderFragment Of(SharedListFilter filter, string? alsoDescribedBy = null, WorkStart start = WorkStart.None)
        => builder =>
        {
            builder.OpenComponent<ListFilterField>(0);
            builder.AddComponentParameter(1, nameof(Filter), filter);
            builder.AddComponentParameter(2, nameof(AlsoDescribedBy), alsoDescribedBy);
            builder.AddComponentParameter(3, nameof(Start), start);
            builder.CloseComponent();
        };

    /// <summary>
    /// The status span's id, tied to the input through aria-describedby so the shown count is read
    /// with it.
    /// </summary>
    private string CountId => Id + "-count";

    // What the count says while the filter is active; nothing otherwise.
    private string? Count => Filter.IsActive ? Text["RowList.Shown", Filter.RowsShown, Filter.RowsInAll].Value : null;

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        // Same rule as ListFilter: one subscription per filter, dropped before another is taken.
        if (ReferenceEquals(listening, Filter))
        {
            return;
        }

        Stop();
        listening = Filter;
        listening.Changed += Redraw;
        listening.FocusAsked += TakeFocus;
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "field list-filter__field");
        
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "field__head");
        builder.OpenElement(4, "label");
        builder.AddAttribute(5, "class", "field__label");
        builder.AddAttribute(6, "for", Id);
        builder.OpenComponent<Icon>(7);
        builder.AddComponentParameter(8, "Glyph", Glyph.Filter);
        builder.CloseComponent();
        builder.AddContent(9, " ");
        builder.AddContent(10, Text["RowList.Filter"].Value);
        builder.CloseElement();
		builder.OpenElement(23, "span");
		builder.AddAttribute(24, "class","list-filter__count");
		builder.AddAttribute(25, "id", CountId);
        // role status announces the count whenever it changes while the filter is active.
        builder.AddAttribute(26, "role", "status");
        builder.AddContent(27, Count);
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(11, "input");
        builder.AddAttribute(12, "type", "text");
        builder.AddAttribute(13, "id", Id);
        builder.AddAttribute(14, "class", WorkStartClass.Of(Start) is { } held
            ? "field-control list-filter__input " + held
            : "field-control list-filter__input");
        // The input's value follows Filter.Typed, so a clear from elsewhere empties the field too.
        builder.AddAttribute(15, "value", Filter.Typed);
        builder.AddAttribute(16, "autocomplete", "off");
        builder.AddAttribute(17, "spellcheck", "false");
        // Count first, then the other element, space-separated as aria-describedby requires.
        builder.AddAttribute(18, "aria-describedby", AlsoDescribedBy is null ? CountId : CountId + " " + AlsoDescribedBy);

        if (Subordinate is not null)
        {
            // Present but empty: its presence alone marks the input.
            builder.AddAttribute(19, "data-misadex-not-a-start", string.Empty);
        }

        builder.AddAttribute(20, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, Type));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(21, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, Key));
        builder.AddElementReferenceCapture(22, element => input = element);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Focus waits for a render so the element reference points at the input as drawn now.
        if (focusPending)
        {
            focusPending = false;
            await input.FocusAsync();
        }
    }

    /// <inheritdoc />
    public void Dispose() => Stop();

    private void Type(ChangeEventArgs typed)
        => Filter.Type(typed.Value as string ?? string.Empty);

    // Escape clears what has been typed (Design Manual §6.4.5) and keeps the place in the page.
    private void Key(KeyboardEventArgs key)
    {
        // An empty field leaves Escape alone, so it can still reach handlers outside the field.
        if (key.Key == "Escape" && Filter.Typed.Length > 0)
        {
            // No announcement here, since the person clearing is already at the field.
            Filter.Clear(announce: false);
        }
    }

    private void Redraw() => StateHasChanged();

    private void TakeFocus()
    {
        focusPending = true;
        StateHasChanged();
    }

    private void Stop()
    {
        if (listening is null)
        {
            return;
        }

        listening.Changed -= Redraw;
        listening.FocusAsked -= TakeFocus;
        listening = null;
    }
}

/// <summary>
/// "No match" for a filter (Design Manual §6.4.5): "there is nothing" and "<i>this</i> search found nothing" are
/// different sentences with different fixes — this one names the search and offers to clear it.
/// </summary>
/// <remarks>
/// A Button rather than an <![CDATA[<a href="#">]]>: activating a link moves focus and scrolls the page to the top.
/// </remarks>
internal sealed class ListFilterNoMatch : ComponentBase
{
    /// <summary>The filter that matched nothing.</summary>
    [Parameter, EditorRequired]
    public SharedListFilter Filter { get; set; } = null!;

    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    internal static RenderFragment Of(SharedListFilter filter) => builder =>
    {
        builder.OpenComponent<ListFilterNoMatch>(0);
        builder.AddComponentParameter(1, nameof(Filter), filter);
        builder.CloseComponent();
    };

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "empty-state row-list__no-match");
        builder.OpenElement(2, "p");
        // Trimmed so that spaces around the search do not show inside the sentence.
        builder.AddContent(3, Text["RowList.NoMatch", Filter.Typed.Trim()].Value);
        builder.CloseElement();
        builder.OpenComponent<Button>(4);
        builder.AddComponentParameter(5, nameof(Button.Kind), ButtonKind.Neutral);
        builder.AddComponentParameter(6, "Glyph", Glyph.ClearFilter);
        builder.AddComponentParameter(7, "type", "button");
        // The announced clear, since the button sits away from the field.
        builder.AddComponentParameter(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Filter.Clear(announce: true)));
        builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(content => content.AddContent(0, Text["RowList.ClearFilter"].Value)));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
