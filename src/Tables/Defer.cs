using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Tables;

/// <summary>
/// Wraps content whose value is not known yet, and renders what it wraps unchanged. It makes nothing,
/// changes nothing and keeps nothing, so a wrap is cheap wherever one sits in a render tree.
/// </summary>
internal sealed class Defer : ComponentBase
{
	/// <summary>The content that shows what is known.</summary>
	[Parameter]
	public RenderFragment? ChildContent { get; set; }

	/// <inheritdoc />
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Renders ChildContent as given; a null fragment renders nothing, so an empty wrap leaves
		// no trace in the tree.
		builder.AddContent(0, ChildContent);
	}
}
