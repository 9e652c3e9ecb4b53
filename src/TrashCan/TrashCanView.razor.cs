using System.Globalization;
using Misadex.Application.Dates;
using Misadex.Application.Failures;
using Misadex.Application.Results;
using Misadex.Application.TrashCan;
using Misadex.Application.TrashCan.ListTrashCan;
using Misadex.Application.TrashCan.PurgeFromTrashCan;
using Misadex.Application.TrashCan.ReadTrashCanEntry;
using Misadex.Application.TrashCan.RestoreFromTrashCan;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Failures;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Messages;
using Misadex.Web.Components.Fields;
using Misadex.Web.Components.Shell;
using Misadex.Web.Components.Tables;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.TrashCan;

/// <summary>
/// A view over the deleted records: everything, those of one kind, or the dependants of one record
/// deleted together (the reference it carries).
///
/// It lists the entries with the chosen entry's complete contents beside them. Restoring takes the
/// entry back in one go and navigates to what it brought back - the view refuses the obstacles and
/// gives no way to force it past them - and purging destroys the entry for good behind one
/// confirmation.
/// </summary>
public sealed class TrashCanView : ComponentBase
{
    /// <summary>
    /// How many deleted records a page of the listing carries; a host that passes
    /// <see cref="PageSize"/> changes it.
    /// </summary>
    public const int DefaultPageSize = 50;

    private static readonly TrashCanPresentation Default = new TrashCanPresentation();

    [Inject]
    private ListTrashCan ListTheTrashCan { get; set; } = null!;

    [Inject]
    private ReadTrashCanEntry ReadAnEntry { get; set; } = null!;

    [Inject]
    private RestoreFromTrashCan RestoreAnEntry { get; set; } = null!;

    [Inject]
    private PurgeFromTrashCan PurgeAnEntry { get; set; } = null!;

    [Inject]
    private IFailureText FailureText { get; set; } = null!;

