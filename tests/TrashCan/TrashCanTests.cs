/*
 * Drives the trash-can use cases through a page's services: notes are put in as snapshots, listed,
 * read with what blocks them, restored into a dictionary and purged, and the audit trail is read
 * back. The dictionary is a singleton that the Notes restore is built with and that the test also
 * holds, so a restore writes where the assertions read. Each helper resolves its use case per
 * call, and the last test works the same entries through the TrashCanView component.
 */
using Microsoft.Extensions.DependencyInjection;
using Misadex.Application.Audit;
using Misadex.Application.Audit.ReadAuditTrail;
using Misadex.Application.Results;
using Misadex.Application.Security;
using Misadex.Application.TrashCan;
using Misadex.Application.TrashCan.ListTrashCan;
using Misadex.Application.TrashCan.PurgeFromTrashCan;
using Misadex.Application.TrashCan.PutInTrashCan;
using Misadex.Application.TrashCan.ReadTrashCanEntry;
using Misadex.Application.TrashCan.RestoreFromTrashCan;
using Misadex.Web.Components;
using Misadex.Web.Components.TrashCan;

namespace Misadex.Tests.TrashCan;

/// <summary>The trash can as a host joins it to its pages: notes that its deletes put in and a restore brings back, with
/// the audit trail the use cases write.</summary>
public sealed class TrashCanTests : PageContext
{
    /// <summary>
    /// The parent of a deleted line; no restore is registered for the kind order.
    /// </summary>
    private static readonly TrashCanReference Order = new("order", "7");

    /// <summary>
    /// The dictionary the Notes restore writes into, fetched once the services are built.
    /// </summary>
    private readonly Dictionary<string, Note> notes;

    public TrashCanTests() : base(services =>
    {
        services.AddMessages();
        // One user for every request, so each delete is recorded as ada.
        services.AddSingleton<ICurrentUser>(new Ada());
        services.AddSingleton(new Dictionary<string, Note>());
        // Registers the restore for kind note; Notes gets the dictionary through its constructor.
        services.AddTrashCan().AddTrashCanRestore<Notes>();
    })
    {
        notes = Services.GetRequiredService<Dictionary<string, Note>>();
    }

    [Fact]
    public async Task A_deleted_record_is_listed_among_all_of_its_kind_and_of_the_record_it_belongs_to()
    {
        await DeleteAsync("1", "Shopping");
        TrashCanEntry line = await DeleteAsync("2", "Line", belongsTo: Order);

        // Null for kind and parent means no filter.
        IReadOnlyList<TrashCanListing> all = await ListAsync(null, null);
        IReadOnlyList<TrashCanListing> ofOrder = await ListAsync(null, Order);

        Assert.Equal(["Line", "Shopping"], all.Select(listing => listing.Entry.Title));
        Assert.Equal(line, Assert.Single(ofOrder).Entry);
        // Kind filters on the deleted record itself, note, and not on its parent order, so order
        // finds none.
        Assert.Equal(2, (await ListAsync("note", null)).Count);
        Assert.Empty(await ListAsync("order", null));
        Assert.Equal("ada", line.DeletedBy.EffectiveIdentity.Value);
    }

    [Fact]
    public async Task An_entry_is_read_with_the_fields_of_its_record_and_of_those_deleted_with_it()
    {
        // The snapshot of note 2 goes in with note 1, as a record deleted with it.
        TrashCanEntry entry = await DeleteAsync("1", "Shopping", with: [Snapshot("2", "Milk")]);

        TrashCanEntryView view = (await Services.GetRequiredService<ReadTrashCanEntry>().ExecuteAsync(new(entry.Id))).Value;

        // The main record comes first in the contents, then those deleted with it.
        Assert.Equal([new("note", "1"), new("note", "2")], view.Contents.Documents.Select(document => document.Record));
        // Snapshot fills Name then Text, and Text is always Eggs.
        Assert.Equal(["Shopping", "Eggs"], view.Contents.Documents[0].Fields.Select(field => field.Value));
        Assert.Single(entry.With);
        Assert.Empty(view.Obstacles);
        Assert.True(view.MayRestore);
    }

