using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Tables;

/// <summary>A text column: one line of words, cut off with an ellipsis where it runs out of room.</summary>
/// <typeparam name="TItem">The rows the table shows.</typeparam>
/// <remarks>
/// <para>
/// A <c>&lt;TextColumn&gt;</c> sets <see cref="Value" /> — what a cell shows, which is where the words to search and
/// the value to sort are both read. <see cref="Filtered" /> is on unless the column says otherwise.
/// </para>
/// <para>
/// <c>Value</c> is a function rather than a property name because what the column shows is often not a property at
/// all: a list of employees shows a name assembled from two of them, which cannot be found by asking for either.
/// </para>
/// </remarks>
public class TextColumn<TItem> : RowListColumn<TItem> {
	/// <summary>The words the column shows, for each row.</summary>
	[Parameter, EditorRequired]
	public Func<TItem, string> Value { get; set; } = null!;

	/// <summary>How much of the table's room this column asks for.</summary>
	[Parameter]
	public int Share { get; set; }

	/// <summary>Whether the column's words take part in finding a row.</summary>
	[Parameter]
	public bool Filtered { get; set; } = true;

	/// <summary>A <c>TextColumn</c> holds words.</summary>
	internal override bool IsText => true;

	/// <summary>What the column shows is what orders it.</summary>
	internal override Func<TItem, object?> OwnSortKey => item => Value(item);

	/// <summary>The words of the row a search looks at — what the column shows.</summary>
	/// <param name="item">The row.</param>
	/// <returns>The words, or nothing if the column takes no part in the search.</returns>
	internal override IEnumerable<string> FilterTexts(TItem item)
		=> Filtered ? [Value(item)] : [];

	/// <summary>The column's share of the room: <see cref="Share" />.</summary>
	internal override int RoomShare => Share;

	/// <summary>Passes the column's <see cref="Share" /> on to the table's record of shares.</summary>
	protected override void OnParametersSet() {
		// Runs on every parameter set, so a changed Share is passed to RoomShares each time the
		// table sets the column's parameters.
		RoomShares.Refuse(Share);
	}

	/// <summary>
	/// Value is called afresh for each cell; the column keeps none of the words between renders.
	/// </summary>
	internal override RenderFragment Cell(TItem item) => TextCell(Value(item));

	/// <summary>The column renders nothing where it is declared.</summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder) {
	}

	/// <summary>A cell of the text column — one line, followed by a hidden copy of the whole words; a dash where
	/// there are no words.</summary>
	private static RenderFragment TextCell(string value) => __builder => {
		// Null, empty or whitespace-only words show a dash, so a row without a value does not look
		// like a cell that failed to render.
		if (string.IsNullOrWhiteSpace(value)) {
			__builder.OpenElement(0, "span");
			__builder.AddAttribute(1, "class", "row-list__none");
			__builder.AddContent(2, FigureFormat.NoValue);
			__builder.CloseElement();
			return;
		}
		// The sequence numbers stay distinct across both branches (0 to 2 for the dash, 3 to 9 for
		// the words), which the renderer's diffing relies on when a cell switches between them.
		__builder.OpenElement(3, "span");
		__builder.AddAttribute(4, "class", "row-list__text");
		__builder.AddContent(5, value);
		// The whole words are nested inside the shown line and marked aria-hidden, so a screen
		// reader announces them once.
		__builder.OpenElement(6, "span");
		__builder.AddAttribute(7, "class", "row-list__whole");
		__builder.AddAttribute(8, "aria-hidden", "true");
		__builder.AddContent(9, value);
		__builder.CloseElement();
		__builder.CloseElement();
	};
}
