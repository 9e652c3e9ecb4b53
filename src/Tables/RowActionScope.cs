namespace Misadex.Web.Components.Tables;

/// <summary>
/// The marker that tells a RowList its column content is for the row actions, not for the columns: a
/// RowFill handed this value draws only its ActionContent from the markup it is given, and leaves the
/// main rendering to the columns.
/// </summary>
internal sealed class RowActionScope
{
   /// <summary>
   /// Private, so the single Instance is the only value there is and can be compared by reference.
   /// </summary>
   private RowActionScope()
   {
   }

   /// <summary>
   /// One instance for the whole process, so a RowFill can tell it apart by reference or type.
   /// </summary>
   public static RowActionScope Instance { get; } = new();
}
