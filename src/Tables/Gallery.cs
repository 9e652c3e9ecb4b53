using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Misadex.Web.Components.Tables;

/// <summary>
/// The framed pictures of a set of records, each above its name, with an optional supporting line and
/// link. A picture that is missing or fails to load is stated in its frame rather than left as a hole,
/// and nothing to show is stated by the designed empty state the page gives.
/// </summary>
/// <typeparam name="TItem">The item type the gallery presents.</typeparam>
public sealed class Gallery<TItem> : ComponentBase, IAsyncDisposable
{
	/// <summary>
	/// Path of the static web asset served from this library's content folder; the module must
	/// export unreadPictures.
	/// </summary>
	private const string Module = "./_content/Misadex.Web.Components/misadex.js";

	/// <summary>
	/// Sources whose picture failed, matched ordinally; a source listed here renders as a stated
	/// frame instead of an img on every later render.
	/// </summary>
	private readonly HashSet<string> failed = new(StringComparer.Ordinal);

	private ElementReference root;
	private IJSObjectReference? script;
	/// <summary>
	/// Set before the first await so that an overlapping render cannot start a second import.
	/// </summary>
	private bool asked;

	/// <summary>The records the gallery pictures, in order.</summary>
	[Parameter, EditorRequired]
	public IReadOnlyList<TItem> Items { get; set; } = [];

	[Inject]
	private IJSRuntime JavaScript { get; set; } = null!;

	/// <summary>The name shown beneath each picture.</summary>
	[Parameter, EditorRequired]
	public Func<TItem, string> Title { get; set; } = null!;

	/// <summary>An optional line shown beneath the name.</summary>
	[Parameter]
	public Func<TItem, string?>? Supporting { get; set; }

	/// <summary>Where a tile's name links to; null leaves the name unlinked.</summary>
	[Parameter]
	public Func<TItem, string?>? Href { get; set; }

	/// <summary>Whether a tile's link opens in a new tab.</summary>
	[Parameter]
	public bool OpensInNewTab { get; set; }

	/// <summary>The address of each record's picture.</summary>
	[Parameter, EditorRequired]
	public Func<TItem, string?>? PictureSource { get; set; }

	/// <summary>The alternative text of each record's picture.</summary>
	[Parameter, EditorRequired]
	public Func<TItem, string?>? PictureText { get; set; }

	/// <summary>The list's accessible name; none when blank.</summary>
	[Parameter]
	public string? Caption { get; set; }

	/// <summary>What the gallery shows when there are no records.</summary>
	[Parameter, EditorRequired]
	public RenderFragment Empty { get; set; } = null!;

	/// <inheritdoc />
	protected override void OnParametersSet()
	{
		// Title and PictureSource are invoked for every tile without null checks, so both must be
		// present before any render.
		if (Title is null || PictureSource is null)
		{
			throw new InvalidOperationException("A Gallery names each record (Title) and gives its picture's address (PictureSource): a tile is a picture and the name beneath it.");
		}

		if (PictureText is null)
		{
			throw new InvalidOperationException("A Gallery names what each picture shows in PictureText: its alternative text.");
		}

		if (Empty is null)
		{
			throw new InvalidOperationException("A Gallery states what it shows when there are no records (Design Manual §6, Empty states are designed).");
		}
	}

	/// <inheritdoc />
	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		// Once, after the first interactive render with records: which pictures had already failed to
		// load before their error handlers were attached.
		if (asked || !RendererInfo.IsInteractive || Items.Count == 0)
		{
			// Before interactivity there is no JS runtime to call; with no records the list and
			// root element are never rendered, so root would be empty.
			return;
		}

