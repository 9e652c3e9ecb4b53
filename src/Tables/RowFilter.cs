using System.Globalization;

namespace Misadex.Web.Components.Tables;

/// <summary>The filter's way to read what is typed, shared by the RowList's default columns and its GroupColumns (Architecture §9; Design Manual §4.4 Filter By).</summary>
internal static class RowFilter
{
   /// <summary>
   /// Invariant culture, so a match does not depend on the server's culture.
   /// </summary>
   private static readonly CompareInfo Comparison = CultureInfo.InvariantCulture.CompareInfo;

   /// <summary>
   /// "jose" matches "José" and "JOSE": case and accents are ignored.
   /// </summary>
   private const CompareOptions Loosely = CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace;

   /// <summary>What is typed, split into its words: "10  Jones" names the words that must all be there — in any order, whichever cells say them.</summary>
   internal static string[] WordsOf(string? typed) =>
       string.IsNullOrWhiteSpace(typed) ? [] : typed.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

   /// <summary>True where every word is in at least one of the texts — case- and accent-loosely.</summary>
   internal static bool Matches(IReadOnlyCollection<string> words, IEnumerable<string> texts)
   {
      // An empty filter matches every row.
      if (words.Count == 0)
      {
         return true;
      }

      // Empty cells are dropped once here instead of being compared against every word.
      var present = texts.Where(text => !string.IsNullOrEmpty(text)).ToList();
      // Each word can be in a different cell: "10 Jones" matches a row with "10" in one cell and
      // "Jones" in another.
      return words.All(word => present.Any(text => Comparison.IndexOf(text, word, Loosely) >= 0));
   }
}
