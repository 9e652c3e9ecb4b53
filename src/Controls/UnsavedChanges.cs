namespace Misadex.Web.Components.Controls;

using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;

/// <summary>
/// Lets a page on an edit form show that there are changes a save would keep, and say so
/// again — announced by a screen reader — once the changes are put back.
/// </summary>
/// <remarks>
/// Takes <see cref="Changed" />, whether the page holds unsaved changes, and
/// <see cref="Undone" />, which the page sets when it puts them back. The page renders
/// this where the edit action buttons go.
/// Set <see cref="WarnOnLeave" /> to also ask before navigation away while changes are
/// unsaved: the browser's own prompt for leaving the site, and a dialogue of its own for
/// navigation to another page within it.
/// </remarks>
public sealed class UnsavedChanges : ComponentBase, IDisposable
{
	/// <summary>
	/// True while the leave dialogue is open; cleared only when the dialogue reports closing.
	/// </summary>
	private bool asking;
	/// <summary>
	/// The pending answer for the navigation being held; completing it with true lets navigation go
	/// ahead, with false stops it.
	/// </summary>
	private TaskCompletionSource<bool>? leaving;

	/// <summary>
    /// Whether the page holds changes a save would keep.
    /// </summary>
	[Parameter]
	public bool Changed { get; set; }

	/// <summary>
    /// Whether the page has had changes put back since it last saved.
    /// </summary>
	[Parameter]
	public bool Undone { get; set; }

	/// <summary>
    /// Whether navigating away with changes unsaved puts a dialogue across it for the
    /// user to back out of or leave through.
    /// </summary>
	[Parameter]
	public bool WarnOnLeave { get; set; }

	[Inject]
	private NavigationManager Navigation { get; set; } = default!;

	[Inject]
	private IStringLocalizer<ComponentText> Text { get; set; } = default!;

	/// <summary>
    /// Answers a question still open as staying, on departing.
    /// </summary>
	public void Dispose() => this.leaving?.TrySetResult(false);

	/// <summary>
    /// Holds a navigation to another page until the user has answered the dialogue, and
    /// stops it unless they chose to leave.
    /// </summary>
	private async Task AskBeforeLeavingAsync(LocationChangingContext context)
	{
		// Moves within the same path, such as query or fragment changes, pass without asking.
		if (this.SamePage(context.TargetLocation))
		{
			return;
		}

		var answer = new TaskCompletionSource<bool>();
		this.leaving = answer;
		this.asking = true;
		// Renders the open dialogue before awaiting the answer, which arrives through Leave or
		// QuestionClosed.
		await this.InvokeAsync(this.StateHasChanged);

		// A newer navigation cancels this one; counting that as staying releases the await instead
		// of leaving it hanging.
		await using var superseded = context.CancellationToken.Register(() => answer.TrySetResult(false));
		if (!await answer.Task)
		{
			// A superseded navigation is already abandoned, so it is not also prevented.
			if (!context.CancellationToken.IsCancellationRequested)
			{
				context.PreventNavigation();
			}
		}
	}

	/// <summary>
    /// Whether a navigation target is the page it was asked on, whatever its query or
    /// fragment.
    /// </summary>
	private bool SamePage(string target)
	{
		var uri = this.Navigation.ToAbsoluteUri(target);
		var here = this.Navigation.ToAbsoluteUri(this.Navigation.Uri);

		// Compares scheme, host and path only, ordinally, so case differences in the path count as
		// another page.
		return string.Equals(uri.GetLeftPart(UriPartial.Path), here.GetLeftPart(UriPartial.Path), StringComparison.Ordinal);
	}

	/// <summary>
    /// Confirms the leaving, when the user has answered the question yes.
    /// </summary>
	private void Leave() => this.leaving?.TrySetResult(true);

	/// <summary>
    /// Records that the dialogue has closed, when the user has chosen to stay on the
    /// page and finish what they were doing.
    /// </summary>
	private void QuestionClosed()
	{
		this.asking = false;
		this.leaving?.TrySetResult(false);
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		if (this.Changed)
		{
			builder.OpenElement(0, "span");
			builder.AddAttribute(1, "class", "edit-actions__unsaved");
			builder.AddAttribute(2, "aria-hidden", "true");
			builder.OpenComponent<Icon>(3);
			builder.AddComponentParameter(4, nameof(Icon.Glyph), Glyph.Unsaved);
			builder.CloseComponent();
			builder.AddContent(5, " ");
			builder.AddContent(6, this.Text["Fields.NotSaved"].Value);
			builder.CloseElement();
		}

		builder.OpenElement(7, "span");
		builder.AddAttribute(8, "class", "field-announcement");
		builder.AddAttribute(9, "role", "status");
		// The status region stays rendered even when empty, so screen readers pick up the text
		// when it appears; unsaved outranks undone.
		builder.AddContent(10, this.Changed ? this.Text["Fields.NotSaved"].Value : this.Undone ? this.Text["Fields.ChangesUndone"].Value : null);
		builder.CloseElement();

		// The lock exists only while changes are unsaved, so saving or undoing drops both the
		// browser prompt and the internal check.
		if (this.Changed && this.WarnOnLeave)
		{
			builder.OpenComponent<NavigationLock>(11);
			builder.AddComponentParameter(12, nameof(NavigationLock.ConfirmExternalNavigation), true);
			builder.AddComponentParameter(13, nameof(NavigationLock.OnBeforeInternalNavigation), EventCallback.Factory.Create<LocationChangingContext>(this, this.AskBeforeLeavingAsync));
			builder.CloseComponent();
		}

		// Always rendered so the dialogue is in place before a navigation needs it; Asking alone
		// decides whether it shows.
		builder.OpenComponent<QuestionDialogue>(14);
		builder.AddComponentParameter(15, nameof(QuestionDialogue.Asking), this.asking);
		builder.AddComponentParameter(16, nameof(QuestionDialogue.Question), this.Text["Fields.LeaveQuestion"].Value);
		builder.AddComponentParameter(17, nameof(QuestionDialogue.CloseLabel), this.Text["Fields.Stay"].Value);
		builder.AddComponentParameter(18, nameof(QuestionDialogue.ConfirmLabel), this.Text["Fields.Leave"].Value);
		builder.AddComponentParameter(19, nameof(QuestionDialogue.Kind), ButtonKind.Destructive);
		builder.AddComponentParameter(20, nameof(QuestionDialogue.Glyph), Glyph.Cancel);
		builder.AddComponentParameter(21, nameof(QuestionDialogue.OnConfirm), EventCallback.Factory.Create(this, this.Leave));
		builder.AddComponentParameter(22, nameof(QuestionDialogue.OnClosed), EventCallback.Factory.Create(this, this.QuestionClosed));
		builder.AddAttribute(23, nameof(QuestionDialogue.ChildContent), (RenderFragment)(child =>
		{
			child.OpenElement(24, "p");
			child.AddContent(25, this.Text["Fields.LeaveBody"].Value);
			child.CloseElement();
		}));
		builder.CloseComponent();
	}
}
