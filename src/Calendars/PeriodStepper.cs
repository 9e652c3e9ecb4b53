using System.Globalization;

using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Calendars;

/// <summary>
/// The period a calendar in this product shows one of, a button to either 
/// side of it and a return to today.
/// </summary>
/// <remarks>
/// <para>
/// The page holds the period, steps through it here, and shows it 
/// wherever else it needs to.
/// </para>
/// <para>
/// The period is named in the observer's language. A week is named by its 
/// number and its week year, a month by its name and its year, and a 
/// half-year by the months it runs between and its year.
/// </para>
/// </remarks>
public sealed class PeriodStepper : ComponentBase
{
    /// <summary>
    /// The period to step through. A page binds it, the stepper changes it 
    /// and says so through <see cref="PeriodChanged"/>: a button at either 
    /// end of it, or the return to today.
    /// </summary>
    [Parameter, EditorRequired]
    public required CalendarPeriod Period { get; set; }

    /// <summary>
    /// What the page does when a button replaces the period.
    /// </summary>
    [Parameter]
    public EventCallback<CalendarPeriod> PeriodChanged { get; set; }

    /// <summary>
    /// Today. The return to today steps to the period holding it when no 
    /// <see cref="OnToday"/> is given.
    /// </summary>
    [Parameter, EditorRequired]
    public required DateOnly Today { get; set; }

    /// <summary>
    /// What the return to today does instead of stepping to the period 
    /// holding <see cref="Today"/>.
    /// </summary>
    [Parameter]
    public EventCallback OnToday { get; set; }

    /// <summary>
    /// The number and year of a week follow the formatting culture, while month names follow the UI
    /// culture, so the two can differ for one observer.
    /// </summary>
    private static CultureInfo Culture => CultureInfo.CurrentCulture;
    private static CultureInfo Words => CultureInfo.CurrentUICulture;

    protected override void OnParametersSet()
    {
        // A default period has no kind or dates to step from, so a page that forgets to bind one
        // fails here rather than rendering a meaningless name.
        if (Period == default)
        {
            throw new InvalidOperationException(
                "A period stepper steps through a period the page owns: " +
                "give it one, such as CalendarPeriod.Month(today).");
        }
    }

    /// <summary>
    /// The sequence numbers are fixed per position so the diff between renders matches elements by
    /// place; renumbering or reusing one makes Blazor rebuild or mismatch nodes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "period-stepper");
        builder.AddAttribute(2, "role", "group");
        builder.AddAttribute(3, "aria-label", Text["PeriodStepper.Label"].Value);

        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "class", "icon-control period-stepper__step");
        builder.AddAttribute(6, "type", "button");
        // The button is labelled with the period it leads to, so a screen reader announces the
        // destination rather than only "previous".
        builder.AddAttribute(7, "aria-label", Text["PeriodStepper.PreviousNamed", Name(Period.Previous())].Value);
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Go(Period.Previous())));
        builder.OpenComponent<Icon>(9);
        builder.AddComponentParameter(10, "Glyph", Glyph.Previous);
        builder.CloseComponent();
        builder.AddMarkupContent(11, "\n        ");
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "icon-control__label");
        builder.AddContent(14, Text["PeriodStepper.Previous"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(15, "\n    ");
        builder.OpenElement(16, "p");
        builder.AddAttribute(17, "class", "period-stepper__period");
        // Announced politely after each step, so a screen reader user hears the new period without
        // moving focus.
        builder.AddAttribute(18, "aria-live", "polite");
        builder.AddContent(19, Name(Period));
        builder.CloseElement();

        builder.AddMarkupContent(20, "\n    ");
        builder.OpenElement(21, "button");
        builder.AddAttribute(22, "class", "icon-control period-stepper__step");
        builder.AddAttribute(23, "type", "button");
        builder.AddAttribute(24, "aria-label", Text["PeriodStepper.NextNamed", Name(Period.Next())].Value);
        builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Go(Period.Next())));
        builder.OpenComponent<Icon>(26);
        builder.AddComponentParameter(27, "Glyph", Glyph.Next);
        builder.CloseComponent();
        builder.AddMarkupContent(28, "\n        ");
        builder.OpenElement(29, "span");
        builder.AddAttribute(30, "class", "icon-control__label");
        builder.AddContent(31, Text["PeriodStepper.Next"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(32, "\n    ");
        builder.OpenComponent<Button>(33);
        builder.AddComponentParameter(34, "Kind", (ButtonKind?)ButtonKind.Neutral);
        builder.AddComponentParameter(35, "Glyph", (Glyph?)Glyph.Today);
        builder.AddComponentParameter(36, "type", "button");
        builder.AddComponentParameter(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TodayAsync));
        builder.AddComponentParameter(38, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(39, "span");
            content.AddAttribute(40, "class", "period-stepper__today");
            content.AddContent(41, Text["PeriodStepper.Today"].Value);
            content.CloseElement();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// A page that handles today itself takes over entirely; the period is not stepped here in that
    /// case.
    /// </summary>
    private Task TodayAsync() =>
        OnToday.HasDelegate ? OnToday.InvokeAsync() : Go(Period.Holding(Today));

    private async Task Go(CalendarPeriod period)
    {
        // The new period is kept locally first so this render shows it even when the page does not
        // bind PeriodChanged back.
        Period = period;
        await PeriodChanged.InvokeAsync(period);
    }

    private static int WeekNumber(CalendarPeriod week) =>
        CalendarWeeks.Number(week.First, Culture);

    private static int WeekYear(CalendarPeriod week) =>
        CalendarWeeks.Year(week.First, Culture);

    private static string MonthName(int month) =>
        Capitalised(Words.DateTimeFormat.GetMonthName(month));

    private static string ShortMonthName(int month) =>
        Words.DateTimeFormat.GetAbbreviatedMonthName(month);

    /// <summary>
    /// Only the first letter is raised, by the UI culture's rules; an empty name is returned as it
    /// is so the index never runs past the end.
    /// </summary>
    private static string Capitalised(string name) =>
        name.Length == 0 ? name : Words.TextInfo.ToUpper(name[0]) + name[1..];

    /// <summary>
    /// Anything not a week, month or half-year is named by its first year alone, formatted by the
    /// culture.
    /// </summary>
    private string Name(CalendarPeriod period) => period.Kind switch
    {
        CalendarPeriodKind.Week =>
            Text["PeriodStepper.Week", WeekNumber(period), WeekYear(period)],
        CalendarPeriodKind.Month =>
            Text["PeriodStepper.Month", MonthName(period.First.Month), period.First.Year],
        CalendarPeriodKind.HalfYear =>
            Text["PeriodStepper.HalfYear", Capitalised(ShortMonthName(period.First.Month)),
                ShortMonthName(period.Last.Month), period.First.Year],
        _ => period.First.Year.ToString(Culture),
    };

    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; } = null!;
}
