using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Misadex.Application.Numbers;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// A number: held as text until the writer leaves it, so a dot or a letter in one keystroke is nothing yet
/// rather than a string the bound value cannot read. Read on <c>change</c>, when the press moves to another
/// field. A number outside <c>Min</c> or <c>Max</c> is corrected to the bound and the writer told; text no
/// number reads is refused and announced, and with <c>EmptyOnInvalid</c> a nullable value is emptied.
/// A setting that cannot take effect on the bound type is logged once as a warning rather than failing the page.
/// </summary>
/// <typeparam name="TValue">What the field is bound to and saves: a whole number, a decimal, a double or a
/// float, nullable or not.</typeparam>
public partial class NumberField<TValue> : FieldBase<TValue>
{
    private const string ControlClass = "field-control";
    private const int DefaultDecimals = 2;
    private const int ThousandsDecimals = 3;

    /// <summary>
    /// For int? this is int, and for int it is int itself; every type test below works on this
    /// underlying type.
    /// </summary>
    private static readonly Type Underlying = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
    private static readonly bool CanBeEmpty = Nullable.GetUnderlyingType(typeof(TValue)) is not null;
    /// <summary>
    /// Relies on the TypeCode order, where SByte through UInt64 are the eight whole-number codes in
    /// one run.
    /// </summary>
    private static readonly bool IsWhole = Type.GetTypeCode(Underlying) is >= TypeCode.SByte and <= TypeCode.UInt64;
    private static readonly bool IsUnsigned = Type.GetTypeCode(Underlying) is TypeCode.Byte or TypeCode.UInt16 or TypeCode.UInt32 or TypeCode.UInt64;
    private static readonly bool IsDecimal = Type.GetTypeCode(Underlying) == TypeCode.Decimal;
    private static readonly bool IsFloatingPoint = Type.GetTypeCode(Underlying) is TypeCode.Single or TypeCode.Double;

    /// <summary>Set while the parent is writing the typed value back, so the field shows it read back rather than what was typed.</summary>
    private bool writingBack;

    /// <summary>
    /// One entry for the field's whole life, so its turn and announcement carry over from one
    /// reading to the next.
    /// </summary>
    private readonly UnreadableEntry unreadable = new();

    private bool emptyOnInvalidWarned;
    private bool allowNegativeWarned;
    private bool minBelowZeroWarned;
    private bool minAboveMaxWarned;

    /// <summary>Whether a Min or Max was given, so a bound that was not given stays no bound.</summary>
    private bool minGiven;
    private bool maxGiven;

    /// <summary>
    /// The places a decimal shows after the mark. Left unset, <see cref="DefaultDecimals"/>. Only a decimal
    /// takes it: a whole number shows none, and a double or a float the digits it holds.
    /// </summary>
    [Parameter]
    public int? Decimals { get; set; }

    /// <summary>
    /// Empties a nullable value when the field is left holding text no number reads; off, the previous value
    /// is kept. A non-nullable value has no empty position, so there it has no effect and a warning says so once.
    /// </summary>
    [Parameter]
    public bool EmptyOnInvalid { get; set; }

    /// <summary>
    /// Whether a negative number is taken. On an unsigned type it has no effect, and a warning says so once.
    /// Off, a negative number is refused and the writer told.
    /// </summary>
    [Parameter]
    public bool AllowNegative { get; set; }

    /// <summary>
    /// The lowest value taken: a lower number is corrected to it as the writer leaves the field, and the writer
    /// told. Null, or not given, for no bound.
    /// </summary>
    [Parameter]
    public TValue Min { get; set; } = default!;

    /// <summary>The highest value taken; null for no bound.</summary>
    [Parameter]
    public TValue Max { get; set; } = default!;

    /// <summary>
    /// A bound counts as given only when it arrives as a parameter and is not null. A non-nullable
    /// bound is never null, so a Min of 0 on an int field is a real bound.
    /// </summary>
    public override Task SetParametersAsync(ParameterView parameters)
    {
        if (parameters.TryGetValue<TValue>(nameof(Min), out var given))
        {
            minGiven = given is not null;
        }

        // Reuses given; a Max absent from this parameter set leaves maxGiven as it was before.
        if (parameters.TryGetValue<TValue>(nameof(Max), out given))
        {
            maxGiven = given is not null;
        }

        // The flags are set before the base call, so the parameter check that follows sees bounds
        // that agree with the new Min and Max.
        return base.SetParametersAsync(parameters);
    }

    protected override string? TextOf(TValue value) => Write(value);

