using System.Globalization;
using Misadex.Application.Audit;
using Misadex.Application.Audit.AuditDetails;
using Misadex.Application.Audit.ReadAuditTrail;
using Misadex.Application.Dates;
using Misadex.Application.FormattedText;
using Misadex.Application.Results;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Failures;
using Misadex.Web.Components.Fields;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Tables;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Audit;

/// <summary>
/// The chronological log a directory keeps of what was done in it and by whom — see
/// <see cref="ReadAuditTrail"/>. Rendered as a list rather than a table: each record reads
/// best when it is laid out as its own short block of label-value rows (who / what / when /
/// why / which change), which a grid of cells makes awkward.
/// </summary>
public sealed partial class AuditTrailView : ComponentBase
{
    /// <summary>How many entries each page fetches — a page that grows without limit is a slow one
    /// to open.</summary>
    private const int PageSize = 25;

    /// <summary>Why the last fetch of the trail did not succeed — see
    /// <see cref="Failures.OperationFailure"/>. Cleared once a fetch succeeds.</summary>
    private ResultError? Failure { get; set; }

    [Inject] private ReadAuditTrail ReadTheTrail { get; set; } = null!;
    [Inject] private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    /// <summary>Every entry fetched so far, in order — the page loads a first batch and more as the
    /// reader asks, appending to what is already here rather than refetching it.</summary>
    private List<AuditRecord>? Records { get; set; }

    /// <summary>Whether another page of earlier entries may exist.</summary>
    private bool MoreMayRemain { get; set; }

    /// <summary>Whether a page is being fetched right now — what the show-more control reads from to
    /// stop a second request going out behind the one already in flight.</summary>
    private bool Fetching { get; set; }

    /// <summary>
    /// The first page is fetched with an offset of 0, because Records is still null at this point;
    /// until it completes, the markup renders no list at all rather than the empty state.
    /// </summary>
    protected override Task OnInitializedAsync() => FetchNextPageAsync();

    /// <summary>Fetches the page that follows the last one already here and appends it, so showing
    /// more of an old trail never means going back to account for what is already on screen.</summary>
    private async Task FetchNextPageAsync()
    {
        // Set before the await so the show-more button is disabled for as long as the request is
        // pending; finally clears it even when the call throws.
        Fetching = true;
        try
        {
            // The page is asked for by its offset — what it begins at — so it is that, and
            // nothing else, read off what is already here.
            int offset = Records?.Count ?? 0;
            // The offset is the count of entries already held, so a failed fetch leaves it
            // unchanged and the next request asks for the same page again. With 50 entries loaded
            // and PageSize 25, the next call asks for offset 50, count 25.
            Result<ReadAuditTrailOutput> result = await ReadTheTrail
                .ExecuteAsync(new ReadAuditTrailInput(offset, PageSize));

            if (!result.IsSuccess)
            {
                // Returning here keeps Records, MoreMayRemain and the entries already shown as
                // they were, so a failed page hides nothing that had been fetched before.
                Failure = result.Error;   // already phrased for someone to read
                return;
            }

            // A success clears any earlier failure message, so it never lingers beside freshly
            // loaded entries.
            Failure = null;
            (Records ??= [])
                .AddRange(result.Value.Records);
            // Taken from the latest page only, so the show-more button disappears once a page
            // reports that nothing earlier remains.
            MoreMayRemain = result.Value.MoreMayRemain;
        }
        finally
        {
            Fetching = false;
        }
    }

    /// <summary>
    /// The zone the moments in this trail are shown in — <see langword="null"/> to take the
    /// server's own, which is what a page that does not know the reader's zone gets. A parameter so
    /// a place that <em>does</em> know it passes it.
    /// </summary>
    [Parameter]
    public TimeZoneInfo? TimeZone { get; set; }

    [Inject] private TimeProvider Time { get; set; } = null!;

    /// <summary>
    /// Falls back to the TimeProvider's zone when no zone parameter is given.
    /// </summary>
    private TimeZoneInfo Zone => TimeZone ?? Time.LocalTimeZone;

