using System.Globalization;
using System.Text;
using System.Text.Json;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Tables;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Misadex.Web.Components.Charts;

/// <summary>
///     Shows parts of a whole as a ring, with their total in its hole. Each part is numbered in the ring and in the table
///     beside it, which gives every part's figure and share, so those who cannot see the ring read the same parts, in the
///     same order, as those who see it.
/// </summary>
/// <typeparam name="TItem">The thing whose parts are drawn: a row, a record.</typeparam>
public sealed class DonutChart<TItem> : ComponentBase, IAsyncDisposable
{
    /// <summary>The script module that watches the rings once the page is interactive.</summary>
    private const string Module = "./_content/Misadex.Web.Components/misadex.js";

    /// <summary>How far out the ring runs, in percent of the plot's width.</summary>
    private const double Outer = 38;

    /// <summary>How far in the ring's hole comes, in percent of the plot's width.</summary>
    private const double Inner = 24;

    /// <summary>The radius, in percent of the plot's width, the numbers sit on: just outside the ring.</summary>
    private const double NumberAt = 45.5;

    private IJSObjectReference? script;

    /// <summary>The parts, in the order they are meant to be read: the same order in the ring and the table.</summary>
    [Parameter, EditorRequired]
    public required IReadOnlyList<TItem> Items { get; set; } = [];

    /// <summary>Gives the name of each part, for the table and the note on parts left out.</summary>
    [Parameter, EditorRequired]
    public required Func<TItem, string> Name { get; set; }

    /// <summary>The part's value. A nullable decimal, money or otherwise, so a part with nothing to show is held back rather than coerced to zero.</summary>
    [Parameter, EditorRequired]
    public required Func<TItem, decimal?> Value { get; set; }

    /// <summary>Gives a part its colour, one of eight, from its own identity, so its colour follows the part rather than the sort order. Left <c>null</c>, parts take the colours in order.</summary>
    [Parameter]
    public Func<TItem, int>? Slot { get; set; }

    /// <summary>The heading of the table's name column; omitted, the heading follows the locale.</summary>
    [Parameter]
    public string? NameHeading { get; set; }

    /// <summary>What the figures are in, shown beside the total and as the table's value column's name; omitted, the centre carries no note and the column's name follows the locale.</summary>
    [Parameter]
    public string? Unit { get; set; }

    /// <summary>How many decimal places each figure and the total are shown to. Three are refused.</summary>
    [Parameter]
    public int Decimals { get; set; }

    /// <summary>
    ///     What becomes of a part whose value is below zero. The ring draws shares of a whole, and a share cannot be below
    ///     zero, so the default refuses. Otherwise such parts are left out of the ring and the table and named in a note
    ///     beneath the chart.
    /// </summary>
    [Parameter]
    public DonutNegatives Negatives { get; set; }

    /// <summary>Captures the attributes the chart is given beyond its own, and puts them on its figure.</summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    [Inject]
    private IJSRuntime JavaScript { get; set; } = null!;

    /// <summary>The chart's name: the table's caption, and the ring's name to a screen reader.</summary>
    [Parameter, EditorRequired]
    public required string Label { get; set; } = string.Empty;

    /// <summary>
    /// The counter is shared by every chart of every item type, so each instance gets its own id,
    /// and the description's id built from it stays unique on the page.
    /// </summary>
    private string Id { get; } = ElementIds.Next("donut-chart");

