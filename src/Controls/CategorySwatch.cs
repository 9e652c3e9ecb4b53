namespace Misadex.Web.Components.Controls;

using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using System.Globalization;

/// <summary>
/// A small tinted mark in a visualisation category's colour, paired with a written name.
/// </summary>
/// <remarks>
/// The swatch never stands alone: a category's accent is never the only signal, so the
/// mark always travels with the category's name, which is passed through as the mark's
/// content.
/// </remarks>
public class CategorySwatch : ComponentBase
{
	/// <summary>
    /// The category whose colour the mark takes.
    /// </summary>
	[Parameter]
	public int? Category { get; set; }

	/// <summary>
    /// The text carrying the category's words — its name, or its name with its parameters.
    /// </summary>
	[Parameter, EditorRequired]
	public RenderFragment ChildContent { get; set; } = default!;

	protected override void OnParametersSet()
	{
		// Validates the category range in CategorySlots; a null category passes through to the
		// "none" class.
		CategorySlots.Check(this.Category, nameof(this.Category));

		// Checked at run time as well, since EditorRequired only warns and a null ChildContent
		// would leave the colour as the only signal.
		if (this.ChildContent is null)
		{
			throw new InvalidOperationException("A category swatch carries the words that name the category: its colour is never the only thing that says it.");
		}
	}

	/// <summary>
    /// The swatch's class, naming its category, or <c>none</c> without one.
    /// </summary>
	internal static string SwatchClass(int? category) =>
	    "category-swatch category-swatch--" + (category?.ToString(CultureInfo.InvariantCulture) ?? "none");

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "span");
		builder.AddAttribute(1, "class", "category-key");

		builder.OpenElement(2, "span");
		builder.AddAttribute(3, "class", SwatchClass(this.Category));
		// Hidden from assistive technology because the written name beside it already says the
		// category.
		builder.AddAttribute(4, "aria-hidden", "true");
		builder.CloseElement();

		builder.AddMarkupContent(5, "\n    ");

		builder.OpenElement(6, "span");
		builder.AddContent(7, this.ChildContent);
		builder.CloseElement();

		builder.CloseElement();
	}
}
