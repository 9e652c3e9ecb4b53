using System.Globalization;

namespace Misadex.Web.Components.Tables;

/// <summary>The share rule, shared by the RowList's and the RowDetail's tables: one rule, read in one place (Architecture §9; Design Manual §4.1, Columns).</summary>
internal static class RoomShares
{
   /// <summary>
   /// Throws for any negative share; 0 is allowed and means the column takes no room.
   /// </summary>
   public static void Refuse(int share)
   {
      if (share < 0)
      {
         throw new InvalidOperationException(
             $"A column's Share is how much of the room left over it takes, from 0 for none; it was given {share}.");
      }
   }

   /// <summary>
   /// The width a column that shares the room takes of the room left over once the fixed widths are
   /// taken, as a percentage of the table — with the shares of the columns that share it: null where it
   /// takes none, when it holds its usual width.
   /// </summary>
   public static string? Of<TItem>(RowListColumn<TItem> column, IEnumerable<RowListColumn<TItem>> columns)
   {
      // Returns null when there is nothing to share, so the division below never sees a zero total
      // for this column.
      if (column.Width is not null || column.RoomShare <= 0)
      {
         return null;
      }

      // Only a column that shares the room shares it out: a fixed width takes its own before it is
      // shared, and a column at 0 takes none.
      var total = columns.Where(other => other.Width is null)
         .Sum(other => Math.Max(other.RoomShare, 0));
      // Shares 1, 2 and 1 across three columns give 25%, 50% and 25%; decimal keeps 1 of 3 as
      // 33.333% after formatting.
      var percentage = (decimal)100 * column.RoomShare / total;

      // Invariant, so the decimal point is a point wherever the server runs — this is markup, not text
      // for the reader.
      return percentage.ToString("0.###", CultureInfo.InvariantCulture) + "%";
   }
}
