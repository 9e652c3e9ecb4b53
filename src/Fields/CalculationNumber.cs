using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// A number that stands in a <see cref="CalculationRow"/> as a
/// <see cref="NumberField{TValue}"/> in a <c>&lt;td&gt;</c>. Its label reads from the
/// calculation's own names: "CalculationTable.CellName" of the row's and the column's
/// headings — "Remaining hours, Tues 9 June".
/// </summary>
public class CalculationNumber<TValue> : CalculationCell
{
    private bool minGiven;
    private bool maxGiven;

    [Inject] private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    /// <summary>The cell's value, bound to the field.</summary>
    [Parameter]
    public TValue? Value { get; set; }

    /// <summary>Called with the value when the user changes it.</summary>
    [Parameter]
    public EventCallback<TValue?> ValueChanged { get; set; }

    /// <summary>The entry's decimal places; when not given, the field's own default.</summary>
    [Parameter]
    public int? Decimals { get; set; }

    /// <summary>The entry may be negative.</summary>
    [Parameter]
    public bool AllowNegative { get; set; }

    /// <summary>
    /// The entry shows its thousands separators (the default, <c>true</c>); turned off for a
    /// value that must read without the separator.
    /// </summary>
    [Parameter]
    public bool GroupsThousands { get; set; } = true;

    /// <summary>The smallest value the entry accepts; not given or <c>null</c>, no bound.</summary>
    [Parameter]
    public TValue? Min { get; set; }

    /// <summary>The largest value the entry accepts; not given or <c>null</c>, no bound.</summary>
    [Parameter]
    public TValue? Max { get; set; }

    /// <summary>The entry cannot be edited — as when the table is disabled.</summary>
    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>The cell's further attributes, passed on to the field — a test's
    /// <c>data-testid</c> among them.</summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Min and Max are read here, before the base sets them, because afterwards an absent bound and
    /// a bound given as null look the same.
    /// </summary>
    public override Task SetParametersAsync(ParameterView parameters)
    {
        // An absent Min/Max comes through at its type's own default — null — which the
        // entry counts as a bound not given, so the field gets no bound at all.
        if (parameters.TryGetValue<TValue?>(nameof(Min), out var min))
            minGiven = min is not null;
        // A parameter set that leaves Max out keeps the earlier maxGiven, as TryGetValue only
        // reports what this set carries; Min behaves the same.
        if (parameters.TryGetValue<TValue?>(nameof(Max), out var max))
            maxGiven = max is not null;

        return base.SetParametersAsync(parameters);
    }

    // The field's own parameters: the cell's failure attributes and additional attributes,
    // and the cell's value, bounds and settings.
    private Dictionary<string, object?> FieldParameters
    {
        get
        {
            // The failure attributes come first, so the label, id and settings written after them
            // win over any same-named additional attribute.
            var parameters = FailureAttributes(AdditionalAttributes);

            // The name the calculation puts on its own cell — "CalculationTable.CellName",
            // "Remaining hours, Tues 9 June".
            parameters["Label"] = Text["CalculationTable.CellName", Row.Heading, Column.Heading].Value;

            // The field takes the cell's own control id, so the failure and the entry agree.
            parameters["Id"] = ControlId;

            parameters["Value"] = Value;
            parameters["ValueChanged"] = ValueChanged;
            parameters["Decimals"] = Decimals;
            parameters["AllowNegative"] = AllowNegative;
            parameters["GroupsThousands"] = GroupsThousands;
            // The table's Disabled overrides the cell's: either one disables the entry.
            parameters["Disabled"] = Disabled || Table.Disabled;
            // Min and Max are left out of the dictionary unless given, so the field keeps its own
            // no-bound default rather than receiving an explicit null.
            if (minGiven) parameters[nameof(Min)] = Min;
            if (maxGiven) parameters[nameof(Max)] = Max;

            return parameters;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "td");
        builder.AddAttribute(1, "class", CellClass("input"));
        builder.AddAttribute(2, "role", "cell");
        builder.OpenComponent<NumberField<TValue>>(3);
        // The dictionary is rebuilt on every render, so the label follows any change to the row's
        // or column's heading.
        builder.AddMultipleAttributes(4, FieldParameters);
        builder.CloseComponent();
        builder.CloseElement();
    }
}