		// Once only: failures after this point are caught by each img's onerror handler.
		asked = true;
		script = await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);

		// An img can fail while prerendered, before Blazor attaches onerror; asking the browser
		// for those sources once fills the gap.
		var unseen = await script.InvokeAsync<string[]>("unreadPictures", root);

		if (unseen is { Length: > 0 })
		{
			// Matched against PictureSource values, so the module must return the src strings
			// exactly as rendered.
			failed.UnionWith(unseen);
			StateHasChanged();
		}
	}

	/// <inheritdoc />
	public async ValueTask DisposeAsync()
	{
		// Null when the module was never imported, as in prerendering or with no records.
		if (script is null)
		{
			return;
		}

		try
		{
			await script.DisposeAsync();
		}
		catch (JSDisconnectedException)
		{
			// A navigation away is not this component's failure, and it was never going to be used again.
		}
	}

	[Inject]
	private IStringLocalizer<ComponentText> Text { get; set; } = null!;

	/// <inheritdoc />
	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		if (Items.Count == 0)
		{
			// The designed empty state replaces the whole list, so no ul and no root reference
			// exist while Items is empty.
			__builder.AddContent(0, Empty);
			return;
		}
		__builder.OpenElement(1, "ul");
		__builder.AddAttribute(2, "class", "gallery");
		__builder.AddAttribute(3, "role", "list");
		// A blank caption gives a null value, which Blazor drops, so the list carries no empty
		// accessible name.
		__builder.AddAttribute(4, "aria-label", string.IsNullOrWhiteSpace(Caption)
			? null
			: Caption
		); // null → attribute omitted
		// Captured for the one unreadPictures call after the first interactive render.
		__builder.AddElementReferenceCapture(5, __value => root = __value);
		foreach (var item in Items)
		{
			// Both delegates are optional and run once per tile per render.
			var href = Href?.Invoke(item);
			var supporting = Supporting?.Invoke(item);
			__builder.OpenElement(6, "li");
			// The followable modifier only appears when the tile has a link.
			__builder.AddAttribute(7, "class", href is null
				? "gallery__tile"
				: "gallery__tile gallery__tile--followable"
			);
			__builder.AddContent(8, Picture(item));
			__builder.AddMarkupContent(9, "\n                ");
			__builder.OpenElement(10, "p");
			__builder.AddAttribute(11, "class", "gallery__title");
			if (href is null)
			{
				__builder.AddContent(12, Title(item));
			}
			else if (OpensInNewTab)
			{
				__builder.OpenElement(13, "a");
				__builder.AddAttribute(14, "class", "gallery__link");
				__builder.AddAttribute(15, "href", href);
				__builder.AddAttribute(16, "target", "_blank");
				// A new tab opened without these would keep a reference back to this page through
				// window.opener.
				__builder.AddAttribute(17, "rel", "noopener noreferrer");
				__builder.OpenElement(18, "span");
				__builder.AddAttribute(19, "class", "gallery__title-text");
				__builder.AddContent(20, Title(item));
				__builder.CloseElement();
				__builder.OpenComponent<Icon>(21);
				__builder.AddComponentParameter(22, "Glyph", Glyph.NewTab);
				__builder.CloseComponent();
				__builder.OpenElement(23, "span");
				// Screen-reader text telling that the link opens a new tab, after the visible
				// icon.
				__builder.AddAttribute(24, "class", "gallery__unseen");
				__builder.AddContent(25, " (");
				__builder.AddContent(26, Text["Gallery.OpensInNewTab"]);
				__builder.AddContent(27, ")");
				__builder.CloseElement();
				__builder.CloseElement();
			}
			else
			{
				__builder.OpenElement(28, "a");
				__builder.AddAttribute(29, "class", "gallery__link");
				__builder.AddAttribute(30, "href", href);
				__builder.OpenElement(31, "span");
				__builder.AddAttribute(32, "class", "gallery__title-text");
				__builder.AddContent(33, Title(item));
				__builder.CloseElement();
				__builder.CloseElement();
			}
			__builder.CloseElement();
			// Blank supporting text leaves out the whole paragraph rather than an empty one.
			if (!string.IsNullOrWhiteSpace(supporting))
			{
				__builder.OpenElement(34, "p");
				__builder.AddAttribute(35, "class", "gallery__supporting");
				__builder.AddContent(36, supporting);
				__builder.CloseElement();
			}
			__builder.CloseElement();
		}
		__builder.CloseElement();
	}

	private RenderFragment Picture(TItem item)
	{
		// Non-null here because OnParametersSet refuses a null PictureSource.
		var source = PictureSource!(item);

		// A record with no address states "no picture" rather than a broken img.
		if (string.IsNullOrWhiteSpace(source))
		{
			return builder =>
			{
				builder.OpenElement(37, "span");
				builder.AddAttribute(38, "class", "gallery__frame gallery__frame--none");
				builder.AddContent(39, Text["Gallery.NoPicture"]);
				builder.CloseElement();
			};
		}
		// A known failure is stated instead of retrying the same address.
		if (failed.Contains(source))
		{
			return builder =>
			{
				builder.OpenElement(40, "span");
				builder.AddAttribute(41, "class", "gallery__frame gallery__frame--none");
				builder.AddContent(42, Text["Gallery.PictureNotShown"]);
				builder.CloseElement();
			};
		}
		return builder =>
		{
			builder.OpenElement(43, "span");
			builder.AddAttribute(44, "class", "gallery__frame");
			builder.OpenElement(45, "img");
			builder.AddAttribute(46, "src", source);
			builder.AddAttribute(47, "alt", PictureText!(item));
			builder.AddAttribute(48, "loading", "lazy");
			builder.AddAttribute(49, "decoding", "async");
			// Adding the source and re-rendering through the EventCallback swaps this img for the
			// "not shown" frame.
			builder.AddAttribute(50, "onerror", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.ErrorEventArgs>(this, () => failed.Add(source)));
			builder.CloseElement();
			builder.CloseElement();
		};
	}
}
