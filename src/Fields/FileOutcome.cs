namespace Misadex.Web.Components.Fields;

/// <summary>
/// How an upload went, as the page reports it to the upload component. Compared by value, so
/// the component can tell a newly arrived outcome.
/// </summary>
public sealed record FileOutcome
{
   /// <summary>
   /// A failed upload, with the words saying why. The words are required.
   /// </summary>
   public static FileOutcome Failed(string words)
   {
      // A failed outcome must always carry words, which is what Words promises when Succeeded is
      // false.
      ArgumentException.ThrowIfNullOrWhiteSpace(words);

      // The constructor is private, so Failed and Done are the only ways to make an outcome, and
      // each keeps the rule on words.
      return new(succeeded: false, words);
   }

   /// <summary>
   /// A successful upload, with optional words to announce. Blank words are left out.
   /// </summary>
   public static FileOutcome Done(string? words = null) =>
      new(succeeded: true, string.IsNullOrWhiteSpace(words) ? null : words);

   /// <summary>
   /// Two outcomes with the same flag and words compare equal, so reporting the same failure twice
   /// is not seen as a new one.
   /// </summary>
   private FileOutcome(bool succeeded, string? words) => (Succeeded, Words) = (succeeded, words);

   /// <summary>
   /// Whether the upload went ahead.
   /// </summary>
   public bool Succeeded { get; }

   /// <summary>
   /// The words shown or announced to whoever is using the control: what a failed upload says,
   /// or what a success announces. Always set when <see cref="Succeeded"/> is false.
   /// </summary>
   public string? Words { get; }
}