    [Fact]
    public async Task A_restore_brings_the_records_back_takes_the_entry_out_and_is_audited()
    {
        TrashCanEntry entry = await DeleteAsync("1", "Shopping", with: [Snapshot("2", "Milk")]);

        Result<TrashCanReference> restored = await Services.GetRequiredService<RestoreFromTrashCan>().ExecuteAsync(new(entry.Id));

        Assert.Equal(new TrashCanReference("note", "1"), restored.Value);
        // Both notes come back, note 2 with Milk from its own snapshot.
        Assert.Equal(["Shopping", "Milk"], notes.Values.Select(note => note.Name));
        Assert.Empty(await ListAsync(null, null));
        // The trail is read newest first: the restore, then the delete of note 1.
        Assert.Equal([(AuditChangeKind.Restored, "1"), (AuditChangeKind.Deleted, "1")],
            (await TrailAsync()).Select(record => (record.Change!.Value, record.Subject.Identifier!)));
    }

    [Fact]
    public async Task A_purge_destroys_the_entry_for_good_and_a_restore_of_it_then_is_refused_as_gone()
    {
        TrashCanEntry entry = await DeleteAsync("1", "Shopping");

        Result purged = await Services.GetRequiredService<PurgeFromTrashCan>().ExecuteAsync(new(entry.Id));
        Result<TrashCanReference> restored = await Services.GetRequiredService<RestoreFromTrashCan>().ExecuteAsync(new(entry.Id));

        Assert.True(purged.IsSuccess);
        Assert.Empty(await ListAsync(null, null));
        Assert.Empty(notes);
        // After the purge, the restore fails as not found with TrashCan.EntryGone, and the refusal
        // is audited.
        Assert.Equal(("TrashCan.EntryGone", ResultErrorKind.NotFound), (restored.Error?.Code, restored.Error?.Kind));
        Assert.False((await Services.GetRequiredService<ReadTrashCanEntry>().ExecuteAsync(new(entry.Id))).IsSuccess);
        // The two newest records: the refused restore, then the purge.
        Assert.Equal([(AuditOutcome.Refused, "RestoreFromTrashCan"), (AuditOutcome.Performed, "PurgeFromTrashCan")],
            (await TrailAsync()).Take(2).Select(record => (record.Outcome, record.Operation)));
    }

    [Fact]
    public async Task What_stands_in_the_way_is_read_with_the_entry_and_refuses_its_restore()
    {
        // No restore is registered for invoice, so the deleted invoice blocks the restore.
        TrashCanEntry invoice = await DeleteAsync("1", "Shopping", with: [new DeletedDocument(new("invoice", "9"), [])]);
        TrashCanEntry taken = await DeleteAsync("2", "Shopping");
        // Note 2 is written again after its delete, so its id is held and taken.
        notes["2"] = new Note("Again", null);
        // Its parent, note 4, is not among the held notes.
        TrashCanEntry orphan = await DeleteAsync("3", "Line", belongsTo: new("note", "4"));

        Assert.Equal(["TrashCan.KindNotRegistered"], await ObstaclesAsync(invoice));
        Assert.False((await Services.GetRequiredService<ReadTrashCanEntry>().ExecuteAsync(new(invoice.Id))).Value.MayRestore);
        Assert.Equal(["TrashCan.IdTaken"], await ObstaclesAsync(taken));
        Assert.Equal(["TrashCan.NotRestorable"], await ObstaclesAsync(orphan));
        ResultError refused = (await Services.GetRequiredService<RestoreFromTrashCan>().ExecuteAsync(new(taken.Id))).Error!;
        // The conflict names the kind and the id in its arguments.
        Assert.Equal((ResultErrorKind.Conflict, "note", "2"), (refused.Kind, refused.Arguments!["kind"], refused.Arguments["id"]));
        // The refused restore leaves the newer note 2 as it was, and all three entries stay
        // listed.
        Assert.Equal("Again", notes["2"].Name);
        Assert.Equal(3, (await ListAsync(null, null)).Count);
    }

    [Fact]
    public async Task A_record_its_restore_cannot_read_is_refused_and_stays_in_the_trash_can()
    {
        // Put in with no fields, so Notes finds no Name and answers false.
        TrashCanEntry entry = await Services.GetRequiredService<PutInTrashCan>().ExecuteAsync(new("Blank", new(new("note", "1"), [])));

        Result<TrashCanReference> restored = await Services.GetRequiredService<RestoreFromTrashCan>().ExecuteAsync(new(entry.Id));

        // That false is reported as TrashCan.Unreadable, and the entry stays.
        Assert.Equal("TrashCan.Unreadable", restored.Error?.Code);
        Assert.Single(await ListAsync(null, null));
    }

