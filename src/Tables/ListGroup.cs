using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Tables;

/// <summary>
/// A group of lists and what the page writes around them, cascading itself to them (Design Manual §6.4.5).
/// The group is hidden when all of its lists hide it.
/// </summary>
public sealed class ListGroup : ComponentBase
{
	private readonly List<IGroupedList> lists = [];
	private object[] rendered = [];

	/// <summary>What the page writes for the group: its heading, note and subtotal around the list.</summary>
	[Parameter, EditorRequired]
	public RenderFragment<ListGroup> ChildContent { get; set; } = null!;

	/// <summary>
	/// The rows this group's lists of <typeparamref name="TItem"/> show now, for a subtotal.
	/// </summary>
	public IReadOnlyList<TItem> RowsShown<TItem>()
	{
		List<TItem> shown = [];

		foreach (var list in lists.OfType<RowList<TItem>>())
		{
			shown.AddRange(list.RowsShownNow);
		}

		// Every list of this item type contributes, in attach order; an empty group gives an empty
		// list.
		return shown;
	}

	/// <summary>
	/// A group with no lists yet stays visible; it hides only when every list asks it to.
	/// </summary>
	private bool IsHidden => lists.Count > 0 && lists.All(list => list.HidesItsGroup);

	/// <inheritdoc />
	protected override void OnParametersSet()
	{
		if (ChildContent is null)
		{
			throw new InvalidOperationException("A ListGroup wraps what the page writes for one group — its heading, note and subtotal around its RowList — so that they go with the rows: give it that content.");
		}
	}

	internal void Attach(IGroupedList list)
	{
		// Attaching twice keeps one entry, yet still checks for a change.
		if (!lists.Contains(list))
		{
			lists.Add(list);
		}

		Changed();
	}

	internal void Detach(IGroupedList list)
	{
		if (lists.Remove(list))
		{
			Changed();
		}
	}

	internal void Changed()
	{
		// Re-renders only when hidden state, a list, its typed text or its shown rows differ from
		// the last render, so lists reporting back do not start an endless render loop.
		if (!Fingerprint().SequenceEqual(rendered))
		{
			StateHasChanged();
		}
	}

	private object[] Fingerprint()
		=> [IsHidden, .. lists.SelectMany(list => list.RowsShownObjects.Prepend((object?)list.FilterTyped).Prepend(list))];

	/// <inheritdoc />
	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenComponent<CascadingValue<ListGroup>>(0);
		__builder.AddComponentParameter(1, "Value", this);
		// Fixed because the value is always this same group; children then never re-render for a
		// change of cascade.
		__builder.AddComponentParameter(2, "IsFixed", true);
		__builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(__builder2 =>
		{
			__builder2.OpenElement(4, "div");
			__builder2.AddAttribute(5, "class", "list-group");
			__builder2.AddAttribute(6, "hidden", IsHidden);
			// Taken during the render, so it describes exactly what this render shows.
			rendered = Fingerprint();
			__builder2.AddContent(7, ChildContent(this));
			__builder2.CloseElement();
		}));
		__builder.CloseComponent();
	}
}
