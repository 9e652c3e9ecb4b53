namespace Misadex.Web.Components.Fields;

/// <summary>
/// A member changed both by the person and by someone else meanwhile: the other value, whether
/// it is shown, and the two ways of settling it.
/// </summary>
public sealed record FieldConflict(
   string? Theirs,
   bool ShowsTheirs,
   Func<Task> KeepMine,
   Func<Task> TakeTheirs);
