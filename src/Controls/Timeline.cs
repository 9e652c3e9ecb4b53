namespace Misadex.Web.Components.Controls;

using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Tables;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Globalization;

/// <summary>
/// An ordered run of things grouped under the day each falls on, each day a heading and
/// its entries — the history shape.
/// </summary>
/// <remarks>
/// With a <c>PageSize</c>, that many entries show at first, and Show earlier reveals a
/// <c>PageSize</c> more at a time; a timeline without one shows them all.
/// </remarks>
public sealed class Timeline<TItem> : ComponentBase, IFilteredList, IDisposable
{
	/// <summary>
	/// Only a floor: Shown reads it as at least one PageSize and at most the matching count, so
	/// zero means "the first page".
	/// </summary>
	private int shown;
	private SharedListFilter? attachedFilter;

	/// <summary>
    /// The things in the order to show them, as the records are read.
    /// </summary>
	[Parameter, EditorRequired]
	public IReadOnlyList<TItem> Items { get; set; } = [];

	/// <summary>
    /// The day each thing on the timeline falls on.
    /// </summary>
	[Parameter, EditorRequired]
	public Func<TItem, DateOnly> Day { get; set; } = default!;

	/// <summary>
    /// One thing on the timeline, its day heading already there.
    /// </summary>
	[Parameter, EditorRequired]
	public RenderFragment<TItem> ChildContent { get; set; } = default!;

	/// <summary>
    /// What tells one thing on the timeline from the next, when the thing itself cannot
    /// be trusted to.
    /// </summary>
	[Parameter]
	public Func<TItem, object?>? Key { get; set; }

	/// <summary>
    /// Spells a day for its heading, in place of the current culture's long date.
    /// </summary>
	[Parameter]
	public Func<DateOnly, string>? DayWords { get; set; }

	/// <summary>
    /// How many entries show at a time, leaving room to reveal that many more.
    /// </summary>
	[Parameter]
	public int? PageSize { get; set; }

	/// <summary>
    /// What shows in place of the timeline when there is nothing to say on it, to keep a
    /// styled ground where a run of entries would have sat.
    /// </summary>
	[Parameter]
	public RenderFragment? Empty { get; set; }

	/// <summary>
    /// A spoken name for what the timeline holds.
    /// </summary>
	[Parameter]
	public string? Label { get; set; }

	/// <summary>
    /// The text box on the page that filters it, whichever heading the timeline puts a
    /// day under.
    /// </summary>
	/// <remarks>
    /// The timeline owns no box: the page holds one box and this
    /// <see cref="SharedListFilter" />, and hands it every timeline sharing the page —
    /// each reads it, and shows no days and no heading a day lives under once no entry
    /// under that heading survives it.
    /// </remarks>
	[Parameter]
	public SharedListFilter? SharedFilter { get; set; }

	/// <summary>
    /// The texts in an entry the filter reads.
    /// </summary>
	[Parameter]
	public Func<TItem, IEnumerable<string>>? FilterText { get; set; }

	[Inject]
	private IStringLocalizer<ComponentText> Localizer { get; set; } = default!;

	/// <summary>
	/// Rebuilt on every read from the shared filter, so paging, grouping and the counts reported to
	/// the filter all see the same surviving entries.
	/// </summary>
	private IReadOnlyList<TItem> Matching
	{
		get
		{
			var filter = this.SharedFilter;
			if (filter is null || !filter.IsActive || this.FilterText is not { } texts)
			{
				return this.Items;
			}

			return [.. this.Items.Where(item => RowFilter.Matches(filter.Words, texts(item)))];
		}
	}

	/// <summary>
	/// Never negative, so the Show earlier button appears only while matching entries are still
	/// hidden.
	/// </summary>
	private int Remaining => Math.Max(0, this.Matching.Count - this.Shown);

	private int Shown
	{
		get
		{
			if (this.PageSize is null)
			{
				return this.Matching.Count;
			}

			// With PageSize 10, a stored 0 shows 10 and a stored 20 shows 20, but never more than
			// match: 7 matches show 7.
			return Math.Min(this.Matching.Count, Math.Max(this.shown, this.PageSize.Value));
		}
	}

	/// <summary>
    /// The entries showing, each run of entries on the day it falls on, in the order the
    /// entries give — so each day shows once, under its one heading.
    /// </summary>
	private IEnumerable<(DateOnly Day, List<TItem> Entries)> Days
	{
		get
		{
			(DateOnly Day, List<TItem> Entries)? run = null;

			// Groups only adjacent entries, so Items must already be in day order; the same day
			// split by another day would get two sections and a duplicate key.
			foreach (var item in this.Matching.Take(this.Shown))
			{
				var day = this.Day(item);
				// Entries is a List shared by the tuple copy, so adding through the pattern's copy
				// grows the run being built.
				if (run is { Day: var runDay } running && runDay == day)
				{
					running.Entries.Add(item);
					continue;
				}

				if (run is not null)
				{
					yield return run.Value;
				}

				run = (day, [item]);
			}

			if (run is not null)
			{
				yield return run.Value;
			}
		}
	}