    /// <summary>
    /// A moment as readable text — the date and time one place reads off the clock, with which zone
    /// that is, because a timestamp in view with its offset dropped settles nothing the moment it
    /// is compared against another. The local date and time rather than <see cref="DateOnly"/>-
    /// only, because several changes on one directory can land on the same day and only the time
    /// orders them.
    /// </summary>
    /// <remarks>A value whose <see cref="AuditValue.Kind"/> is
    /// <see cref="AuditValueKind.Instant"/> goes through here too.</remarks>
    private string Moment(DateTimeOffset instant) => $"{TimeZoneInfo.ConvertTimeFromUtc(instant.UtcDateTime, Zone).ToString("g", CultureInfo.CurrentCulture)}"
        + $" {LocalMoment.Offset(instant.UtcDateTime, Zone)}";

    /// <summary>The details reading this trail may offer — resolved lazily rather than injected,
    /// because a host that has never registered it should get <see langword="null"/>, not a failure
    /// at construction.</summary>
    private ReadAuditDetails? ReadTheDetails => Services.GetService<ReadAuditDetails>();

    [Inject] private IServiceProvider Services { get; set; } = null!;
    private bool MayReadDetails { get; set; }

    /// <summary>
    /// Read on every parameter set rather than once, so MayReadDetails follows whatever
    /// ReadTheDetails answers each time parameters arrive; with no ReadAuditDetails registered it
    /// stays false and no details button is offered.
    /// </summary>
    protected override void OnParametersSet() => MayReadDetails = ReadTheDetails?.MayRead ?? false;

    /// <summary>The fetched values, by the log entry they belong to — fetched only on demand, so the
    /// trail itself stays one call however many entries it shows.</summary>
    private readonly Dictionary<Guid, IReadOnlyList<AuditDetail>> details = [];
    /// <summary>
    /// Holds the ids whose details fetch is in flight; the markup reads it to disable that entry's
    /// button.
    /// </summary>
    private readonly HashSet<Guid> reading = [];

    /// <summary>Why an entry's details could not be shown — the same entry may later succeed, in
    /// which case this is cleared.</summary>
    private readonly Dictionary<Guid, ResultError> detailsFailures = [];

    /// <summary>Which entry's details were just opened, so that focus can move to them once they are
    /// in the page — see <see cref="OnAfterRenderAsync"/>. Without this a keyboard or screen-reader
    /// user is still at the button they pressed, on a page whose content has just changed
    /// underneath it.</summary>
    private Guid? focusDetails;

    /// <summary>Each opened entry's details element, captured as it is rendered.</summary>
    private readonly Dictionary<Guid, ElementReference> detailsElements = [];

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (focusDetails is not { } id)
        {
            return;
        }

