namespace Misadex.Web.Components.Fields;

/// <summary>
/// The class names a component hangs a field's layout options on. One place, so that spelling a
/// name wrong is not a possibility open to each component that honors them.
/// </summary>
internal static class FieldLayoutClasses
{
   /// <summary>
   /// The class for the given density, or <c>null</c> when none is given.
   /// </summary>
   public static string? For(FieldDensity? density) => density switch
   {
      FieldDensity.Comfortable => "field-density--comfortable",
      FieldDensity.Compact => "field-density--compact",
      FieldDensity.Dense => "field-density--dense",
      null => null,
      _ => throw new ArgumentOutOfRangeException(
         nameof(density),
         density,
         "A density Misadex does not draw."),
   };

   /// <summary>
   /// The class for the given label placement, or <c>null</c> when none is given.
   /// </summary>
   public static string? For(LabelPlacement? placement) => placement switch
   {
      LabelPlacement.Above => "field-labels--above",
      LabelPlacement.Beside => "field-labels--beside",
      null => null,
      _ => throw new ArgumentOutOfRangeException(
         nameof(placement),
         placement,
         "A placement Misadex does not draw."),
   };

   /// <summary>
   /// <paramref name="own"/> with the classes for the given options appended. Omitted
   /// values are left off, so a field drawn with none keeps its own class exactly.
   /// </summary>
   public static string With(string own, FieldDensity? density, LabelPlacement? placement) =>
      (For(density), For(placement)) switch
      {
         (null, null) => own,
         (_, null) => $"{own} {For(density)!}",
         (null, _) => $"{own} {For(placement)!}",
         _ => $"{own} {For(density)!} {For(placement)!}",
      };
}