    [Inject]
    private ToastService Toasts { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    [Inject]
    private IServiceProvider Services { get; set; } = null!;

    [Inject]
    private TimeProvider Time { get; set; } = null!;

    /// <summary>The kind of deleted record to list, or none for every kind.</summary>
    [Parameter]
    public string? Kind { get; set; }

    /// <summary>The record whose dependants were deleted together with it, or none.</summary>
    [Parameter]
    public TrashCanReference? BelongsTo { get; set; }

    /// <summary>The time zone moments are shown in; the host's local zone when none is given.</summary>
    [Parameter]
    public TimeZoneInfo? TimeZone { get; set; }

    [Parameter]
    public WorkStart FilterStart { get; set; }

    /// <summary>Raised with what was restored, before the page moves to it.</summary>
    [Parameter]
    public EventCallback<TrashCanReference> OnRestored { get; set; }

    // The presentation service the host registered, when it registered one; without one the
    // view uses the default presentation.
    private TrashCanPresentation Presentation =>
        Services.GetService<TrashCanPresentation>() ?? Default;

    private IReadOnlyList<TrashCanListing>? Listings { get; set; }

    /// <summary>
    /// The heading level of the shown entry's panel.
    /// </summary>
    [Parameter]
    public int Level { get; set; } = 2;

    private TrashCanEntryView? Shown { get; set; }

    private ResultError? Failure { get; set; }

    private bool Busy { get; set; }

    /// <summary>
    /// How many entries a page of the listing shows (<see cref="DefaultPageSize"/>).
    /// </summary>
    [Parameter]
    public int? PageSize { get; set; } = DefaultPageSize;

    // The (kind, dependants-of) combination the loaded listing is for - the route's two
    // parameters. Narrowing to another scope loads again and its chosen entry goes.
    private (string? Kind, TrashCanReference? BelongsTo)? listedFor;

    // Whether a purge is being asked about.
    private bool purging;

    // Whether the list takes focus after the next render.
    private bool focusList;

    private ElementReference shownElement;

    private ElementReference listElement;

    protected override async Task OnParametersSetAsync()
    {
        var scope = (Kind, BelongsTo);
        // Value-tuple equality compares Kind by ordinal string equality and BelongsTo by its own
        // Equals. The first call always loads, because listedFor starts as null. Later parameter
        // sets with the same scope return here, so re-renders from the host keep the choice and
        // the listing.
        if (scope.Equals(listedFor))
            return;
        listedFor = scope;
        // Everything tied to the previous scope is cleared before the load. Otherwise a chosen
        // entry or an open purge confirmation from the old scope would stay on screen against the
        // new list.
        Shown = null;
        chosen = null;
        purging = false;
        Failure = null;
        // Setting Listings to null makes the row list show as loading until ListAsync returns.
        Listings = null;
        await ListAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (focusList)
        {
            focusList = false;
            await listElement.FocusAsync();
        }
    }

    // How many times the view has asked to read its list — the latest read wins, so a
    // list that came back late does not overwrite a later one.
    private int reads;

    private async Task ListAsync()
    {
        // The read number is taken before the await, so each call knows which read it was. A scope
        // change during an earlier read bumps the number, and the older result is then dropped at
        // the check below.
        int mine = ++reads;
        var result = await ListTheTrashCan.ExecuteAsync(new ListTrashCanInput(Kind, BelongsTo), CancellationToken.None);
        if (mine != reads)
            return;

        // A failed read leaves Listings null. Together with Failure, that makes BuildRenderTree
        // show only the failure.
        Listings = result.IsSuccess ? result.Value : null;
        var was = chosen;
        // The choice is matched again by entry id against the fresh listing, because the listing
        // objects are new instances. If the entry is no longer listed, the choice and the shown
        // entry both go.
        chosen = was is null ? null : Listings?.FirstOrDefault(listing => listing.Entry.Id == was.Entry.Id);
        if (chosen is null) Shown = null;
        if (!result.IsSuccess) Failure = WithKindNames(result.Error);
    }

    private TrashCanListing? chosen;

    private async Task ChosenAsync(TrashCanListing? listing)
    {
        chosen = listing;
        if (listing is null)
        {
            Shown = null;
            // Returning to the list abandons a purge that was being asked about.
            purging = false;
            return;
        }

        await ShowAsync(listing.Entry.Id);
    }

    private async Task ShowAsync(string entryId)
    {
        // A second choice made while a read, restore or purge is running is not read here. In that
        // case chosen already points at the new row while Shown stays on the old one, so the detail
        // shows as still being read until a running read ends and reads the new choice.
        if (Busy) return;

        Busy = true;
        try
        {
            // A purge being asked about for a previous choice must not leave the shown entry
            // inside that confirmation.
            purging = false;
            var result = await ReadAnEntry.ExecuteAsync(new ReadTrashCanEntryInput(entryId), CancellationToken.None);
            if (result.IsSuccess)
            {
                Failure = null;
                Shown = result.Value;
            }
            else
            {
                Failure = WithKindNames(result.Error);
                Shown = null;

                // What could not be read leaves the list, so the visitor is not looking at an
                // entry that cannot be opened.
                chosen = null;
                // ListAsync runs after chosen is cleared, so it cannot bring the unreadable entry
                // back as the choice.
                await ListAsync();
                focusList = true;
            }
        }
        finally { Busy = false; }

        // A choice made while this read was running is read now.
        if (chosen is { } next && next.Entry.Id != entryId && Shown?.Contents.Entry.Id != next.Entry.Id)
            await ShowAsync(next.Entry.Id);
    }

    private async Task RestoreAsync()
    {
        // The pattern takes the shown entry once, so the restore and the messages after it all use
        // the same entry, even if Shown changes during the awaits.
        if (Busy || Shown is not { } shown)
            return;

        Busy = true;
        try
        {
            var entry = shown.Contents.Entry;
            var restored = await RestoreAnEntry.ExecuteAsync(
                new RestoreFromTrashCanInput(entry.Id), CancellationToken.None);
            if (!restored.IsSuccess)
            {
                await RefusedAsync(restored.Error, entry.Id);
                return;
            }

            // The localized "TrashCan.Restored" text gets the entry's title as its argument.
            Toasts.Show(ToastKind.Success, Text["TrashCan.Restored", entry.Title].Value);

            // Let the host correct its own selection before the page moves to what was restored.
            await OnRestored.InvokeAsync(restored.Value);

            // The list is reloaded and the choice cleared before navigating. If the presentation
            // gives no address, the visitor stays on the refreshed list.
            await RemovedAsync(entry.Id);

            // A null address means the restored record has nowhere to go, so the page does not
            // move.
            string? address = Presentation.AddressOf(restored.Value);
            if (address is not null)
                Navigation.NavigateTo(address);
        }
        finally { Busy = false; }
    }

    private async Task PurgeAsync()
    {
        // The guard is the same as in RestoreAsync. Busy also disables both buttons, so this only
        // matters for a click that arrives before the re-render.
        if (Busy || Shown is not { } shown)
            return;

        Busy = true;
        try
        {
            var entry = shown.Contents.Entry;
            var result = await PurgeAnEntry.ExecuteAsync(new PurgeFromTrashCanInput(entry.Id), CancellationToken.None);
            if (!result.IsSuccess)
            {
                await RefusedAsync(result.Error, entry.Id);
                return;
            }

            Toasts.Show(ToastKind.Success, Text["TrashCan.Purged", entry.Title].Value);
            await RemovedAsync(entry.Id);
        }
        finally { Busy = false; }
    }

    /// <summary>
    /// A choice that could not be made leaves the list claiming an entry that is not there - the
    /// record may have been restored or purged since, and what remains is the current listing with
    /// the refusal given.
    /// </summary>
    private async Task RefusedAsync(ResultError error, string entryId)
    {
        // The confirmation is closed first, so a refused purge does not leave the dialogue open
        // over a re-read entry.
        purging = false;

        // The entry left as much as picked it, so the same reading of it answers what it is now -
        // usually it is still there, obstacles and all.
        var current = await ReadAnEntry.ExecuteAsync(new ReadTrashCanEntryInput(entryId), CancellationToken.None);
        // If the re-read fails, the entry is treated as gone. Clearing chosen before ListAsync
        // stops the listing from selecting it again.
        Shown = current.IsSuccess ? current.Value : null;
        if (Shown is null)
            chosen = null;

        await ListAsync();
        // The failure is set after ListAsync, because a successful listing leaves Failure
        // untouched. Setting it here makes the refusal the message shown, unless the listing
        // itself failed and overwrote it first.
        Failure = WithKindNames(error);

        // Focus lands only when the visitor's chosen entry is no longer there, where focus would
        // otherwise have nowhere to go: its list row is gone, so the list is what is focused.
        if (Shown is null) focusList = true;
    }

    /// <summary>
    /// What a change to the page's contents did: the choice is left, the list is read again, and
    /// focus is returned to the list - otherwise to nowhere that exists.
    /// </summary>
    private async Task RemovedAsync(string entryId)
    {
        // A previous refusal is cleared, so the success toast is not paired with a stale error.
        Failure = null;
        Shown = null;
        chosen = null;
        purging = false;
        await ListAsync();
        focusList = true;
    }

    /// <summary>
    /// The entry's second line: its kind, when this page reaches across them - a customer Johnson
    /// beside an order Johnson tells none of them apart - and when it was deleted and by whom.
    /// </summary>
    private string Supporting(TrashCanListing listing)
    {
        string deleted = Deleted(listing.Entry);
        // When the page is limited to one kind, every row is that kind, so naming it again would
        // add nothing.
        if (Kind is not null)
            return deleted;

        string kind = KindName(listing.Entry.Record.Kind);
        // An empty kind name would fail on kind[..1], so it drops the prefix instead. For example,
        // "customer" becomes "Customer · " followed by the deletion text.
        return kind.Length == 0
            ? deleted
            : CultureInfo.CurrentCulture.TextInfo.ToUpper(kind[..1]) + kind[1..] + " · " + deleted;
    }

    private string Deleted(TrashCanEntry entry)
    {
        var by = entry.DeletedBy;
        // The first name available is used, in this order: the system caller, then the effective
        // name, then the identity value. If all are null or blank, the line gives only the time.
        string? who = by.SystemCaller ?? by.EffectiveName ?? by.EffectiveIdentity?.Value;

        return string.IsNullOrWhiteSpace(who)
            ? Text["TrashCan.DeletedAt", Moment(entry.DeletedAt)].Value
            : Text["TrashCan.DeletedBy", Moment(entry.DeletedAt), who].Value;
    }

    /// <summary>
    /// With no kind there are two cases: the whole trash can, or only what was deleted with
    /// BelongsTo.
    /// </summary>
    private string EmptyText =>
        Kind switch
        {
            null when BelongsTo is null => Text["TrashCan.Empty"].Value,
            null => Text["TrashCan.EmptyFrom"].Value,
            _ => Text["TrashCan.EmptyOfKind", KindName(Kind)].Value
        };

    private string PurgeBody(TrashCanEntry entry)
    {
        // The count picks one of three sentences. Zero dependants gives the plain text, one gives
        // the singular, and two or more pass the count as an argument.
        int with = entry.With.Count;

        return with switch
        {
            0 => Text["TrashCan.PurgeBody", entry.Title].Value,
            1 => Text["TrashCan.PurgeBodyWithOne", entry.Title].Value,
            _ => Text["TrashCan.PurgeBodyWithMore", entry.Title, with].Value
        };
    }

    /// <summary>The kind's name for the words on screen.</summary>
    private string KindName(string kind) => Presentation.KindName(kind);

    private string Words(ResultError error) => FailureText.TextFor(WithKindNames(error));

    /// <summary>
    /// Refusals and failures name the kind of record they are about by its machine name - carried
    /// as an argument and re-expressed here with the kind's name for the words on screen. An error
    /// which does not name one is returned as it came.
    /// </summary>
    private ResultError WithKindNames(ResultError error)
    {
        // The error is left alone when there are no arguments, no "kind" key, or a value that is
        // not a string.
        if (error.Arguments?.TryGetValue("kind", out object? value) != true || value is not string kind)
            return error;

        // A new dictionary is built instead of changing the error's own arguments, so the original
        // error keeps its machine name.
        return error with { Arguments = new Dictionary<string, object>(error.Arguments) { ["kind"] = KindName(kind) } };
    }

    /// <summary>A field of the deleted record's form - "Hidden", a moment in this visitor's culture and hour format, or the day.</summary>
    private string FieldValue(DeletedField field)
    {
        // A hidden field never shows its value, even when one is present.
        if (field.Hidden)
            return Text["TrashCan.Hidden"].Value;

        if (field.Moment is { } instant)
            return Moment(instant);

        if (field.Day is { } day)
            return day.ToString("d", CultureInfo.CurrentCulture);

        // A null value shows as a dash, not an empty cell.
        return field.Value ?? "–";
    }

    /// <summary>The instant in this visitor's culture and hour format, in the page's time zone, followed by that zone's offset.</summary>
    private string Moment(DateTimeOffset instant)
    {
        // Only the UTC instant is used for conversion, so the offset stored in the DateTimeOffset
        // has no effect on what is shown.
        var zone = TimeZone ?? Time.LocalTimeZone;

        // The "g" format gives the short date and short time of the current culture. The offset is
        // worked out for that instant, so daylight saving time is reflected.
        return TimeZoneInfo.ConvertTimeFromUtc(instant.UtcDateTime, zone).ToString("g", CultureInfo.CurrentCulture)
            + " " + LocalMoment.Offset(instant.UtcDateTime, zone);
    }

    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The failure component is always rendered first. It gets Failure even when that is null.
        builder.OpenComponent<OperationFailure>(0);
        builder.AddComponentParameter(1, "Error", Failure);
        builder.CloseComponent();

        // A listing that failed to load shows only the failure.
        if (Listings is null && Failure is not null)
            return;

        builder.OpenComponent<MasterDetail<TrashCanListing>>(2);
        builder.AddComponentParameter(3, "Chosen", chosen);
        builder.AddComponentParameter(4, "ChosenChanged", EventCallback.Factory.Create<TrashCanListing>(this, ChosenAsync));
        builder.AddComponentParameter(5, "ListShare", ColumnShare.Half);
        builder.AddComponentParameter(6, "KeepDetailInView", true);
        builder.AddAttribute(7, "List", (RenderFragment)(list =>
        {
            list.OpenComponent<Panel>(8);
            list.AddAttribute(9, "ChildContent", (RenderFragment)(panel =>
            {
                panel.OpenElement(10, "div");
                panel.AddAttribute(11, "tabindex", "-1");
                panel.AddAttribute(12, "class", "trash-can-list");
                panel.AddElementReferenceCapture(13, element => listElement = element);

                panel.OpenComponent<RowList<TrashCanListing>>(14);
                // While loading, an empty array is passed together with Busy = true, so the
                // empty-state text does not show during a load.
                panel.AddComponentParameter(15, "Items", Listings ?? Array.Empty<TrashCanListing>());
                panel.AddComponentParameter(16, "Busy", Listings is null);
                panel.AddComponentParameter(17, "FilterStart", FilterStart);
                panel.AddComponentParameter(18, "Caption", Text["TrashCan.Caption"].Value);
                // Rows are keyed by entry id, so they keep their identity when the list is read
                // again.
                panel.AddComponentParameter(19, "RowKey", (Func<TrashCanListing, object>)(each => each.Entry.Id));
                panel.AddComponentParameter(20, "PageSize", PageSize);
                panel.AddAttribute(21, "ChildContent", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<LeadColumn<TrashCanListing>>(22);
                    columns.AddComponentParameter(23, "Heading", Text["TrashCan.Record"].Value);
                    columns.AddComponentParameter(24, "Title", (Func<TrashCanListing, string>)(each => each.Entry.Title));
                    columns.AddComponentParameter(25, "Supporting", (Func<TrashCanListing, string>)Supporting);
                    columns.CloseComponent();
                }));
                panel.AddAttribute(26, "Empty", (RenderFragment)(empty =>
                {
                    empty.OpenElement(27, "div");
                    empty.AddAttribute(28, "class", "empty-state");
                    empty.OpenElement(29, "p");
                    empty.AddContent(30, EmptyText);
                    empty.CloseElement();
                    empty.CloseElement();
                }));
                panel.CloseComponent();

                panel.CloseElement();
            }));
            list.CloseComponent();
        }));
        builder.AddAttribute(31, "Detail", (RenderFragment<TrashCanListing>)(listing => detail =>
        {
            // The detail shows contents only when Shown matches the chosen row. Otherwise it shows
            // a busy panel with that row's title.
            if (Shown is { } shown && shown.Contents.Entry.Id == listing.Entry.Id)
            {
                detail.AddContent(32, EntryOf(shown));
                return;
            }

            // The chosen entry is still being read.
            detail.OpenComponent<Panel>(33);
            detail.AddComponentParameter(34, "Title", listing.Entry.Title);
            detail.AddComponentParameter(35, "Level", Level);
            detail.AddComponentParameter(36, "Busy", true);
            detail.CloseComponent();
        }));
        builder.AddAttribute(37, "NothingChosen", (RenderFragment)(nothing =>
        {
            nothing.OpenElement(38, "p");
            nothing.AddContent(39, Text["TrashCan.NothingChosen"].Value);
            nothing.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>The shown entry: when and by whom it was deleted, every deleted document's fields, what stands in the way, and the actions.</summary>
    private RenderFragment EntryOf(TrashCanEntryView shown) => builder =>
    {
        var entry = shown.Contents.Entry;

        builder.OpenComponent<Panel>(40);
        builder.AddComponentParameter(41, "Title", entry.Title);
        builder.AddComponentParameter(42, "Level", Level);
        builder.AddAttribute(43, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(44, "div");
            content.AddAttribute(45, "tabindex", "-1");
            content.AddAttribute(46, "class", "trash-can-entry");
            content.AddElementReferenceCapture(47, element => shownElement = element);

            content.OpenElement(48, "p");
            content.AddAttribute(49, "class", "trash-can-entry__deleted");
            content.AddContent(50, Deleted(entry));
            content.CloseElement();

            foreach (var document in shown.Contents.Documents)
            {
                // The main record's document gets no heading under the panel title. Each document
                // deleted with it gets a heading one level below the panel.
                if (document.Record != entry.Record)
                {
                    content.OpenElement(51, "p");
                    content.AddAttribute(52, "class", "trash-can-entry__with");
                    content.AddAttribute(53, "role", "heading");
                    content.AddAttribute(54, "aria-level", Level + 1);
                    content.AddContent(55, Text["TrashCan.DeletedWith", KindName(document.Record.Kind), document.Record.Id].Value);
                    content.CloseElement();
                }

                content.OpenComponent<FieldArea>(56);
                content.AddComponentParameter(57, "EditMode", (bool?)false);
                content.AddComponentParameter(58, "class", "field-area--line");
                content.AddAttribute(59, "ChildContent", (RenderFragment)(fields =>
                {
                    foreach (var field in document.Fields)
                    {
                        string? label = Presentation.FieldName(document.Record.Kind, field.Name);
                        // Fields the presentation gives no name for are not shown.
                        if (label is null)
                            continue;

                        fields.OpenComponent<ValueField>(60);
                        fields.AddComponentParameter(61, "Label", label);
                        fields.AddComponentParameter(62, "Value", FieldValue(field));
                        fields.CloseComponent();
                    }
                }));
                content.CloseComponent();
            }

            if (shown.Obstacles.Count > 0)
            {
                content.OpenElement(63, "div");
                content.AddAttribute(64, "class", "trash-can-entry__obstacles");
                content.AddAttribute(65, "role", "note");
                content.OpenElement(66, "p");
                content.AddContent(67, Text["TrashCan.InTheWay"].Value);
                content.CloseElement();
                // Sequence number 68 is skipped. Sequence numbers only have to increase, so the
                // gap has no effect on rendering.
                content.OpenElement(69, "ul");
                foreach (var obstacle in shown.Obstacles)
                {
                    content.OpenElement(70, "li");
                    content.AddContent(71, Words(obstacle));
                    content.CloseElement();
                }
                content.CloseElement();
                content.CloseElement();
            }

            if (shown.MayRestore || shown.MayPurge)
            {
                content.OpenElement(72, "div");
                content.AddAttribute(73, "class", "form-actions");

                if (shown.MayRestore)
                {
                    content.OpenComponent<Button>(74);
                    content.AddComponentParameter(75, "Kind", (ButtonKind?)ButtonKind.Primary);
                    content.AddComponentParameter(76, "Glyph", (Glyph?)Glyph.Restore);
                    content.AddComponentParameter(77, "type", "button");
                    content.AddComponentParameter(78, "Disabled", Busy);
                    // Only the first obstacle is given as the reason. The full list is in the note
                    // above.
                    content.AddComponentParameter(79, "DisabledReason", shown.Obstacles.Count > 0 ? Words(shown.Obstacles[0]) : null);
                    content.AddComponentParameter(80, "ReasonBehindMark", true);
                    content.AddComponentParameter(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RestoreAsync));
                    content.AddAttribute(82, "ChildContent", (RenderFragment)(label => label.AddContent(83, Text["TrashCan.Restore"].Value)));
                    content.CloseComponent();
                }

                if (shown.MayPurge)
                {
                    content.OpenComponent<ConfirmedActionDialogue>(84);
                    content.AddComponentParameter(85, "Kind", (ButtonKind?)ButtonKind.Destructive);
                    content.AddComponentParameter(86, "Glyph", (Glyph?)Glyph.Delete);
                    content.AddComponentParameter(87, "Disabled", Busy);
                    content.AddComponentParameter(88, "Question", Text["TrashCan.PurgeQuestion", entry.Title].Value);
                    content.AddComponentParameter(89, "Label", Text["TrashCan.Purge"].Value);
                    content.AddComponentParameter(90, "ConfirmLabel", Text["TrashCan.PurgeNow"].Value);
                    content.AddComponentParameter(91, "CloseLabel", Text["TrashCan.NotNow"].Value);
                    content.AddComponentParameter(92, "OnConfirm", EventCallback.Factory.Create(this, PurgeAsync));
                    content.AddComponentParameter(93, "Confirming", purging);
                    // The dialogue reports its open state through this callback, so purging stays
                    // in step and can be closed from outside by ChosenAsync, ShowAsync,
                    // RefusedAsync and RemovedAsync.
                    content.AddComponentParameter(94, "ConfirmingChanged", EventCallback.Factory.Create<bool>(this, value => purging = value));
                    content.AddAttribute(95, "ChildContent", (RenderFragment)(body =>
                    {
                        body.OpenElement(96, "p");
                        body.AddContent(97, PurgeBody(entry));
                        body.CloseElement();
                    }));
                    content.CloseComponent();
                }

                content.CloseElement();
            }

            content.CloseElement();
        }));
        builder.CloseComponent();
    };
}
