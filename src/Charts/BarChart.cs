using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using Misadex.Web.Components.Tables;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Charts;

public sealed partial class BarChart<TItem>
{
    /// <summary>The most category labels the wide and the narrow layouts show; past that, only
    /// every second, third or further one is labelled.</summary>
    private const int LabelsWide = 12;
    private const int LabelsNarrow = 6;

    /// <summary>How many series a chart carries before each is drawn in a plot of its own.</summary>
    private const int SmallMultiplesFrom = 3;

    private sealed record CategoryOf(TItem Item, string Axis, string? Year, string Period);

    private sealed record CategoryLabel(string Text, string? Year);

    /// <summary>One upright bar, measured 0-100 of its own plot.</summary>
    /// <param name="Series">The look it draws in: 1 for the series the chart is about, 2 for
    /// any other.</param>
    /// <param name="Negative">Whether the value is below zero, for the marking, since colour alone
    /// does not say so.</param>
    private sealed record Bar(int Series, double Left, double Width, double Top, double Height,
                              bool Negative, bool InProgress);

    /// <summary>One plot's bars across every period, measured 0-100 of the plot, with each
    /// period's figures as JSON for the script.</summary>
    /// <param name="Name">The series the plot is drawn for when each has its own; <c>null</c>
    /// otherwise.</param>
    private sealed record Plot(string? Name, IReadOnlyList<string> SeriesNames, IReadOnlyList<Bar> Bars,
                               string Points);

    /// <summary>One of the plot's scale steps: its place up plot and what it shows.</summary>
    private sealed record ValueTick(double Top, string Label);

    /// <summary>One month or category's figures for the chart's own table, in the order its series
    /// are named.</summary>
    private sealed record TableRow(string Period, bool InProgress, IReadOnlyList<string> Values);

