using System.Threading;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// The ids used to tie a control to the hint and failure text that describe it, which a form
/// needs stable (the control references them by id) but does not otherwise have anywhere to keep.
/// </summary>
internal static class FieldIds
{
   /// <summary>
   /// This is shared across the process and is only changed through Interlocked, so components
   /// built at the same time never receive the same number.
   /// </summary>
   private static long last;

   /// <summary>
   /// A new id, unique across all components in the process.
   /// </summary>
   public static string Next() => $"field-{Interlocked.Increment(ref last)}";

   /// <summary>
   /// The id of the hint text belonging to the control with the given id.
   /// </summary>
   public static string HintOf(string controlId) => controlId + "-hint";

   /// <summary>
   /// The id of the Note text belonging to the control with the given id.
   /// </summary>
   public static string NoteOf(string controlId) => controlId + "-note";

   /// <summary>
   /// The id of the failure text belonging to the control with the given id.
   /// </summary>
   public static string FailureOf(string controlId) => controlId + "-failure";

   /// <summary>
   /// The id of the line a refused value is explained on, referenced by
   /// <c>aria-describedby</c> when the control has something to say as well as to mark.
   /// </summary>
   public static string RefusalOf(string controlId) => controlId + "-refusal";

   /// <summary>
   /// The id of the line saying the value was changed.
   /// </summary>
   public static string ChangedOf(string controlId) => controlId + "-changed";

   /// <summary>
   /// The id of the line saying someone else changed the value.
   /// </summary>
   public static string ChangedByOtherOf(string controlId) => controlId + "-other";

   /// <summary>
   /// The id of the comparison conflict's line.
   /// </summary>
   public static string ConflictOf(string controlId) => controlId + "-conflict";

   /// <summary>
   /// The control with the given id, described by the texts it has: conflict, change, change by
   /// someone else, hint, note and failure, in that order.
   /// </summary>
   public static FieldControl Control(
      string controlId,
      bool hasHint,
      bool isInvalid,
      bool hasNote = false,
      bool isChanged = false,
      bool isInConflict = false,
      bool isChangedByOther = false)
   {
      // The order decides what a screen reader reads first: conflict, then change, change by
      // someone else, hint, note and failure.
      var describedBy = new List<string>(5);
      if (isInConflict) describedBy.Add(ConflictOf(controlId));
      if (isChanged) describedBy.Add(ChangedOf(controlId));
      if (isChangedByOther) describedBy.Add(ChangedByOtherOf(controlId));
      if (hasHint) describedBy.Add(HintOf(controlId));
      if (hasNote) describedBy.Add(NoteOf(controlId));
      if (isInvalid) describedBy.Add(FailureOf(controlId));

      // With no texts, aria-describedby is null and left off entirely, not set to an empty string.
      // Two texts give "field-3-hint field-3-failure".
      return new(
         controlId,
         describedBy.Count is 0 ? null : string.Join(' ', describedBy),
         isInvalid);
   }
}
