using Misadex.Application.Dates;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Misadex.Web.Components.Fields;
/// <summary>
///   A field that holds a span of time: the span is written as text, and text typed into the box is read
///   back as a span.
/// </summary>
public partial class DurationField<TValue> : FieldBase<TValue>
{
  private const string ControlClass = "field-control";

  // While a refused reading is written back, the box is given other text for one render, so that it is
  // written afresh and shows the value again rather than what was typed.
  private readonly UnreadableEntry unreadable = new();
  private bool writingBack;

  // Whether a mistake was reported already, so that it is reported once and not with every render.
  private bool emptyOnInvalidWarned;

  /// <summary>
  ///   Whether a negative span is taken: off, a negative span is refused with a message of its own, on, it
  ///   is taken as what it says.
  /// </summary>
  [Parameter]
  public bool AllowNegative { get; set; }

  /// <summary>
  ///   Whether text that does not hold a span empties the value rather than leaving it alone. Emptying needs
  ///   <c>TValue</c> to be a nullable span: a value that cannot be empty at all keeps what it has, and a
  ///   warning is logged.
  /// </summary>
  [Parameter]
  public bool EmptyOnInvalid { get; set; }

  protected override void OnParametersSet()
  {
    // Checked on every parameter set, before anything reads or casts a value, so a wrong binding
    // fails at once and never at the cast in Read.
    if (typeof(TValue) != typeof(TimeSpan) && typeof(TValue) != typeof(TimeSpan?))
    {
      throw new InvalidOperationException(
        $"A duration field binds a TimeSpan or a TimeSpan?, not {typeof(TValue).Name}.");
    }

    // The warning is logged once for each instance; the flag is never reset, so changing
    // parameters later does not log it again.
    if (EmptyOnInvalid && !CanBeEmpty && !emptyOnInvalidWarned)
    {
      emptyOnInvalidWarned = true;
      // A host may register no logger at all: the warning then goes nowhere.
      EmptyOnInvalidHasNoEffect(
        Services.GetService<ILogger<DurationField<TValue>>>() ?? NullLogger<DurationField<TValue>>.Instance,
        Label,
        null);
    }
  }

  /// <summary>
  /// Worked out once for each closed TValue, so a TimeSpan field and a TimeSpan? field each hold
  /// their own answer.
  /// </summary>
  private static readonly bool CanBeEmpty = typeof(TValue) == typeof(TimeSpan?);

  private static readonly Action<ILogger, string, Exception?> EmptyOnInvalidHasNoEffect = LoggerMessage.Define<string>(
    LogLevel.Warning,
    new EventId(1, "EmptyOnInvalidHasNoEffect"),
    "EmptyOnInvalid has no effect on a DurationField whose value cannot be empty (TimeSpan); it keeps its value. " +
    "Bind a TimeSpan? or remove it. Field: {Label}");

  private async Task ReadAsync(ChangeEventArgs typed)
  {
    var reading = Read(typed.Value as string, AllowNegative, out var value);
    var understood = reading == Reading.Taken;
    var emptied = !understood && EmptyOnInvalid && CanBeEmpty;

    if (understood)
    {
      unreadable.Forget();

      if (!EqualityComparer<TValue>.Default.Equals(value, Value))
      {
        // A changed value is written by the change itself, so it returns before the write-back
        // that refused or unchanged readings need.
        await ChangeAsync(value);
        return;
      }
    }
    else
    {
      // text that holds no span is marked, and empties the value where the field asks for that and can
      unreadable.Happened();

      // Emptying a value that is already empty is skipped, so no change is raised for nothing.
      if (emptied && Value is not null)
      {
        await ChangeAsync(default!);
      }
    }

    // the box is written afresh, so that it shows the value rather than what was typed; a refused reading
    // is then announced, saying whether the value was emptied or stays empty
    writingBack = true;
    // Yielding lets one render run with the other text before the flag is reset; without it the
    // box's value would not change between renders and the typed text would stay.
    await Task.Yield();
    writingBack = false;

    if (!understood)
    {
      var key = reading == Reading.Negative ? "Fields.NotNegativeDuration" : "Fields.NotADuration";
      // The message key gains "Emptied" when the value was emptied or was already empty, e.g.
      // "Fields.NotADuration" becomes "Fields.NotADurationEmptied".
      unreadable.Announce(Text[emptied || Value is null ? $"{key}Emptied" : key]);
    }
  }

  /// <summary>A span written as the box shows it; nothing for an empty value.</summary>
  private static string? Write(TValue? value) => value is TimeSpan span ? SmartDuration.Write(span) : null;

  private static Reading Read(string? text, bool negativeTaken, out TValue? value)
  {
    value = default;

    // Blank text is an empty value for a TimeSpan? field, but for a TimeSpan field it is
    // unreadable, just as text holding no span is.
    if (string.IsNullOrWhiteSpace(text))
    {
      return CanBeEmpty ? Reading.Taken : Reading.NoDuration;
    }

    if (SmartDuration.Read(text) is not TimeSpan parsed)
    {
      return Reading.NoDuration;
    }

    // A zero span is never negative, so it is always taken.
    if (parsed < TimeSpan.Zero && !negativeTaken)
    {
      return Reading.Negative;
    }

    // A TimeSpan does not convert to TValue as written, but TValue is a TimeSpan or a TimeSpan? at run
    // time: box first, then unbox as what it is.
    value = (TValue)(object)parsed;

    return Reading.Taken;
  }

  [Inject]
  private IServiceProvider Services { get; set; } = null!;

  [Inject]
  private IStringLocalizer<ComponentText> Text { get; set; } = null!;

  private enum Reading { Taken, NoDuration, Negative }
}