    private IReadOnlyDictionary<string, object> Attributes => ClassAttributes.With(AdditionalAttributes, "donut-chart");

    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    /// <summary>The parts of the chart every view reads: the figures the ring and the table are both written from, so they cannot speak differently.</summary>
    /// <param name="Parts">The parts shown, in the order <c>Items</c> gave them: a part with nothing to show is here, held back from the drawing and from the total.</param>
    /// <param name="Total">The total of the parts drawn, as the chart writes it, for the ring's hole and the table's foot alike.</param>
    /// <param name="LeftOut">The parts left out because they are below zero, as the chart writes them beneath it: empty otherwise.</param>
    /// <param name="Points">Every part's sweep, name, figure and share, for the script, as JSON.</param>
    private sealed record Drawing(
        IReadOnlyList<Part> Parts,
        string Total,
        IReadOnlyList<string> LeftOut,
        string Points)
    {
        /// <summary>True when there is nothing at all to draw: no part has a value.</summary>
        public bool IsEmpty => Parts.Count == 0;

        /// <summary>A drawing with nothing in it, for a set of parts with nothing among them to draw: the empty state's line, no plot, no total.</summary>
        public static Drawing Nothing { get; } = new([], string.Empty, [], "[]");
    }

    /// <summary>One part, as the chart shows it: its number, its name, its colour, its figures as written, its part of the whole as written, and where it sits in the ring.</summary>
    /// <param name="Number">The part's number: its place in the ring and in the table.</param>
    /// <param name="Name">The part's name as <c>Name</c> gives it.</param>
    /// <param name="Slot">The colour the part is marked by, one of eight, the same in the ring and in the table.</param>
    /// <param name="Written">The part's value as the table reads it: <c>"–"</c> where there is nothing.</param>
    /// <param name="Share">The part's share of the whole as written; <c>"–"</c> where there is no value or no whole to share.</param>
    /// <param name="Path">The part's slice of the ring, as an SVG path; <c>null</c> means the part has no share the drawing can show, and is left out of it.</param>
    /// <param name="Turn">The part's sweep from twelve o'clock, clockwise, as fractions of a turn, for the script; <c>null</c> with its path.</param>
    private sealed record Part(
        int Number,
        string Name,
        int Slot,
        string Written,
        string Share,
        string? Path,
        (double Start, double End)? Turn)
    {
        /// <summary>True when the part has a share of the whole and is drawn in the ring; false where it has no value or a value of zero.</summary>
        public bool IsDrawn => Path is not null;
    }

    /// <summary>
    ///     Lays the parts down in the order given: the share each is of the total, where each sits in the ring — starting at
    ///     twelve o'clock and going clockwise — and the figures written the way the content's own rounding wants them, here
    ///     and in the table.
    /// </summary>
    /// <returns>The drawing, or <see cref="Drawing.Nothing" /> for parts with no value among them.</returns>
    private Drawing Draw()
    {
        // A null value is neither below zero nor kept here, so this holds only the parts with a
        // value under zero.
        IReadOnlyList<string> leftOut = Items
            .Where(item => Value(item) < 0)
            .Select(item => Name(item) + ", " + Written(Value(item)!.Value))
            .ToList();

        // The number is taken after the parts below zero are dropped, so numbers run 1, 2, 3
        // without gaps among the parts shown; with parts of 5, -2 and 3, the 3 is numbered 2.
        // Without Slot, colours cycle by the same index: the ninth part takes colour 1 again.
        IReadOnlyList<(int Number, string Name, decimal? Value, int Slot)> parts = Items
            .Where(item => !(Value(item) < 0))
            .Select((item, index) => (
                Number: index + 1,
                Name: Name(item),
                Value: Value(item),
                Slot: Slot is null ? index % CategorySlots.Count + 1 : Math.Clamp(Slot(item), 1, CategorySlots.Count)))
            .ToList();

        // Only values above zero are summed; null and zero parts add nothing, and with Refuse no
        // part below zero can reach here, so the total is never below zero.
        decimal total = parts.Where(part => part.Value > 0).Sum(part => part.Value!.Value);

        // Even when nothing is drawn, the left-out parts are kept so the note beneath still names
        // them.
        if (parts.All(part => part.Value is null))
        {
            return Drawing.Nothing with { LeftOut = leftOut };
        }

        List<Part> drawn = new(parts.Count);
        double start = 0;
        foreach (var part in parts)
        {
            if (part.Value is not { } value)
            {
                drawn.Add(new Part(part.Number, part.Name, part.Slot, "–", "–", null, null));
                continue;
            }

            // A zero part, or any part when every value is zero, has no slice; its share reads 0%
            // when there is a whole to share and a dash when the total is zero, since there is no
            // share of nothing.
            if (value == 0 || total == 0)
            {
                drawn.Add(new Part(part.Number, part.Name, part.Slot, Written(value), total > 0 ? Share(0) : "–", null, null));
                continue;
            }

            // The fraction is taken in decimal and only then turned to double, so 1 of 3 gives
            // 0.3333…; each slice starts where the last ended, so the drawn parts sweep exactly
            // one turn from twelve o'clock.
            double turn = (double)(value / total);
            double end = start + turn;
            drawn.Add(new Part(part.Number, part.Name, part.Slot, Written(value), Share(value / total * 100), Slice(start, end), (start, end)));
            start = end;
        }

        // Each entry is start, end, name, figure and share, in the order of the table rows, so the
        // script can match an entry to the data-part index on slices and rows; parts not drawn
        // carry nulls for their sweep.
        var points = drawn.Select(part => new object[]
        {
            part.Turn is { } turn ? Math.Round(turn.Start, 5) : null!,
            part.Turn is { } sweep ? Math.Round(sweep.End, 5) : null!,
            part.Name,
            part.Written,
            part.Share,
        });

        return new Drawing(drawn, Written(total), leftOut, JsonSerializer.Serialize(points));
    }