    /// <summary>
    /// Takes a negative number the field may hold: off on an unsigned type, where keeping the flag would show
    /// a key the field can never use and a number pad with no minus in it.
    /// </summary>
    private bool NegativeTaken => AllowNegative && !IsUnsigned;

    /// <summary>
    /// The key layout a handheld offers: the decimal pad, or a text pad where a negative number may be typed.
    /// </summary>
    private string InputMode => NegativeTaken ? "text" : "decimal";

    /// <summary>
    /// The text put in the box: the value as written, and for the moment of writing back a different text, so
    /// the box is rewritten with the value even where the value did not change.
    /// </summary>
    private string? Written => writingBack ? Write(Value) is null ? string.Empty : null : Write(Value);

    /// <summary>
    /// The checks that throw run on every parameter set; the warnings are guarded by a flag each
    /// and log once per field instance.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (!IsWhole && !IsDecimal && !IsFloatingPoint)
        {
            // A configuration mistake, not an invalid input: no value written or typed can fix it
            throw new InvalidOperationException($"A number field binds a whole number, a decimal, a double or a float, not {typeof(TValue).Name}.");
        }

        if (Decimals is not null && !IsDecimal)
        {
            // A binary floating-point type shows the digits it holds, and a whole number none
            throw new InvalidOperationException($"A number field takes Decimals for a decimal only: a whole number shows none, and a double or a float the decimals it holds. Not for {typeof(TValue).Name}.");
        }

        // For a decimal field, Decimals is 2 when null; a given value must lie between 0 and 28.
        if (Decimals is < 0 or > 28)
        {
            // The scale the decimals are held at is the one a figure is written at, and the scale a decimal is
            // written at is at most this many places: past it the field would round as the writer leaves
            throw new InvalidOperationException($"A number field shows 0 to {28} decimals, not {Decimals}.");
        }

        // Only exactly 3 is refused; 6, for example, still passes this check.
        if (Decimals == ThousandsDecimals)
        {
            // A comma before three digits is a thousands mark, so 1,125 the writer meant reads back as 1125.
            // 2 or 4 keep the entry and the reading true together
            throw new InvalidOperationException($"A number field never shows exactly {ThousandsDecimals} decimals: one mark before three digits reads back as thousands, so 1,125 would become 1125. Give 2 or 4.");
        }

        Microsoft.Extensions.Logging.ILogger<NumberField<TValue>>? logger;
        if (EmptyOnInvalid && !CanBeEmpty && !emptyOnInvalidWarned)
        {
            emptyOnInvalidWarned = true;
            // Resolved only when a warning is due, so a field with a consistent setup never asks
            // for a logger.
            logger = Services.GetService<ILogger<NumberField<TValue>>>()
                ?? NullLogger<NumberField<TValue>>.Instance; // no host provider in a plain render test
            EmptyOnInvalidHasNoEffect(logger, typeof(TValue).Name, Label, null);
        }

        if (AllowNegative && IsUnsigned && !allowNegativeWarned)
        {
            allowNegativeWarned = true;
            logger = Services.GetService<ILogger<NumberField<TValue>>>()
                ?? NullLogger<NumberField<TValue>>.Instance;
            AllowNegativeHasNoEffect(logger, typeof(TValue).Name, Label, null);
        }

        // A null MinLimit fails the pattern, so a field with no Min is never warned here.
        if (MinLimit is < 0 && !NegativeTaken && !minBelowZeroWarned)
        {
            minBelowZeroWarned = true;
            logger = Services.GetService<ILogger<NumberField<TValue>>>()
                ?? NullLogger<NumberField<TValue>>.Instance;
            MinBelowZeroCannotBeReached(logger, Write(Min) ?? string.Empty, Label, null);
        }