        // Cleared before the lookup so focus moves once per opening, not on every later render of
        // the component.
        focusDetails = null;
        // The element may be absent if the entry is no longer rendered; in that case focus is left
        // where it is.
        if (detailsElements.TryGetValue(id, out ElementReference element))
        {
            await element.FocusAsync();
        }
    }

    /// <summary>The accessible name of an entry's show-details button — the button's own text, with
    /// which entry it opens.</summary>
    private string ShowName(AuditRecord record) => Text["AuditTrail.ShowWhatChangedOf",
        Text["AuditTrail.ShowWhatChanged"].Value, record.Operation, SubjectText(record.Subject), Moment(record.OccurredAt)].Value;

    /// <summary>Who an actor reads as on one line — the person's name, or the system caller if the
    /// call was not one person's. <see cref="ActorText.IsSystem"/> is what the caller said it was,
    /// so the word is chosen from that rather than from whether the identifier happens to be unset.</summary>
    private ActorText DescribeActor(AuditActor actor)
    {
        // A system caller takes precedence over any identities on the actor, and no acting-as is
        // shown for it.
        if (actor.SystemCaller is { } system)
        {
            return new ActorText(Who: system, null, IsSystem: true);
        }

        (string who, string asSelected) = (actor.ActingIdentity.Value, actor.EffectiveIdentity.Value);
        // The acting-as part appears only when the acting and effective identifiers differ; a
        // stored name is preferred and the raw identifier stands in when no name was recorded.
        return who == asSelected
            ? new ActorText(Who: actor.ActingName ?? who, ActingAs: null, IsSystem: false)
            : new ActorText(Who: actor.ActingName ?? who, ActingAs: actor.EffectiveName ?? asSelected, IsSystem: false);
    }

    /// <summary>The word an outcome is presented in — <see cref="AuditOutcome"/> already says which of
    /// the two a record is, so it only needs phrasing for someone to read.</summary>
    private static string OutcomeKey(AuditOutcome outcome) => outcome switch
    {
        AuditOutcome.Refused => "AuditTrail.Refused",
        _ => "AuditTrail.Performed",
    };

    /// <summary>Which tone a record's outcome is marked in — neutral for one that went ahead, the
    /// attention tone for one that was refused, so the only refusal in the trail does not read as
    /// just another routine entry.</summary>
    private static MarkerTone OutcomeTone(AuditOutcome outcome) => outcome == AuditOutcome.Refused
        ? MarkerTone.Attention
        : MarkerTone.Neutral;

    /// <summary>Opens one log entry — fetching its values, unless a fetch for it is already in
    /// flight.</summary>
    private async Task ShowDetailsAsync(Guid id)
    {
        ReadAuditDetails? detailsReader = ReadTheDetails;
        // HashSet.Add returns false when the id is already present, so one call both checks for a
        // fetch in flight and claims the entry; a second click while the first is pending does
        // nothing.
        if (detailsReader is null || !reading.Add(id))
        {
            return;   // nothing registered to read them, or a fetch already in flight
        }

        try
        {
            Result<IReadOnlyList<AuditDetail>> result = await detailsReader.ExecuteAsync(new ReadAuditDetailsInput(id));
            if (!result.IsSuccess)
            {
                // Kept by entry id so one entry's failure does not affect the others; the markup
                // shows it above that entry's button, which stays available.
                detailsFailures[id] = result.Error;
                return;
            }

            // A later success for the same entry removes its earlier failure message.
            detailsFailures.Remove(id);
            this.details[id] = result.Value;
            // Focus is only requested on success; a failure shows its message in place and leaves
            // focus at the button.
            focusDetails = id;   // move focus to what has just opened — see OnAfterRenderAsync
        }
        finally
        {
            // Removing the id in finally lets the button be enabled again after both success and
            // failure, so a failed entry can be tried again.
            reading.Remove(id);
        }
    }

    /// <summary>Who acted, as one reads it on the row — a person, and the person they acted as when
    /// the two differ.</summary>
    private readonly record struct ActorText(string Who, string? ActingAs, bool IsSystem);

    /// <summary>The key the kind of change a record made reads as.</summary>
    private static string ChangeKey(AuditChangeKind change) => change switch
    {
        AuditChangeKind.Created => "AuditTrail.Created",
        AuditChangeKind.Deleted => "AuditTrail.Deleted",
        AuditChangeKind.Restored => "AuditTrail.Restored",
        AuditChangeKind.Purged => "AuditTrail.Purged",
        _ => "AuditTrail.Changed",
    };

    /// <summary>A value as one reads it in this table — dispatched on <see cref="AuditValue.Kind"/>,
    /// side-effect free so that it renders identically each time.</summary>
    /// <remarks>
    /// Every alternative is chosen by its <see cref="AuditValue.Kind"/>, never by
    /// <see cref="AuditValue.Value"/>'s runtime type.
    /// </remarks>
    private string Write(AuditValue? value) => value switch
    {
        null => "–",
        { Kind: AuditValueKind.Decimal } => FigureFormat.Figure((decimal)value.Value, ((decimal)value.Value).Scale),
        { Kind: AuditValueKind.Flag } => Text[(bool)value.Value ? "Fields.Yes" : "Fields.No"].Value,
        { Kind: AuditValueKind.Calendar } => ((DateOnly)value.Value).ToString("d", CultureInfo.CurrentCulture),
        { Kind: AuditValueKind.TimeOfDay } => ((TimeOnly)value.Value).ToString("t", CultureInfo.CurrentCulture),
        { Kind: AuditValueKind.Instant } => Moment((DateTimeOffset)value.Value),
        { Kind: AuditValueKind.Span } => SmartDuration.Write((TimeSpan)value.Value),
        { Kind: AuditValueKind.Set } =>
            string.Join(", ", ((IReadOnlyList<AuditValue>)value.Value).Select(Write)),
        _ => value.Value.ToString() is { Length: > 0 } text ? text : "–",
    };

    /// <summary>A subject's kind, followed by its identifier where it has one.</summary>
    private static string SubjectText(AuditSubject subject) =>
        $"{subject.Kind}" + (subject.Identifier is { } id ? $" {id}" : "");
}
