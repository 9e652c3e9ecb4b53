using System.Globalization;
using System.Text;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Tables;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Charts;

/// <summary>A line chart of one or more series over time, a point per item at its date.</summary>
/// <remarks>
/// The lines are a picture, with a description for screen readers and one table underneath naming
/// each date's figures per series. The value axis is worked out from the figures and the date axis
/// from the first and last dates; with no figures at all there is no chart, only a sentence saying so.
/// </remarks>
[CascadingTypeParameter(nameof(TItem))]
public sealed class LineChart<TItem> : ComponentBase
{
    /// <summary>The most rulings the date axis carries.</summary>
    private const int MostDateTicks = 6;

    /// <summary>The rows the chart draws, a point each.</summary>
    [Parameter, EditorRequired] public IReadOnlyList<TItem> Items { get; set; } = [];

    /// <summary>The day each row's points stand at.</summary>
    [Parameter, EditorRequired] public Func<TItem, DateOnly> Date { get; set; } = default!;

    /// <summary>The series, each a <see cref="LineSeries{TItem}"/> naming its own value.</summary>
    [Parameter, EditorRequired] public RenderFragment ChildContent { get; set; } = default!;

    /// <summary>The words a screen reader gives the chart, and the caption of its table.</summary>
    [Parameter, EditorRequired] public string Label { get; set; } = string.Empty;

    private readonly List<LineSeries<TItem>> series = [];

    [Inject] private IStringLocalizer<ComponentText> Text { get; set; } = default!;

    /// <summary>Each chart takes the next number, so the ids of its description stay distinct on one page.</summary>
    private string Id { get; } = ElementIds.Next("line-chart");

    /// <summary>One point of a line, measured 0-100 of the plot.</summary>
    private sealed record Point(double Left, double Top);

    /// <summary>One series' line: its pieces between the dates that have no figure, and its points.</summary>
    private sealed record Line(int Look, string Name, IReadOnlyList<IReadOnlyList<Point>> Pieces, IReadOnlyList<Point> Points);

    private sealed record ValueTick(double Top, string Label);

    private sealed record TableRow(string Date, IReadOnlyList<string> Values);

    private sealed record Drawing(IReadOnlyList<Line> Lines, IReadOnlyList<ValueTick> ValueTicks,
        IReadOnlyList<DateTick> DateTicks, IReadOnlyList<TableRow> Rows);

    /// <summary>Called by a <see cref="LineSeries{TItem}"/> as it enters the chart.</summary>
    internal void Add(LineSeries<TItem> line) => series.Add(line);

    /// <summary>Called by a <see cref="LineSeries{TItem}"/> as it leaves the chart.</summary>
    internal void Remove(LineSeries<TItem> line) => series.Remove(line);