        // A lifted comparison: with either bound null it is false, so this warns only when both
        // are given.
        if (MinLimit > MaxLimit && !minAboveMaxWarned)
        {
            minAboveMaxWarned = true;
            logger = Services.GetService<ILogger<NumberField<TValue>>>()
                ?? NullLogger<NumberField<TValue>>.Instance;
            MinAboveMax(logger, Write(Min) ?? string.Empty, Write(Max) ?? string.Empty, Label, null);
        }
    }

    /// <summary>
    /// The scale a taken value is set to: zero for the whole numbers, the decimals for the decimal, and none
    /// for a double or a float, which keeps the digits it was read with.
    /// </summary>
    private int? RoundedTo => IsWhole ? 0 : IsDecimal ? Decimals ?? DefaultDecimals : null;

    /// <summary>
    /// The lower bound as <c>decimal?</c>, null where no <see cref="Min"/> was given.
    /// </summary>
    private decimal? MinLimit => minGiven ? AsDecimal(Min) : null;

    private decimal? MaxLimit => maxGiven ? AsDecimal(Max) : null;

    /// <summary>
    /// Reads what the writer left in the box into the value, or says why it did not. A number above
    /// <c>Max</c> is taken <i>as</i> <c>Max</c>, and one below <c>Min</c> as <c>Min</c>, and the writer is
    /// told what it became.
    /// </summary>
    private async Task ReadAsync(ChangeEventArgs typed)
    {
        var text = typed.Value as string;
        // Read takes everything it needs as arguments and touches no field state, so the outcome
        // depends only on these values.
        var reading = Read(text, NegativeTaken, RoundedTo, MinLimit, MaxLimit, out var value);
        var corrected = reading is Reading.CorrectedToMax or Reading.CorrectedToMin;
        var understood = reading is Reading.Taken || corrected;

        // Text no number reads empties a nullable value only when asked: off, the old value stays put
        var emptied = !understood && EmptyOnInvalid && CanBeEmpty;

        if (understood)
        {
            if (corrected)
            {
                unreadable.Happened();
            }
            else
            {
                unreadable.Forget();
            }

            // An equal value is not passed on. For example, 5.004 rounded to 5.00 on a field
            // already holding 5.00 sends no change, but the box is still rewritten below.
            if (!EqualityComparer<TValue>.Default.Equals(value, Value))
            {
                await ChangeAsync(value);
                if (!corrected)
                {
                    // A plain change returns here; a correction falls through so that its note is
                    // announced after the write-back.
                    return;
                }
            }
        }
        else
        {
            unreadable.Happened();

            // Emptied only where there is a value to take away
            if (emptied && Value is not null)
            {
                // default is null for a nullable TValue; emptied is true only where CanBeEmpty
                // holds.
                await ChangeAsync(default);
            }
        }

        // After the change has been read, so a parent that consumed the text -- wrote back what it used --
        // shows what it kept; a parent that read the text itself changed nothing and keeps the text
        writingBack = true;
        // The yield lets one render happen with writingBack set, so Written differs from the last
        // rendered text and the box is rewritten even when Value did not change.
        await Task.Yield();
        writingBack = false;

        if (corrected)
        {
            var note = reading is Reading.CorrectedToMin ? "Fields.CorrectedToMin" : "Fields.CorrectedToMax";
            // The note shows the bound as the field writes it, such as a Max of 100 on an int
            // field shown as "100".
            unreadable.Announce(Text[note, Write(value) ?? string.Empty], true);
        }
        else if (!understood)
        {
            // Where the value is now empty, the note says so
            var note = reading == Reading.Negative ? "Fields.NotNegative" : "Fields.NotANumber";
            // Value is read after any change, so an already empty nullable value also gets the
            // Emptied form of the note.
            unreadable.Announce(Text[emptied || Value is null ? note + "Emptied" : note], false);
        }
    }

    private string? Write(TValue value)
    {
        if (AsDecimal(value) is not decimal number)
        {
            return null;
        }

        if (IsFloatingPoint)
        {
            // A double or a float is written without a fixed scale, showing the digits it holds.
            return TypedNumber.Write(number, CultureInfo.CurrentCulture, GroupsThousands);
        }

        return TypedNumber.Write(number, CultureInfo.CurrentCulture, IsWhole ? 0 : (Decimals ?? DefaultDecimals), GroupsThousands);
    }

    /// <summary>
    /// Reads the text into <paramref name="value"/>: empty is no number this time; a negative number the
    /// field cannot hold is told to the writer rather than dropped.
    /// </summary>
    private static Reading Read(string? text, bool negativeTaken, int? roundedTo, decimal? min, decimal? max, out TValue value)
    {
        value = default!;
        if (string.IsNullOrWhiteSpace(text))
        {
            // For a non-nullable field, blank text counts as no number, so the old value stays and
            // the refusal is announced.
            return CanBeEmpty ? Reading.Taken : Reading.NoNumber; // Only a nullable value can hold no number
        }

        // Only a double or a float reads with the current culture here; the other types use the
        // TypedNumber.Read overload that takes no culture.
        if ((IsFloatingPoint ? TypedNumber.Read(text, CultureInfo.CurrentCulture) : TypedNumber.Read(text)) is not decimal number)
        {
            return Reading.NoNumber;
        }
        // The sign is checked before rounding and the bounds, so -0.001 is refused as negative
        // before rounding could make it 0.
        if (number < 0 && !negativeTaken)
        {
            return Reading.Negative; // A sign, told to the writer: the field takes no negative number
        }

        if (roundedTo is int places)
        {
            // Rounding comes before the range check. For example, with places 0 and Max 10, 10.4
            // becomes 10 and is taken, not corrected.
            number = decimal.Round(number, places, MidpointRounding.AwayFromZero);
        }

        // A number outside the range is corrected to the bound it passed rather than refused; Max is checked first
        var reading = Reading.Taken;
        // Comparing against a null bound is false, so a missing bound never corrects. Max is
        // tested first, which settles the case where Min is above Max.
        if (number > max)
        {
            number = max.Value;
            reading = Reading.CorrectedToMax;
        }
        else if (number < min)
        {
            number = min.Value;
            reading = Reading.CorrectedToMin;
        }

        // A double or a float is converted directly, the other types through Convert, which overflows past
        // what the type holds
        try
        {
            // The cast to TValue works for a nullable TValue too, since a boxed int unboxes to
            // int?.
            value = (TValue)(Type.GetTypeCode(Underlying) switch
            {
                TypeCode.Single => (float)number,
                TypeCode.Double => (double)number,
                _ => Convert.ChangeType(number, Underlying, CultureInfo.InvariantCulture),
            });
            return reading;
        }
        catch (OverflowException)
        {
            // For example, 300 on a byte field throws in Convert and is refused as no number, even
            // after the range check has passed.
            return Reading.NoNumber; // A value past what the field's own type holds is one it never took either
        }
    }

    /// <summary>
    /// The value as a decimal, read from its invariant text, or null where it is empty or no decimal holds it.
    /// </summary>
    private static decimal? AsDecimal(TValue value) => value is null ? null : FromText(Convert.ToString(value, CultureInfo.InvariantCulture)!);

    /// <summary>
    /// Reads invariant text as a decimal, or null where it holds none.
    /// </summary>
    private static decimal? FromText(string text) => decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : null;

    /// <summary>
    /// Warnings for settings that cannot take effect, each logged once per field; the field keeps working as
    /// the setting does not describe.
    /// </summary>
    private static readonly Action<ILogger, string, string, Exception?> EmptyOnInvalidHasNoEffect =
        LoggerMessage.Define<string, string>(LogLevel.Warning, new EventId(1, nameof(EmptyOnInvalidHasNoEffect)), "EmptyOnInvalid has no effect on a NumberField whose value cannot be empty ({Type}); it keeps its value. Bind a nullable type or remove it. Field: {Label}");

    private static readonly Action<ILogger, string, string, Exception?> AllowNegativeHasNoEffect =
        LoggerMessage.Define<string, string>(LogLevel.Warning, new EventId(2, nameof(AllowNegativeHasNoEffect)), "AllowNegative has no effect on a NumberField whose type cannot hold a negative number ({Type}). Bind a signed type or remove it. Field: {Label}");

    private static readonly Action<ILogger, string, string, Exception?> MinBelowZeroCannotBeReached =
        LoggerMessage.Define<string, string>(LogLevel.Warning, new EventId(3, nameof(MinBelowZeroCannotBeReached)), "Min ({Min}) is below zero on a NumberField that takes no negative number, so it can never be reached. Give AllowNegative or a Min of zero or more. Field: {Label}");

    private static readonly Action<ILogger, string, string, string, Exception?> MinAboveMax =
        LoggerMessage.Define<string, string, string>(LogLevel.Warning, new EventId(4, nameof(MinAboveMax)), "Min ({Min}) is above Max ({Max}) on a NumberField; a number above Max becomes Max, and any other below Min becomes Min. Field: {Label}");

    /// <summary>What the writer left in the box came to.</summary>
    private enum Reading
    {
        /// <summary>A number the field could take, as typed or as rounded to its scale, within its allowed range, or no number where the value may be empty.</summary>
        Taken,

        /// <summary>No number there.</summary>
        NoNumber,

        /// <summary>A negative number where the field takes none.</summary>
        Negative,

        /// <summary>A number below <c>Min</c>: taken as <c>Min</c>, with the writer told what it became.</summary>
        CorrectedToMin,

        /// <summary>A number above <c>Max</c>: taken as <c>Max</c>, with the writer told what it became.</summary>
        CorrectedToMax,
    }
}
