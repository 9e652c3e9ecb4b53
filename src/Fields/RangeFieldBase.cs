using Misadex.Application.Dates;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// The base of a field that edits a range written as text.
/// </summary>
public abstract class RangeFieldBase<TRange> : FieldBase<TRange?> where TRange : struct
{
    private bool writingBack;

    /// <summary>The text key to announce for a text that is not a range.</summary>
    private protected abstract string NotARange { get; }

    /// <summary>How the range currently reads out of the text asked about.</summary>
    private protected abstract RangeReading Read(string text, out TRange range);

    /// <summary>How the range is written, either to be shown or to be written back.</summary>
    private protected abstract string Write(TRange range, bool shown);

    /// <summary>Whether the range's end is open.</summary>
    private protected abstract bool IsOpen(TRange range);

    /// <summary>
    /// The range written out as shown, or nothing where there is no range.
    /// </summary>
    protected override string? TextOf(TRange? value)
    {
        return value is { } range ? Write(range, shown: true) : null;
    }

    /// <summary>
    /// The text the field holds: the range as written back, or, while a refused text is being
    /// written back, empty where there is no range.
    /// </summary>
    private protected string? Written => writingBack switch
    {
        false when Value is { } range => Write(range, shown: false),
        false => null,
        true when Value is not null => null,
        true => string.Empty
    };

    private protected enum RangeReading
    {
        /// <summary>Read as a range.</summary>
        Taken,

        /// <summary>Text not read as one at all.</summary>
        NoRange,

        /// <summary>Started after it ended.</summary>
        Backwards,

        /// <summary>Of negative length.</summary>
        Negative
    }

    /// <summary>
    /// How a refused text is classed: backwards where both of its differing ends read, otherwise
    /// not a range.
    /// </summary>
    private protected static RangeReading Refused(string text, Func<string, bool> reads)
    {
        // A text whose two ends are equal, or whose ends do not both read, is not a range at all
        // rather than a backwards one.
        if (Interval.Split(text) is { Start: { } start, End: { } end } && start != end && reads(start) && reads(end))
        {
            return RangeReading.Backwards;
        }

        return RangeReading.NoRange;
    }

    /// <summary>Reads the typed text into the value, and announces why where it cannot.</summary>
    private protected async Task ReadAsync(ChangeEventArgs typed)
    {
        string? text = typed.Value as string;
        TRange? resolved = null;
        var reading = RangeReading.Taken;
        var openRefused = false;
        // Empty text is taken as no range, which clears the value without a refusal.
        if (!Interval.IsEmpty(text))
        {
            reading = Read(text!, out var answer);
            if (reading == RangeReading.Taken)
            {
                // A range can read but still be refused when it is open at its end and this field
                // wants both ends.
                openRefused = !Open && IsOpen(answer);
                resolved = answer;
            }
        }
        var understood = reading == RangeReading.Taken && !openRefused;
        var emptied = !understood && EmptyOnInvalid;
        if (understood)
        {
            Unreadable.Forget();
            // When the range read equals the one held, no change is raised, but the text is still
            // written back so it shows the range in its own form.
            if (!Equals(resolved, Value))
            {
                await ChangeAsync(resolved);
                return;
            }
        }
        else
        {
            Unreadable.Happened();
            if (emptied && Value is not null)
            {
                await ChangeAsync(null);
            }
        }
        // Yielding while the written text is null or empty lets a render put a different text into
        // the input, so the next render writes the range back over the refused text even when the
        // value did not change.
        writingBack = true;
        await Task.Yield();
        writingBack = false;
        if (!understood)
        {
            var issue = openRefused
                ? "Fields.RangeNeedsBothEnds"
                : reading switch
                {
                    RangeReading.Backwards => "Fields.EndBeforeStart",
                    RangeReading.Negative => "Fields.NotNegative",
                    _ => NotARange
                };
            // With the value kept, the plain refusal is announced; once it was emptied, or was
            // empty already, the key ending in "Emptied" is announced instead.
            Unreadable.Announce(Text[!emptied && Value is not null ? issue : issue + "Emptied"], corrected: false);
        }
    }

    /// <summary>The two ends written out again as a single range that takes both of them.</summary>
    private protected static string? Joined(string? start, string? end)
    {
        // Equal ends are written as a single value, so "5" and "5" come out as "5" rather than as
        // a range from 5 to 5.
        return start is not null && start == end ? start : Interval.Written(start, end);
    }

    /// <summary>Whether a range open at its end is accepted.</summary>
    [Parameter]
    public bool Open { get; set; } = true;

    /// <summary>Whether the value is emptied when the text cannot be read as a range.</summary>
    [Parameter]
    public bool EmptyOnInvalid { get; set; }

    [Inject]
    private protected IStringLocalizer<ComponentText> Text { get; set; } = null!;

    /// <summary>The refusal of what the part was last taken as, taken back when one is read whole again.</summary>
    private protected readonly UnreadableEntry Unreadable = new();
}