    /// <summary>
    ///     One part's slice as an SVG path — an arc along the outer edge from where the part begins to where it ends, and
    ///     back along the inner edge — or, where a part is the whole ring, the whole ring: an arc cannot reach its own end
    ///     point, so each edge is two arcs, each a half.
    /// </summary>
    /// <param name="start">Where the part begins, as a fraction of a turn from the twelve o'clock.</param>
    /// <param name="end">Where it ends, as a fraction of a turn from the twelve o'clock.</param>
    /// <returns>The slice within the viewBox's 100 by 100, for the SVG's <c>path</c> element's <c>d</c> attribute.</returns>
    private static string Slice(double start, double end)
    {
        // A slice of a whole turn would start and end at the same point, and an SVG arc between
        // equal points draws nothing, so a part within 0.00001 of the whole is drawn as two half
        // arcs per edge; the inner edge runs the other way so the hole is cut out under the
        // nonzero fill rule.
        if (end - start >= 0.99999)
        {
            string outerTop = At(0, Outer), outerHalf = At(0.5, Outer), innerTop = At(0, Inner), innerHalf = At(0.5, Inner);
            return $"M{outerTop} A{Outer} {Outer} 0 1 1 {outerHalf} A{Outer} {Outer} 0 1 1 {outerTop} Z " +
                $"M{innerTop} A{Inner} {Inner} 0 1 0 {innerHalf} A{Inner} {Inner} 0 1 0 {innerTop} Z";
        }

        // The large-arc flag picks the longer of the two arcs between the end points; a part of
        // 0.6 of a turn needs 1, or the slice would be drawn the short way round as 0.4.
        int large = end - start > 0.5 ? 1 : 0;
        StringBuilder path = new();
        path.Append('M').Append(At(start, Outer)).Append(" A").Append(Outer).Append(' ').Append(Outer).Append(" 0 ").Append(large).Append(" 1 ").Append(At(end, Outer))
            .Append(" L").Append(At(end, Inner)).Append(" A").Append(Inner).Append(' ').Append(Inner).Append(" 0 ").Append(large).Append(" 0 ").Append(At(start, Inner))
            .Append(" Z");
        return path.ToString();
    }

    /// <summary>
    ///     The point a fraction of a turn round, from the top, at a given radius, written for an SVG path's coordinates:
    ///     an angle of zero is straight up, a quarter to the right, going clockwise, and the ring's centre is the viewBox's.
    /// </summary>
    private static string At(double turn, double radius)
    {
        var (x, y) = Coordinates(turn, radius);
        return Coordinate(x) + " " + Coordinate(y);
    }

