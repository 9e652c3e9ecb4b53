namespace Misadex.Web.Components.Fields;

/// <summary>
/// The id of a control, the ids of the texts describing it, and whether it is invalid.
/// </summary>
public sealed record FieldControl(string Id, string? DescribedBy, bool IsInvalid)
{
   /// <summary>
   /// The attributes the control is drawn with: its id, <c>aria-describedby</c> when it is
   /// described, and <c>aria-invalid</c> when it is invalid.
   /// </summary>
   public IReadOnlyDictionary<string, object> Attributes
   {
      get
      {
         // The id is always present; the other two entries are added only when they apply.
         var attributes = new Dictionary<string, object> { ["id"] = Id };
         if (DescribedBy is not null)
            attributes["aria-describedby"] = DescribedBy;
         // aria-invalid is left out when valid rather than set to "false".
         if (IsInvalid)
            attributes["aria-invalid"] = "true";
         return attributes;
      }
   }
}
