using Misadex.Application.TrashCan;
using Misadex.Web.Components.TrashCan;

namespace Misadex.Example.Notes;

/// <summary>The trash can's wording for the example: a restored note is found on the notes page.</summary>
public sealed class NotesTrashCanPresentation : TrashCanPresentation
{
    public override string? AddressOf(TrashCanReference record) =>
        record.Kind == NoteDeletion.Kind ? "notes" : base.AddressOf(record);
}
