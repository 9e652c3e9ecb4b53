using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Tables;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Misadex.Web.Components.Charts;

/// <summary>A bar chart of one or more series, a column per month or category.</summary>
/// <remarks>
/// <para>
/// The upright bars are <see cref="Chart"/>, with a description for screen readers and, when no
/// table elsewhere names the data, one table underneath naming each period's figures per series.
/// </para>
/// <para>
/// The axis always holds zero, and its top is worked out from the figures. With no figures at
/// all there is no chart, only a sentence saying so.
/// </para>
/// </remarks>
[CascadingTypeParameter(nameof(TItem))]
public sealed partial class BarChart<TItem> : ComponentBase, IAsyncDisposable
{
    private const string Module = "./_content/Misadex.Web.Components/misadex.js";

    /// <summary>The rows the chart draws, one column each.</summary>
    [Parameter, EditorRequired] public IReadOnlyList<TItem> Items { get; set; } = [];

    /// <summary>The month each bar belongs to; <c>null</c> when the chart's categories are
    /// given by <see cref="Category"/>.</summary>
    [Parameter] public Func<TItem, DateOnly>? Month { get; set; }

    /// <summary>The label each bar carries, when the chart has no months to give them.</summary>
    [Parameter] public Func<TItem, string>? Category { get; set; }

    /// <summary>The name of a table elsewhere that carries the chart's figures; when given, the
    /// chart draws no table of its own and its description names this one.</summary>
    [Parameter] public string? TableName { get; set; }

    /// <summary>What the axis measures, in words, said across the chart: "kg", "plants",
    /// "figure".</summary>
    [Parameter] public string? Unit { get; set; }

    /// <summary>How many places a figure carries, the same the tables over the
    /// same measures carry, so a chart and the table beside it agree to the figure.</summary>
    [Parameter] public int Decimals { get; set; }

    /// <summary>The series, each a <see cref="BarSeries{TItem}"/> naming its own value,
    /// marking, and label.</summary>
    /// <remarks>
    /// The month or the category is the bar's place; the series are what each place is made of,
    /// drawn side by side. With three or more, each series is drawn in a plot of its own.
    /// </remarks>
    [Parameter, EditorRequired] public RenderFragment ChildContent { get; set; } = default!;

    /// <summary>Whether the chart takes its compact look.</summary>
    [Parameter] public bool Compact { get; set; }

    /// <summary>Any further attributes, set on the chart's figure.</summary>
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>The words a screen reader gives the chart, and the caption of its own
    /// table.</summary>
    [Parameter, EditorRequired] public string Label { get; set; } = string.Empty;

    private IJSObjectReference? script;

    private readonly List<BarSeries<TItem>> series = [];

    [Inject] private IJSRuntime JavaScript { get; set; } = default!;
    [Inject] private IStringLocalizer<ComponentText> Text { get; set; } = default!;

    /// <summary>
    /// Each chart instance takes the next number from a counter shared by every BarChart of every
    /// item type, so the ids of the description and figure stay distinct on one page; Interlocked
    /// keeps two charts built at once from taking the same number.
    /// </summary>
    private string Id { get; } = ElementIds.Next("bar-chart");

    private IReadOnlyDictionary<string, object>? Attributes => ClassAttributes.With(AdditionalAttributes, Compact ? "bar-chart bar-chart--compact" : "bar-chart");

    /// <summary>
    /// A blank or whitespace-only TableName counts as none, so the chart then draws its own table
    /// and its description says the figures follow.
    /// </summary>
    private bool HasOwnTable => string.IsNullOrWhiteSpace(TableName);

    /// <summary>Called by a <see cref="BarSeries{TItem}"/> as it enters the chart.</summary>
    internal void Add(BarSeries<TItem> bars) => series.Add(bars);

    /// <summary>Called by a <see cref="BarSeries{TItem}"/> as it leaves the chart.</summary>
    internal void Remove(BarSeries<TItem> bars) => series.Remove(bars);

    protected override void OnParametersSet()
    {
        if (string.IsNullOrWhiteSpace(Label))
        {
            throw new InvalidOperationException(
                "A bar chart says what it shows: give it a Label. It is the chart's name to a screen reader.");
        }

        // Comparing the two null tests rejects both cases at once: neither given, and both given.
        // Categories later reads Category with a null-forgiving call, which this check is what
        // makes hold.
        if ((Month is null) == (Category is null))
        {
            throw new InvalidOperationException(
                "A bar chart's axis is months or categories: give it Month or Category, and not both.");
        }

        FigureFormat.RefuseThreeDecimals(Decimals, "A bar chart");
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The script that reads each plot's figures is loaded only once the page is interactive.
        if (firstRender && RendererInfo.IsInteractive)
        {
            // The module is imported once per component on the first interactive render; a
            // prerendered or static pass never touches JavaScript, which is why script can still
            // be null at disposal.
            script = await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);
            await script.InvokeVoidAsync("watchBarCharts");
        }
    }

    /// <summary>
    /// Only an imported module needs releasing; a chart that never rendered interactively returns
    /// at once.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (script is null)
        {
            return;
        }

        // Disposing after the circuit has dropped throws JSDisconnectedException; swallowing just
        // that one lets teardown finish while any other failure still surfaces.
        try
        {
            await script.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
            // The circuit is already gone.
        }
    }
}