    /// <summary>The drawing, measured 0-100 of its plot in both dimensions, so the markup never
    /// measures.</summary>
    private sealed record Drawing(
        IReadOnlyList<Plot> Plots,
        bool SmallMultiples,
        IReadOnlyList<string> SeriesNames,
        IReadOnlyList<ValueTick> ValueTicks,
        double Zero,
        IReadOnlyList<CategoryLabel> WideLabels,
        IReadOnlyList<CategoryLabel> NarrowLabels,
        bool AnyInProgress,
        IReadOnlyList<TableRow> Rows)
    {
        public static Drawing Nothing { get; } = new(
            [], false, [], [], 0, [], [], false, []);

        public bool IsEmpty => Plots.Count == 0;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<BarChart<TItem>>>(0);
        builder.AddComponentParameter(1, "Value", this);
        builder.AddComponentParameter(2, "IsFixed", true);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(4, ChildContent);
            content.AddMarkupContent(5, "\n    ");
            content.AddContent(6, Deferred(Chart));
        }));
        builder.CloseComponent();
    }

    private static RenderFragment Deferred(RenderFragment content) => builder =>
    {
        builder.OpenComponent<Defer>(0);
        builder.AddComponentParameter(1, "ChildContent", content);
        builder.CloseComponent();
    };

    private IReadOnlyList<BarSeries<TItem>> Series
    {
        get
        {
            if (series.Count == 0)
            {
                throw new InvalidOperationException(
                    "A bar chart draws at least one series: declare a BarSeries inside it.");
            }

            // Emphasis says what the chart is about: that one series in look 1, every other in
            // look 2. Two of them would say the chart is about both.
            if (series.Count(bars => bars.Emphasised) > 1)
            {
                throw new InvalidOperationException(
                    "A bar chart emphasises one series at most: say Emphasised on the one the chart is about, and on no other.");
            }

            return series;
        }
    }

    /// <summary>The series' look as the legend draws them: a single series is the chart's own,
    /// in look 1.</summary>
    private int LegendLookOf(int index) => series.Count == 1 ? 1 : LookOf(series, index);

    /// <summary>Works the drawing out from the data, so the chart measures nothing in the
    /// browser.</summary>
    private Drawing Draw()
    {
        IReadOnlyList<BarSeries<TItem>> declared = Series;
        List<CategoryOf> categories = Categories(CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture);

        // Row per category, column per declared series, in declaration order; a null entry means
        // that series has no figure for that period and draws no bar there.
        List<Nullable<decimal>[]> values = categories
            .Select(category => declared.Select(bars => bars.Value(category.Item)).ToArray())
            .ToList();
        List<bool[]> inProgress = categories
            .Select(category => declared.Select(bars => bars.InProgress?.Invoke(category.Item) ?? false).ToArray())
            .ToList();

        // Only defined figures set the axis: with every value null, or no items at all, the chart
        // shows the no-values sentence instead of a frame.
        List<decimal> defined = values.SelectMany(row => row).OfType<decimal>().ToList();
        if (defined.Count == 0)
        {
            return Drawing.Nothing;
        }

        // Zero is always on the axis, because a bar's length is what the figure is and a bar against any other
        // line says nothing.
        decimal floor = Math.Min(decimal.Zero, defined.Min());
        decimal top = Math.Max(decimal.Zero, defined.Max());
        // Reached only when every figure is zero; top becomes 1 so the axis has a span, e.g. all
        // zeros gives an axis from 0 to 1.
        if (floor == top)
        {
            top = decimal.One;
        }

        ValueAxis axis = ValueAxis.For(floor, top);
        double zero = axis.Top(decimal.Zero);

        int periods = categories.Count;
        // Each period gets an equal share of the width, e.g. 8 periods give columns 12.5 wide.
        // There is always at least one period here, since defined figures came from some row.
        double column = 100.0 / periods;

        // Up to two series sit side by side in one plot; from three on, each series is drawn in a plot of its own,
        // named after it.
        List<(string? Name, int[] Series)> groups = declared.Count >= SmallMultiplesFrom
            ? declared.Select((bars, index) => (bars.Name, new[] { index })).ToList()
            : [(null, Enumerable.Range(0, declared.Count).ToArray())];

        List<Plot> all = groups.Select(group =>
        {
            List<Bar> bars = [];
            // Bars fill 60% of a column when alone and 80% when sharing it, split evenly: with two
            // series in a 12.5 column each bar is 12.5 × 0.8 / 2 = 5 wide, starting 1.25 in from
            // the column's edge.
            double share = group.Series.Length == 1 ? 0.6 : 0.8;
            double width = column * share / group.Series.Length;

            for (int index = 0; index < periods; ++index)
            {
                double start = (index * column) + (column * (1 - share) / 2);
                for (int place = 0; place < group.Series.Length; ++place)
                {
                    int series = group.Series[place];
                    if (values[index][series] is decimal value)
                    {
                        // A bar always runs between zero and its value: for a positive figure the
                        // top is the value and the bottom zero, for a negative one the top is zero
                        // and the bottom the value, so the height stays positive either way.
                        double measured = axis.Top(Math.Max(value, decimal.Zero));
                        double other = axis.Top(Math.Min(value, decimal.Zero));
                        // A single series' own bar is the one the chart is about, so it is look 1 whether or not
                        // the series carries the chart's own emphasis.
                        bars.Add(new(group.Series.Length == 1 ? 1 : LookOf(declared, series),
                                     start + (place * width), width, measured, other - measured, value < decimal.Zero, inProgress[index][series]));
                    }
                }
            }

            // Per period the script receives the column's centre, its width, the period name, each
            // series' written figure or dash, and whether any series in the group is in progress,
            // in that order.
            IEnumerable<object[]> points = categories.Select((category, i) => new object[]
            {
                Rounded((i * column) + (column / 2)),
                Rounded(column),
                category.Period,
                group.Series.Select(index => Written(values[i][index])).ToArray(),
                group.Series.Any(index => inProgress[i][index])
            });

            return new Plot(group.Name, [.. group.Series.Select(index => declared[index].Name)], bars,
                            JsonSerializer.Serialize(points));
        }).ToList();

        List<TableRow> rows = categories.Select((category, i) => new TableRow(
            category.Period,
            inProgress[i].Any(flag => flag),
            [.. values[i].Select(Written)])).ToList();

        // More than one group happens only when there are three or more series, each in a plot of
        // its own.
        bool smallMultiples = groups.Count > 1;
        return new Drawing(all, smallMultiples, [.. declared.Select(bars => bars.Name)],
            [.. axis.Ticks.Select(tick => new ValueTick(axis.Top(tick), FigureFormat.Figure(tick, axis.Decimals)))],
            zero, Labelled(categories, LabelsWide), Labelled(categories, LabelsNarrow),
            inProgress.Any(row => row.Any(flag => flag)), rows);
    }

    /// <summary>Which look each series draws in: the emphasised one, or the first when none is,
    /// look 1, and every other look 2.</summary>
    private static int LookOf(IReadOnlyList<BarSeries<TItem>> declared, int index) =>
        declared.Select((bars, i) => (bars, i)).FirstOrDefault(entry => entry.bars.Emphasised).i == index
            ? 1
            : 2;

    /// <summary>A figure written to the chart's decimals, the way the tables write it; a dash
    /// where there is none.</summary>
    private string Written(decimal? value) => value is decimal figure ? FigureFormat.Figure(figure, Decimals) : "–";

    private List<CategoryOf> Categories(CultureInfo culture, CultureInfo words)
    {
        if (Month is { } month)
        {
            // In the months' order, with the year written under the first month of each year.
            List<(TItem Item, DateOnly Day)> ordered = Items
                .Select(item => (Item: item, Day: month(item)))
                .OrderBy(entry => entry.Day)
                .ToList();

            List<CategoryOf> all = new(ordered.Count);
            int? previous = null;
            foreach ((TItem item, DateOnly day) in ordered)
            {
                string year = day.Year.ToString(culture);
                all.Add(new(item, words.DateTimeFormat.GetAbbreviatedMonthName(day.Month),
                             day.Year == previous ? null : year,
                             words.DateTimeFormat.GetMonthName(day.Month) + " " + year));
                previous = day.Year;
            }

            return all;
        }

        return Items
            .Select(item =>
            {
                string category = Category!(item);
                return new CategoryOf(item, category, null, category);
            })
            .ToList();
    }

    private static IReadOnlyList<CategoryLabel> Labelled(List<CategoryOf> categories, int most)
    {
        // The labelling step spaces labels so at most `most` show, e.g. 30 categories at 12 gives
        // a step of 3, labelling periods 0, 3, 6 and so on. With no categories the step stays at
        // 1.
        int step = Math.Max(1, (int)Math.Ceiling((double)categories.Count / most));
        return categories
            .Select((category, i) => i % step == 0
                ? new CategoryLabel(category.Axis, categories.Take(i + 1).Skip(Math.Max(0, i - step + 1))
                    .LastOrDefault(entry => entry.Year is not null)?.Year)
                : new CategoryLabel(string.Empty, null))
            .ToList();
    }

    /// <summary>Rounds a percentage to three places.</summary>
    private static double Rounded(double percent) => Math.Round(percent, 3);

    private static string Position(double percent) => Rounded(percent).ToString("0.###", CultureInfo.InvariantCulture) + "%";

    private static string BarStyle(Bar bar) =>
        $"inset-inline-start: calc({Position(bar.Left)} + 1px); inline-size: calc({Position(bar.Width)} - 2px); " +
        $"inset-block-start: {Position(bar.Top)}; block-size: {Position(bar.Height)}";

    private static string BarClasses(Bar bar) => "bar-chart__bar" + $" bar-chart__series--{bar.Series}" +
        (bar.Negative ? " bar-chart__bar--negative" : string.Empty) + (bar.InProgress ? " bar-chart__bar--in-progress" : string.Empty);

    /// <summary>The chart's whole figure: the legend, the plots, the chart's own table where no
    /// other carries its figures, and the description the plots point at.</summary>
    private RenderFragment Chart => drawing =>
    {
        drawing.OpenElement(0, "figure");
        drawing.AddMultipleAttributes(1, Attributes);
        drawing.AddAttribute(2, "id", Id);

        // Draw runs again on every render of the chart, and may throw from Series when no series
        // or more than one emphasised series is declared.
        if (Draw() is not { IsEmpty: false } bars)
        {
            // No period to show, so no axis to show it on: saying why, in the place a chart draws, is
            // a sentence rather than an empty frame with an axis that names nothing.
            drawing.OpenElement(3, "p");
            drawing.AddAttribute(4, "class", "bar-chart__none");
            drawing.AddContent(5, Text["BarChart.NoValues"]);
            drawing.CloseElement();
        }
        else
        {
            // With a plot per series each plot carries its own name, so the legend is drawn only
            // for the in-progress key in that case.
            if (!bars.SmallMultiples || bars.AnyInProgress)
            {
                drawing.OpenElement(6, "ul");
                drawing.AddAttribute(7, "class", "bar-chart__legend");
                if (!bars.SmallMultiples)
                {
                    for (int i = 0; i < bars.SeriesNames.Count; ++i)
                    {
                        drawing.OpenElement(8, "li");
                        drawing.AddAttribute(9, "class", $"bar-chart__key bar-chart__series--{LegendLookOf(i)}");
                        drawing.AddContent(10, Swatch(false));
                        drawing.AddMarkupContent(11, "\n                                    ");
                        drawing.OpenElement(12, "span");
                        drawing.AddContent(13, bars.SeriesNames[i]);
                        drawing.CloseElement();
                        drawing.CloseElement();
                    }
                }

                if (bars.AnyInProgress)
                {
                    // The month still open, whichever series it is in: declared once, in the legend.
                    drawing.OpenElement(14, "li");
                    drawing.AddAttribute(15, "class", "bar-chart__key bar-chart__series--1");
                    drawing.AddContent(16, Swatch(true));
                    drawing.AddMarkupContent(17, "\n                                ");
                    drawing.OpenElement(18, "span");
                    drawing.AddContent(19, Text["BarChart.InProgress"]);
                    drawing.CloseElement();
                    drawing.CloseElement();
                }

                drawing.CloseElement();
            }

            if (bars.SmallMultiples && !string.IsNullOrWhiteSpace(Unit))
            {
                // With a plot per series the unit is written once above them all rather than in each.
                drawing.OpenElement(20, "p");
                drawing.AddAttribute(21, "class", "bar-chart__unit");
                drawing.AddAttribute(22, "aria-hidden", "true");
                drawing.AddContent(23, Unit);
                drawing.CloseElement();
            }

            // Every group's plot side by side: one for an ordinary chart, one per series for small
            // multiples.
            drawing.OpenElement(24, "div");
            drawing.AddAttribute(25, "class", bars.SmallMultiples ? "bar-chart__drawings bar-chart__drawings--multiples" : "bar-chart__drawings");

            foreach (Plot plot in bars.Plots)
            {
                drawing.AddContent(26, PlotOf(bars, plot));
            }

            drawing.CloseElement();

            if (HasOwnTable)
            {
                drawing.AddContent(27, OwnTable(bars));
            }
        }

        // The description the plots point at: it says the figures follow in the chart's own table,
        // or names the table that carries them.
        drawing.OpenElement(28, "p");
        drawing.AddAttribute(29, "class", "bar-chart__description");
        drawing.AddAttribute(30, "id", Id + "-description");
        drawing.AddContent(31, HasOwnTable ? Text["Chart.FiguresFollow"] : Text["BarChart.Description", TableName!]);
        drawing.CloseElement();

        // A polite live region for the script to speak into.
        drawing.AddMarkupContent(32, "\n            <p class=\"bar-chart__spoken\" aria-live=\"polite\"></p>");

        drawing.CloseElement();
        drawing.AddMarkupContent(33, "\n    ");
    };

    private RenderFragment PlotOf(Drawing drawing, Plot plot) => _ =>
    {
        _.OpenElement(34, "div");
        _.AddAttribute(35, "class", "bar-chart__drawing");

        if (plot.Name is not null)
        {
            _.OpenElement(36, "p");
            _.AddAttribute(37, "class", "bar-chart__name");
            _.AddContent(38, plot.Name);
            _.CloseElement();
        }

        // The frame holds the value column, the plot with its tip, and the category labels under it.
        _.OpenElement(39, "div");
        _.AddAttribute(40, "class", "bar-chart__frame");

        if (plot.Name is null && !string.IsNullOrWhiteSpace(Unit))
        {
            _.OpenElement(41, "p");
            _.AddAttribute(42, "class", "bar-chart__unit");
            _.AddAttribute(43, "aria-hidden", "true");
            _.AddContent(44, Unit);
            _.CloseElement();
        }

        // The value column, with the unit written once above it rather than on every tick.
        _.OpenElement(45, "div");
        _.AddAttribute(46, "class", "bar-chart__values");
        _.AddAttribute(47, "aria-hidden", "true");
        foreach (ValueTick tick in drawing.ValueTicks)
        {
            _.OpenElement(48, "span");
            _.AddAttribute(49, "class", "bar-chart__value");
            _.AddAttribute(50, "style", "top: " + Position(tick.Top));
            _.AddContent(51, tick.Label);
            _.CloseElement();
        }

        _.CloseElement();
        _.AddMarkupContent(52, "\n                ");
        _.OpenElement(53, "div");
        _.AddAttribute(54, "class", "bar-chart__stage");

        _.OpenElement(55, "div");
        _.AddAttribute(56, "class", "bar-chart__plot");
        _.AddAttribute(57, "tabindex", "0");
        _.AddAttribute(58, "role", "img");
        _.AddAttribute(59, "aria-label", plot.Name is null ? Label : Label + ": " + plot.Name);
        _.AddAttribute(60, "aria-describedby", Id + "-description");
        _.AddAttribute(61, "data-points", plot.Points);

        // A rule at every scale step.
        foreach (ValueTick tick in drawing.ValueTicks)
        {
            _.OpenElement(62, "span");
            _.AddAttribute(63, "class", "bar-chart__grid");
            _.AddAttribute(64, "style", "top: " + Position(tick.Top));
            _.CloseElement();
        }

        // The band the script places on the period being read; hidden until then.
        _.AddMarkupContent(65, "<span class=\"bar-chart__band\" hidden></span>");

        foreach (Bar bar in plot.Bars)
        {
            _.OpenElement(66, "span");
            _.AddAttribute(67, "class", BarClasses(bar));
            _.AddAttribute(68, "style", BarStyle(bar));
            _.CloseElement();
        }

        _.OpenElement(69, "span");
        _.AddAttribute(70, "class", "bar-chart__zero");
        _.AddAttribute(71, "style", "top: " + Position(drawing.Zero));
        _.CloseElement();

        _.CloseElement();
        _.AddMarkupContent(72, "\n                    ");
        _.OpenElement(73, "div");
        _.AddAttribute(74, "class", "bar-chart__tip");
        _.AddAttribute(75, "hidden");
        _.AddMarkupContent(76, "<p class=\"bar-chart__tip-period\"></p>");

        // The chart's unit once in the tip rather than against every row.
        if (!string.IsNullOrWhiteSpace(Unit))
        {
            _.OpenElement(77, "p");
            _.AddAttribute(78, "class", "bar-chart__tip-unit");
            _.AddContent(79, Unit);
            _.CloseElement();
        }
        _.OpenElement(80, "dl");
        _.AddAttribute(81, "class", "bar-chart__tip-values");
        for (int i = 0; i < plot.SeriesNames.Count; ++i)
        {
            _.OpenElement(82, "div");
            // A single-series plot is drawn in look 1, so its tip entry is too; otherwise the
            // tip's colour matches the legend by series index.
            _.AddAttribute(83, "class", $"bar-chart__tip-value bar-chart__series--{(plot.SeriesNames.Count == 1 ? 1 : LegendLookOf(i))}");
            _.OpenElement(84, "dt");
            _.AddContent(85, Swatch(false));
            _.AddContent(86, plot.SeriesNames[i]);
            _.CloseElement();
            _.AddMarkupContent(87, "\n                                    <dd></dd>");
            _.CloseElement();
        }

        _.CloseElement();
        _.AddMarkupContent(88, "\n                        ");
        _.OpenElement(89, "p");
        _.AddAttribute(90, "class", "bar-chart__tip-progress");
        _.AddAttribute(91, "hidden");
        _.AddContent(92, Text["BarChart.InProgress"]);
        _.CloseElement();
        _.CloseElement();
        _.CloseElement();

        // Both the wide and the narrow labels under the same plot, the style showing whichever fits.
        _.AddMarkupContent(93, "\n                ");
        _.AddContent(94, LabelsOf(drawing.WideLabels, "bar-chart__categories bar-chart__categories--wide"));
        _.AddMarkupContent(95, "\n                ");
        _.AddContent(96, LabelsOf(drawing.NarrowLabels, "bar-chart__categories bar-chart__categories--narrow"));

        _.CloseElement();
        _.CloseElement();
    };

    /// <summary>A legend's own swatch: the bar's own colour and marking, a decorative icon
    /// beside the name of the series.</summary>
    private static RenderFragment Swatch(bool inProgress) => _ =>
    {
        _.OpenElement(97, "span");
        _.AddAttribute(98, "class", inProgress ? "bar-chart__swatch bar-chart__swatch--in-progress" : "bar-chart__swatch");
        _.AddAttribute(99, "aria-hidden", "true");
        _.CloseElement();
    };

    private static RenderFragment LabelsOf(IReadOnlyList<CategoryLabel> labels, string classes) => _ =>
    {
        // An even division of the row, so every period's name sits under its own column rather than
        // relying on each label's own flex width.
        _.OpenElement(100, "div");
        _.AddAttribute(101, "class", classes);
        _.AddAttribute(102, "aria-hidden", "true");
        // The row of labels is divided into as many equal columns as there are periods, blanks
        // included, so each name lines up with its column.
        _.AddAttribute(103, "style", $"grid-template-columns: repeat({labels.Count}, minmax(0, 1fr))");
        foreach (CategoryLabel label in labels)
        {
            _.OpenElement(104, "span");
            _.AddAttribute(105, "class", "bar-chart__category");
            _.AddContent(106, label.Text);

            // The year under the first labelled month of each year, stacked rather than joined.
            if (label.Year is not null && label.Text.Length > 0)
            {
                _.OpenElement(107, "span");
                _.AddAttribute(108, "class", "bar-chart__year");
                _.AddContent(109, label.Year);
                _.CloseElement();
            }

            _.CloseElement();
        }

        _.CloseElement();
    };

    private RenderFragment OwnTable(Drawing drawing) => _ =>
    {
        // The figures the chart draws, a row per period and a column per series.
        _.OpenElement(110, "div");
        _.AddAttribute(111, "class", "bar-chart__table");
        _.OpenElement(112, "table");

        _.OpenElement(113, "caption");
        _.AddContent(114, string.IsNullOrWhiteSpace(Unit) ? Label : Label + " (" + Unit + ")");
        _.CloseElement();

        _.AddMarkupContent(115, "\n            ");
        _.OpenElement(116, "thead");
        _.OpenElement(117, "tr");
        _.OpenElement(118, "th");
        _.AddAttribute(119, "scope", "col");
        _.AddContent(120, Month is null ? Text["Chart.Category"] : Text["Chart.Month"]);
        _.CloseElement();

        foreach (string name in drawing.SeriesNames)
        {
            _.OpenElement(121, "th");
            _.AddAttribute(122, "scope", "col");
            _.AddContent(123, name);
            _.CloseElement();
        }

        _.CloseElement();
        _.CloseElement();
        _.AddMarkupContent(124, "\n            ");
        _.OpenElement(125, "tbody");

        foreach (TableRow row in drawing.Rows)
        {
            _.OpenElement(126, "tr");
            _.OpenElement(127, "th");
            _.AddAttribute(128, "scope", "row");
            _.AddContent(129, row.InProgress ? row.Period + " (" + Text["BarChart.InProgress"] + ")" : row.Period);
            _.CloseElement();

            foreach (string value in row.Values)
            {
                _.OpenElement(130, "td");
                _.AddContent(131, value);
                _.CloseElement();
            }

            _.CloseElement();
        }

        _.CloseElement();
        _.CloseElement();
        _.CloseElement();
    };
}
