namespace Misadex.Web.Components.Fields;

/// <summary>
/// What a change of a control's bound member should draw and offer: undoing the person's own
/// edit, a conflict with a change made meanwhile, and who made that change.
/// </summary>
public sealed record FieldChange(
   Func<Task>? Undo,
   FieldConflict? Conflict = null,
   bool ChangedByOther = false,
   string? ChangedBy = null);