	protected override void OnParametersSet()
	{
		// Checked on every parameter set, since Level is a plain parameter a page may change after
		// first render.
		if (this.Level is < 2 or > 6)
		{
			throw new InvalidOperationException($"A timeline's day headings are at a level from 2 to 6, not {this.Level}.");
		}

		// A PageSize below one would make ShowEarlier reveal nothing or move backwards.
		if (this.PageSize is { } size && size < 1)
		{
			throw new InvalidOperationException($"A timeline's PageSize is how many entries it shows at a time: at least one, not {this.PageSize}.");
		}

		if (this.SharedFilter is not null && this.FilterText is null)
		{
			throw new InvalidOperationException("A timeline given a SharedFilter matches each entry's texts: give it FilterText, the texts of an entry the filter reads.");
		}

		this.ReadFilter();
	}

	private void ReadFilter()
	{
		// A new or removed filter swaps the attachment and returns, as attaching is taken to bring
		// the filter's own update; otherwise the filter is told the rows may have changed with the
		// new Items.
		if (!ReferenceEquals(this.attachedFilter, this.SharedFilter))
		{
			this.attachedFilter?.Detach(this);
			this.attachedFilter = this.SharedFilter;
			this.attachedFilter?.Attach(this);
			return;
		}

		this.SharedFilter?.RowsChanged();
	}

	int IFilteredList.RowsShown => this.Matching.Count;

	int IFilteredList.RowsInAll => this.Items.Count;

	void IFilteredList.FilterChanged()
	{
		// A new filter starts back at the first page, not at however far the user had paged under
		// the old words.
		this.shown = 0;
		// The filter may change from another component's event, so the render is marshalled onto
		// this component's dispatcher.
		_ = this.InvokeAsync(this.StateHasChanged);
	}

	/// <summary>
    /// Detaches from the box on departing, if the page had one.
    /// </summary>
	public void Dispose()
	{
		this.attachedFilter?.Detach(this);
	}

	/// <summary>
	/// Without a Key the entry itself is the render key, so two equal entries on one day would
	/// collide.
	/// </summary>
	private object KeyOf(TItem item) => this.Key?.Invoke(item) ?? item!;

	/// <summary>
    /// Extends what shows by one page.
    /// </summary>
	private void ShowEarlier()
	{
		// Grows from what shows now rather than from the stored floor, so each press adds exactly
		// one PageSize.
		this.shown = this.Shown + this.PageSize!.Value;
	}

	/// <summary>
    /// The day's heading at the level the timeline has been given.
    /// </summary>
	private RenderFragment Heading(DateOnly day) => builder =>
	{
		builder.OpenElement(0, $"h{this.Level}");
		builder.AddAttribute(1, "class", "timeline__day-heading");
		builder.AddContent(2, this.DayWords?.Invoke(day) ?? day.ToString("dddd d MMMM yyyy", CultureInfo.CurrentUICulture));
		builder.CloseElement();
	};

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "timeline");
		builder.AddAttribute(2, "aria-label", this.Label);

		// Empty shows only when there are no entries at all; entries all hidden by the filter
		// leave the container empty instead.
		if (this.Items.Count == 0)
		{
			builder.AddContent(3, this.Empty);
		}
		else if (this.Matching.Count > 0)
		{
			foreach (var (day, entries) in this.Days)
			{
				builder.OpenElement(4, "section");
				builder.AddAttribute(5, "class", "timeline__day");
				// Keyed by day so a day's section keeps its DOM when earlier pages are revealed
				// above or filtering removes neighbours.
				builder.SetKey(day);
				builder.AddContent(6, this.Heading(day));
				builder.AddMarkupContent(7, "\n                ");
				builder.OpenElement(8, "ol");
				builder.AddAttribute(9, "class", "timeline__entries");

				foreach (var entry in entries)
				{
					builder.OpenElement(10, "li");
					builder.AddAttribute(11, "class", "timeline__entry");
					builder.SetKey(this.KeyOf(entry));
					builder.AddContent(12, this.ChildContent(entry));
					builder.CloseElement();
				}

				builder.CloseElement();
				builder.CloseElement();
			}

			if (this.Remaining > 0)
			{
				builder.OpenElement(13, "div");
				builder.AddAttribute(14, "class", "timeline__more");
				builder.OpenComponent<Button>(15);
				builder.AddComponentParameter(16, nameof(Button.Kind), ButtonKind.Neutral);
				builder.AddComponentParameter(17, nameof(Button.Glyph), Glyph.ShowAll);
				builder.AddComponentParameter(18, "type", "button");
				// Plain Action callback, so each press also rerenders the timeline with the larger
				// page.
				builder.AddComponentParameter(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.ShowEarlier));
				builder.AddAttribute(20, nameof(Button.ChildContent), (RenderFragment)(child =>
				{
					child.AddContent(21, this.Localizer["Timeline.ShowEarlier", this.Remaining].Value);
				}));
				builder.CloseComponent();
				builder.CloseElement();
			}
		}

		builder.CloseElement();
	}

	/// <summary>
    /// The heading's level — <c>3</c>, inside a page whose heading is the <c>Level</c>-2,
    /// the default.
    /// </summary>
	[Parameter]
	public int Level { get; set; } = 3;
}
