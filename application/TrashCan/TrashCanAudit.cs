using Misadex.Application.Audit;

namespace Misadex.Application.TrashCan;

/// <summary>What the trash can's audit records tell of: the record, and its fields as they come and go.</summary>
internal static class TrashCanAudit
{
    /// <summary>The subject of a record of the trash can.</summary>
    public static AuditSubject Subject(TrashCanReference record) => new(record.Kind, record.Id);

    /// <summary>The subject of an entry that is not in the trash can, by the entry's id.</summary>
    public static AuditSubject Entry(string id) => new("TrashCanEntry", id);

    /// <summary>The fields of <paramref name="document"/>, going where <paramref name="back"/> is false, coming back where
    /// it is true; hidden ones are kept from readers.</summary>
    public static IReadOnlyList<AuditDetail> Details(DeletedDocument document, bool back) =>
    [
        .. document.Fields.Select(field => field.Hidden
            ? new AuditDetail(field.Name, true, null, null)
            : AuditDetail.Of(field.Name, back ? null : ValueOf(field), back ? ValueOf(field) : null)),
    ];

    private static object? ValueOf(DeletedField field) => (object?)field.Moment ?? (object?)field.Day ?? field.Value;
}