    protected override void OnParametersSet()
    {
        if (string.IsNullOrWhiteSpace(Label))
        {
            throw new InvalidOperationException(
                "A line chart says what it shows: give it a Label. It is the chart's name to a screen reader.");
        }

        if (Date is null)
        {
            throw new InvalidOperationException("A line chart's axis is time: give it Date.");
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<LineChart<TItem>>>(0);
        builder.AddComponentParameter(1, "Value", this);
        builder.AddComponentParameter(2, "IsFixed", true);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(4, ChildContent);
            // Deferred, so the series inside have joined the chart before it is drawn.
            content.OpenComponent<Defer>(5);
            content.AddComponentParameter(6, "ChildContent", (RenderFragment)Chart);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>Works the drawing out from the data, so the chart measures nothing in the browser;
    /// null where no series has a figure.</summary>
    private Drawing? Draw()
    {
        if (series.Count == 0)
        {
            throw new InvalidOperationException(
                "A line chart draws at least one series: declare a LineSeries inside it.");
        }

        List<(DateOnly Day, decimal?[] Values)> rows = Items
            .Select(item => (Day: Date(item), Values: series.Select(line => line.Value!(item)).ToArray()))
            .OrderBy(row => row.Day)
            .ToList();
        List<decimal> defined = rows.SelectMany(row => row.Values).OfType<decimal>().ToList();
        if (defined.Count == 0)
        {
            return null;
        }

        ValueAxis axis = ValueAxis.For(defined.Min(), defined.Max());
        DateOnly first = rows[0].Day;
        DateOnly last = rows[^1].Day;
        int span = last.DayNumber - first.DayNumber;
        // As on the date axis: a single day stands in the middle.
        double LeftOf(DateOnly day) => span == 0 ? 50 : (day.DayNumber - first.DayNumber) * 100.0 / span;

        List<Line> lines = series.Select((line, index) =>
        {
            // A date with no figure breaks the line, so no figure is drawn that was never given.
            List<IReadOnlyList<Point>> pieces = [];
            List<Point> points = [];
            List<Point> piece = [];
            foreach ((DateOnly day, decimal?[] values) in rows)
            {
                if (values[index] is decimal value)
                {
                    Point point = new(LeftOf(day), axis.Top(value));
                    piece.Add(point);
                    points.Add(point);
                }
                else if (piece.Count > 0)
                {
                    pieces.Add(piece);
                    piece = [];
                }
            }

            if (piece.Count > 0)
            {
                pieces.Add(piece);
            }

            return new Line(index + 1, line.Name, pieces, points);
        }).ToList();

        CultureInfo culture = CultureInfo.CurrentCulture;
        return new Drawing(lines,
            [.. axis.Ticks.Select(tick => new ValueTick(axis.Top(tick), FigureFormat.Figure(tick, axis.Decimals)))],
            DateAxis.Ticks(first, last, MostDateTicks, culture, CultureInfo.CurrentUICulture),
            [.. rows.Select(row => new TableRow(row.Day.ToString("d", culture), [.. row.Values.Select(Written)]))]);
    }

    /// <summary>A whole figure; a dash where there is none.</summary>
    private static string Written(decimal? value) => value is decimal figure ? FigureFormat.Figure(figure, 0) : "–";

    private static string Position(double percent) => Math.Round(percent, 3).ToString("0.###", CultureInfo.InvariantCulture);

    private static string PointsOf(IReadOnlyList<Point> piece)
    {
        StringBuilder points = new();
        foreach (Point point in piece)
        {
            points.Append(Position(point.Left)).Append(',').Append(Position(point.Top)).Append(' ');
        }

        return points.ToString().TrimEnd();
    }

    /// <summary>The chart's whole figure: the legend, the plot, the table and the description the plot points at.</summary>
    private void Chart(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "figure");
        builder.AddAttribute(1, "class", "line-chart");
        builder.AddAttribute(2, "id", Id);

        if (Draw() is not { } drawing)
        {
            builder.OpenElement(3, "p");
            builder.AddAttribute(4, "class", "line-chart__none");
            builder.AddContent(5, Text["LineChart.NoValues"]);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(6, "ul");
            builder.AddAttribute(7, "class", "line-chart__legend");
            foreach (Line line in drawing.Lines)
            {
                builder.OpenElement(8, "li");
                builder.AddAttribute(9, "class", $"line-chart__key line-chart__series--{line.Look}");
                builder.AddMarkupContent(10, "<span class=\"line-chart__swatch\" aria-hidden=\"true\"></span>");
                builder.OpenElement(11, "span");
                builder.AddContent(12, line.Name);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "line-chart__frame");

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "line-chart__values");
            builder.AddAttribute(21, "aria-hidden", "true");
            foreach (ValueTick tick in drawing.ValueTicks)
            {
                builder.OpenElement(22, "span");
                builder.AddAttribute(23, "class", "line-chart__value");
                builder.AddAttribute(24, "style", $"top: {Position(tick.Top)}%");
                builder.AddContent(25, tick.Label);
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "line-chart__plot");
            builder.AddAttribute(28, "role", "img");
            builder.AddAttribute(29, "aria-label", Label);
            builder.AddAttribute(30, "aria-describedby", Id + "-description");

            // The lines are drawn in the plot's own 0-100 measure, stretched to its box; the
            // stroke keeps its width however the box is stretched.
            builder.OpenElement(31, "svg");
            builder.AddAttribute(32, "class", "line-chart__lines");
            builder.AddAttribute(33, "viewBox", "0 0 100 100");
            builder.AddAttribute(34, "preserveAspectRatio", "none");
            builder.AddAttribute(35, "aria-hidden", "true");
            foreach (ValueTick tick in drawing.ValueTicks)
            {
                builder.OpenElement(36, "line");
                builder.AddAttribute(37, "class", "line-chart__grid");
                builder.AddAttribute(38, "x1", "0");
                builder.AddAttribute(39, "x2", "100");
                builder.AddAttribute(40, "y1", Position(tick.Top));
                builder.AddAttribute(41, "y2", Position(tick.Top));
                builder.AddAttribute(42, "vector-effect", "non-scaling-stroke");
                builder.CloseElement();
            }

            foreach (Line line in drawing.Lines)
            {
                foreach (IReadOnlyList<Point> piece in line.Pieces)
                {
                    builder.OpenElement(43, "polyline");
                    builder.AddAttribute(44, "class", $"line-chart__line line-chart__series--{line.Look}");
                    builder.AddAttribute(45, "points", PointsOf(piece));
                    builder.AddAttribute(46, "fill", "none");
                    builder.AddAttribute(47, "vector-effect", "non-scaling-stroke");
                    builder.CloseElement();
                }
            }

            builder.CloseElement();

            // The points are drawn over the lines as marks of their own, so a figure between two
            // missing ones still shows, and the marks stay round however the plot is stretched.
            foreach (Line line in drawing.Lines)
            {
                foreach (Point point in line.Points)
                {
                    builder.OpenElement(48, "span");
                    builder.AddAttribute(49, "class", $"line-chart__point line-chart__series--{line.Look}");
                    builder.AddAttribute(50, "style", $"left: {Position(point.Left)}%; top: {Position(point.Top)}%");
                    builder.CloseElement();
                }
            }

            builder.CloseElement();

            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "line-chart__dates");
            builder.AddAttribute(53, "aria-hidden", "true");
            foreach (DateTick tick in drawing.DateTicks)
            {
                builder.OpenElement(54, "span");
                builder.AddAttribute(55, "class", "line-chart__date");
                builder.AddAttribute(56, "style", $"left: {Position(tick.Left)}%");
                builder.AddContent(57, tick.Label);
                if (tick.Year is not null)
                {
                    builder.OpenElement(58, "span");
                    builder.AddAttribute(59, "class", "line-chart__year");
                    builder.AddContent(60, tick.Year);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.AddContent(61, OwnTable(drawing));
        }

        builder.OpenElement(62, "p");
        builder.AddAttribute(63, "class", "line-chart__description");
        builder.AddAttribute(64, "id", Id + "-description");
        builder.AddContent(65, Text["Chart.FiguresFollow"]);
        builder.CloseElement();

        builder.CloseElement();
    }

    private RenderFragment OwnTable(Drawing drawing) => builder =>
    {
        // The figures the chart draws, a row per date and a column per series.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "line-chart__table");
        builder.OpenElement(2, "table");
        builder.OpenElement(3, "caption");
        builder.AddContent(4, Label);
        builder.CloseElement();
        builder.OpenElement(5, "thead");
        builder.OpenElement(6, "tr");
        builder.OpenElement(7, "th");
        builder.AddAttribute(8, "scope", "col");
        builder.AddContent(9, Text["Chart.Date"]);
        builder.CloseElement();
        foreach (Line line in drawing.Lines)
        {
            builder.OpenElement(10, "th");
            builder.AddAttribute(11, "scope", "col");
            builder.AddContent(12, line.Name);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(13, "tbody");
        foreach (TableRow row in drawing.Rows)
        {
            builder.OpenElement(14, "tr");
            builder.OpenElement(15, "th");
            builder.AddAttribute(16, "scope", "row");
            builder.AddContent(17, row.Date);
            builder.CloseElement();
            foreach (string value in row.Values)
            {
                builder.OpenElement(18, "td");
                builder.AddContent(19, value);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    };
}