    /// <summary>The same point as <see cref="At" />, as two numbers, for the CSS that puts a number where its slice is, in percent of the plot's width.</summary>
    private static (double X, double Y) Coordinates(double turn, double radius)
    {
        // Sine for x and minus cosine for y put a turn of zero at the top and go clockwise, since
        // SVG's y grows downward; a quarter turn at radius 38 gives the point 88, 50.
        double angle = turn * 2 * Math.PI;
        return (50 + radius * Math.Sin(angle), 50 - radius * Math.Cos(angle));
    }

    /// <summary>A coordinate or a radius, to three decimal places, written the way a path wants it: no exponent, no trailing zeros.</summary>
    private static string Coordinate(double value) =>
        Math.Round(value, 3).ToString("0.###", CultureInfo.InvariantCulture);

    /// <summary>A part's value or the total as the content's rounding wants it, for the hole and the table alike.</summary>
    private string Written(decimal value) => FigureFormat.Figure(value, Decimals);

    /// <summary>A part's share of the whole as a percentage, rounded to a whole number.</summary>
    private static string Share(decimal percent) =>
        (Math.Round(percent, 0, MidpointRounding.AwayFromZero) / 100).ToString("P0", CultureInfo.CurrentCulture);

    /// <summary>Puts one number beside its slice, in percent of the plot, just outside the ring; the plot is square, so the two percentages name a point round the ring.</summary>
    private static string NumberStyle(Part part)
    {
        // The number sits at the middle of its slice's sweep; this is only called for drawn parts,
        // whose Turn is never null.
        var (x, y) = Coordinates((part.Turn!.Value.Start + part.Turn!.Value.End) / 2, NumberAt);
        return $"left: {Coordinate(x)}%; top: {Coordinate(y)}%";
    }

