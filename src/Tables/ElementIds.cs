using System.Threading;

namespace Misadex.Web.Components.Tables;

/// <summary>Ids for drawn elements, unique within the running application.</summary>
internal static class ElementIds
{
   /// <summary>
   /// Shared by all threads and circuits in the process; Interlocked keeps each number unique, and
   /// "master-detail-1" is the first one.
   /// </summary>
   private static int last;

   /// <summary>The next id under this prefix: the prefix, a dash, and a number never given before.</summary>
   internal static string Next(string prefix) => $"{prefix}-{Interlocked.Increment(ref last)}";
}