    [Fact]
    public async Task The_view_restores_one_entry_and_purges_another_once_the_question_is_answered()
    {
        await DeleteAsync("1", "Shopping");
        await DeleteAsync("2", "Chores");
        IRenderedComponent<TrashCanView> view = Render<TrashCanView>();

        // The first row is Shopping, since Chores is what remains after the first action, the
        // restore, which asks nothing.
        view.Find("tbody tr").Click();
        view.Find(".form-actions button").Click();
        Assert.Equal(["Chores"], notes.Values.Select(note => note.Name));

        view.Find("tbody tr").Click();
        // The second action is the purge, which asks first; the dialog's second button confirms
        // it.
        view.FindAll(".form-actions button")[1].Click();
        Assert.Equal(Words("TrashCan.PurgeQuestion", "Shopping"), view.Find("dialog .misadex-dialogue__question").TextContent);
        view.FindAll("dialog button")[1].Click();
        Assert.Empty(await ListAsync(null, null));
        Assert.Equal(Words("TrashCan.Empty"), view.Find(".empty-state").TextContent);
    }

    /// <summary>
    /// The entry's title is the note's name, and its main snapshot is the note with that id and
    /// name.
    /// </summary>
    private async Task<TrashCanEntry> DeleteAsync(string id, string name, IReadOnlyList<DeletedDocument>? with = null,
        TrashCanReference? belongsTo = null) =>
        await Services.GetRequiredService<PutInTrashCan>().ExecuteAsync(new(name, Snapshot(id, name), with, belongsTo));

    private async Task<IReadOnlyList<TrashCanListing>> ListAsync(string? kind, TrashCanReference? belongsTo) =>
        (await Services.GetRequiredService<ListTrashCan>().ExecuteAsync(new(kind, belongsTo))).Value;

    private async Task<IEnumerable<string>> ObstaclesAsync(TrashCanEntry entry) =>
        (await Services.GetRequiredService<ReadTrashCanEntry>().ExecuteAsync(new(entry.Id))).Value.Obstacles.Select(error => error.Code);

    /// <summary>
    /// Reads the start of the audit trail, newest first, as the tests above rely on.
    /// </summary>
    private async Task<IReadOnlyList<AuditRecord>> TrailAsync() =>
        (await Services.GetRequiredService<ReadAuditTrail>().ExecuteAsync(new(0, 25))).Value.Records;

    /// <summary>
    /// A note snapshot with a Name field and a Text field that always holds Eggs.
    /// </summary>
    private static DeletedDocument Snapshot(string id, string name) =>
        new(new("note", id), [new("Name", Value: name), new("Text", Value: "Eggs")]);

    private sealed record Note(string Name, string? Text);

    /// <summary>The restore of the notes a host keeps.</summary>
    private sealed class Notes(Dictionary<string, Note> held) : ITrashCanRestore
    {
        /// <summary>
        /// Ties this restore to records of kind note.
        /// </summary>
        public string Kind => "note";

        /// <summary>
        /// An id in the dictionary reads as held, as the TrashCan.IdTaken case shows.
        /// </summary>
        public Task<bool> HoldsAsync(string id, CancellationToken cancellationToken) => Task.FromResult(held.ContainsKey(id));

        public Task<bool> RestoreAsync(DeletedDocument document, CancellationToken cancellationToken)
        {
            // Without a Name value no note can be built, and false tells the caller nothing was
            // restored.
            if (document.Fields.FirstOrDefault(field => field.Name == "Name")?.Value is not { } name)
            {
                return Task.FromResult(false);
            }
            // Writes under the record's id, over any note already there; a missing Text gives
            // null.
            held[document.Record.Id] = new Note(name, document.Fields.FirstOrDefault(field => field.Name == "Text")?.Value);
            return Task.FromResult(true);
        }
    }

    private sealed class Ada : ICurrentUser
    {
        public UserIdentity? EffectiveIdentity { get; } = new("ada");

        /// <summary>
        /// Grants every permission, so no use case is refused for lack of one.
        /// </summary>
        public bool HasPermission(Permission permission) => true;
    }
}