    protected override void OnParametersSet()
    {
        if (string.IsNullOrWhiteSpace(Label))
        {
            throw new InvalidOperationException("A donut chart says what it shows: give it a Label. It is the ring's name to a screen reader.");
        }

        // Validation runs here, before each render, so bad parameters fail before Draw reads them.
        FigureFormat.RefuseThreeDecimals(Decimals, "A donut chart");

        // With Refuse, the first part below zero ends the render, naming it; a null value is not
        // below zero and passes.
        if (Negatives == DonutNegatives.Refuse)
        {
            foreach (var item in Items)
            {
                if (Value(item) is { } value && value < 0)
                {
                    throw new InvalidOperationException(
                        $"A donut chart cannot draw {Name(item)}, whose value is {value.ToString(CultureInfo.InvariantCulture)}: " +
                        "a donut pictures shares of a whole, and a share cannot be below zero (Design Manual §6, Charts). Give it " +
                        "parts of zero or more, or set Negatives to DonutNegatives.LeftOut to leave such parts out of the " +
                        "drawing and name them under it.");
                }
            }
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        Drawing drawing = Draw();

        builder.OpenElement(0, "figure");
        builder.AddMultipleAttributes(1, Attributes);
        builder.AddAttribute(2, "id", Id);

        if (drawing.IsEmpty)
        {
            builder.OpenElement(3, "p");
            builder.AddAttribute(4, "class", "donut-chart__none");
            builder.AddContent(5, Text["DonutChart.NoValues"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "donut-chart__body");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "donut-chart__plot");
            // The plot can take focus so a keyboard user can reach the ring the script watches.
            builder.AddAttribute(10, "tabindex", "0");
            builder.AddAttribute(11, "role", "img");
            builder.AddAttribute(12, "aria-label", Label);
            builder.AddAttribute(13, "aria-describedby", Id + "-description");
            // The script reads the slices from this attribute rather than from the paths, so parts
            // not drawn still have an entry in the same order as the table.
            builder.AddAttribute(14, "data-points", drawing.Points);

            builder.OpenElement(15, "svg");
            builder.AddAttribute(16, "viewBox", "0 0 100 100");
            builder.AddAttribute(17, "focusable", "false");
            builder.AddAttribute(18, "aria-hidden", "true");
            // The track sits at radius 31, midway between the ring's inner 24 and outer 38, under
            // the slices.
            builder.AddMarkupContent(19, "<circle class=\"donut-chart__track\" cx=\"50\" cy=\"50\" r=\"31\"></circle>");
            for (int index = 0; index < drawing.Parts.Count; index++)
            {
                Part part = drawing.Parts[index];
                if (!part.IsDrawn)
                {
                    continue;
                }

                builder.OpenElement(20, "path");
                builder.AddAttribute(21, "class", "donut-chart__slice");
                // The index, not the part's number, ties a slice to its table row and its points
                // entry; both count from zero over every part shown.
                builder.AddAttribute(22, "data-part", index);
                builder.AddAttribute(23, "d", part.Path);
                builder.AddAttribute(24, "style", $"fill: var(--category-{part.Slot})");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(25, "\n");

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "donut-chart__numbers");
            builder.AddAttribute(28, "aria-hidden", "true");
            // Only drawn parts get a number in the ring; a part with no slice still has its number
            // in the table.
            foreach (Part part in drawing.Parts.Where(part => part.IsDrawn))
            {
                builder.OpenElement(29, "span");
                builder.AddAttribute(30, "class", "donut-chart__number");
                builder.AddAttribute(31, "style", NumberStyle(part));
                builder.AddContent(32, part.Number);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(33, "\n");

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "donut-chart__centre");
            builder.AddAttribute(36, "aria-hidden", "true");
            builder.OpenElement(37, "span");
            builder.AddAttribute(38, "class", "donut-chart__centre-label");
            builder.AddContent(39, Text["DonutChart.Total"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(40, "\n");
            builder.OpenElement(41, "span");
            builder.AddAttribute(42, "class", "donut-chart__centre-figure");
            builder.AddContent(43, drawing.Total);
            builder.CloseElement();
            if (!string.IsNullOrWhiteSpace(Unit))
            {
                builder.OpenElement(44, "span");
                builder.AddAttribute(45, "class", "donut-chart__centre-note");
                builder.AddContent(46, Unit);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(47, "\n");
            // This second centre starts hidden and empty; the script fills it for the part being
            // pointed at, leaving the total's centre as rendered.
            builder.AddMarkupContent(48,
                "<div class=\"donut-chart__centre donut-chart__centre--pointed\" aria-hidden=\"true\" hidden>" +
                "<span class=\"donut-chart__centre-label\"></span>\n" +
                "<span class=\"donut-chart__centre-figure\"></span>\n" +
                "<span class=\"donut-chart__centre-note\"></span></div>");
            builder.CloseElement();
            builder.AddMarkupContent(49, "\n");

            builder.OpenElement(50, "table");
            builder.AddAttribute(51, "class", "donut-chart__table");
            builder.OpenElement(52, "caption");
            builder.AddContent(53, Label);
            builder.CloseElement();
            builder.AddMarkupContent(54, "\n");

            builder.OpenElement(55, "thead");
            builder.OpenElement(56, "tr");
            builder.OpenElement(57, "th");
            builder.AddAttribute(58, "scope", "col");
            builder.AddContent(59, NameHeading ?? Text["DonutChart.Name"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(60, "\n");
            builder.OpenElement(61, "th");
            builder.AddAttribute(62, "scope", "col");
            builder.AddAttribute(63, "class", "donut-chart__figure");
            builder.AddContent(64, string.IsNullOrWhiteSpace(Unit) ? Text["DonutChart.Value"].Value : Unit);
            builder.CloseElement();
            builder.AddMarkupContent(65, "\n");
            builder.OpenElement(66, "th");
            builder.AddAttribute(67, "scope", "col");
            builder.AddAttribute(68, "class", "donut-chart__figure");
            builder.AddContent(69, Text["DonutChart.Share"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(70, "\n");

            builder.OpenElement(71, "tbody");
            for (int index = 0; index < drawing.Parts.Count; index++)
            {
                Part part = drawing.Parts[index];
                builder.OpenElement(72, "tr");
                // Parts with no slice stay in the table so every part is read in order, marked as
                // outside the ring.
                builder.AddAttribute(73, "class", part.IsDrawn ? "donut-chart__part" : "donut-chart__part donut-chart__part--outside");
                builder.AddAttribute(74, "data-part", index);
                builder.OpenElement(75, "th");
                builder.AddAttribute(76, "scope", "row");
                builder.OpenElement(77, "span");
                builder.AddAttribute(78, "class", "donut-chart__who");
                if (part.IsDrawn)
                {
                    builder.OpenElement(79, "span");
                    builder.AddAttribute(80, "class", "donut-chart__mark");
                    builder.AddAttribute(81, "style", $"background-color: var(--category-{part.Slot}); color: var(--category-{part.Slot}-ink)");
                    builder.AddContent(82, part.Number);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(83, "span");
                    builder.AddAttribute(84, "class", "donut-chart__mark donut-chart__mark--outside");
                    builder.AddContent(85, part.Number);
                    builder.CloseElement();
                }
                builder.AddContent(86, " ");
                builder.OpenElement(87, "span");
                builder.AddAttribute(88, "class", "donut-chart__name");
                builder.AddContent(89, part.Name);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(90, "\n");
                builder.OpenElement(91, "td");
                builder.AddAttribute(92, "class", "donut-chart__figure");
                builder.AddContent(93, part.Written);
                builder.CloseElement();
                builder.AddMarkupContent(94, "\n");
                builder.OpenElement(95, "td");
                builder.AddAttribute(96, "class", "donut-chart__figure");
                builder.AddContent(97, part.Share);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(98, "\n");

            builder.OpenElement(99, "tfoot");
            builder.OpenElement(100, "tr");
            builder.OpenElement(101, "th");
            builder.AddAttribute(102, "scope", "row");
            builder.OpenElement(103, "span");
            builder.AddAttribute(104, "class", "donut-chart__who");
            builder.OpenElement(105, "span");
            builder.AddAttribute(106, "class", "donut-chart__name");
            builder.AddContent(107, Text["DonutChart.Total"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(108, "\n");
            builder.OpenElement(109, "td");
            builder.AddAttribute(110, "class", "donut-chart__figure");
            builder.AddContent(111, drawing.Total);
            builder.CloseElement();
            // The empty cell keeps the foot's row as wide as the three-column head; the total has
            // no share.
            builder.AddMarkupContent(112, "\n<td></td>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // The note on parts left out is written even when nothing is drawn, so they are never
        // silently dropped.
        if (drawing.LeftOut.Count > 0)
        {
            builder.OpenElement(113, "p");
            builder.AddAttribute(114, "class", "donut-chart__note");
            builder.AddContent(115, Text["DonutChart.LeftOut", string.Join("; ", drawing.LeftOut)].Value);
            builder.CloseElement();
        }

        builder.OpenElement(116, "p");
        builder.AddAttribute(117, "class", "donut-chart__description");
        builder.AddAttribute(118, "id", Id + "-description");
        builder.AddContent(119, Text["DonutChart.Description"].Value);
        builder.CloseElement();
        // The live region starts empty and polite, so screen readers announce what the script
        // writes there without interrupting.
        builder.AddMarkupContent(120, "\n<p class=\"donut-chart__spoken\" aria-live=\"polite\"></p>");
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The module is imported only on the first interactive render; during prerendering there
        // is no script runtime to call.
        if (firstRender && RendererInfo.IsInteractive)
        {
            script = await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);
            await script.InvokeVoidAsync("watchDonutCharts");
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Script stays null when the chart never became interactive, so there is nothing to let
        // go.
        if (script is not null)
        {
            try
            {
                await script.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
                // The circuit has gone; the module went with it.
            }
        }
    }
}
