using System.Collections.Generic;
using Misadex.Application.Results;
using Misadex.Web.Components.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
namespace Misadex.Web.Components.Controls;

/// <summary>
/// A value held back from the page until it is asked for; an eye shows it and hides it again.
/// </summary>
/// <typeparam name="TValue">The thing the eye shows.</typeparam>
public sealed partial class SensitiveValue<TValue> : ComponentBase, System.IDisposable
{
    /// <summary>
    /// Cut off when the component is taken down mid-fetch.
    /// </summary>
    private readonly System.Threading.CancellationTokenSource gone = new();

    /// <summary>
    /// The part's own words, in the culture the operator chose.
    /// </summary>
    [Inject]
    private IStringLocalizer<Localization.ComponentText> Text { get; set; } = null!;

    /// <summary>
    /// The words for why an ask was refused, in the culture the operator chose.
    /// </summary>
    [Inject]
    private Misadex.Application.Failures.IFailureText Failures { get; set; } = null!;

    /// <summary>
    /// Comes by the value, when the operator asks for it — never the value itself.
    /// </summary>
    [Parameter, EditorRequired]
    public System.Func<System.Threading.CancellationToken, System.Threading.Tasks.Task<Result<TValue>>> FetchValue { get; set; } = null!;

    /// <summary>
    /// Names the thing asked about, on the button too: "Show the address of Pat Doe".
    /// </summary>
    [Parameter, EditorRequired]
    public string Label { get; set; } = null!;

    /// <summary>
    /// Draws the shown value however the page does.
    /// </summary>
    [Parameter]
    public RenderFragment<TValue>? ChildContent { get; set; }

    /// <summary>
    /// What stands in for the value while it stays back.
    /// </summary>
    [Parameter]
    public RenderFragment? Hidden { get; set; }

    /// <summary>
    /// Stands for <see cref="Hidden"/> in words; omitted, the part's own word for hidden is used.
    /// </summary>
    [Parameter]
    public string? HiddenText { get; set; }

    /// <summary>
    /// The unique id the place the value stands in is joined to its label by.
    /// </summary>
    private readonly string textId = $"misadex-sensitive-{System.Guid.NewGuid():N}";

    /// <summary>
    /// The value, once asked for.
    /// </summary>
    private TValue? revealed;

    /// <summary>
    /// Whether the ask has come back and the value shows.
    /// </summary>
    private bool shown;

    /// <summary>
    /// What the section refused the ask with.
    /// </summary>
    private IReadOnlyList<ResultError> refused = System.Array.Empty<ResultError>();

    /// <summary>
    /// Whether an ask is on its way.
    /// </summary>
    private bool fetching;

    /// <summary>
    /// What stands in place of the value while it is still back, in words.
    /// </summary>
    private string HiddenWords
    {
        get { return HiddenText ?? Text["Sensitive.Hidden"]; }
    }

    /// <summary>
    /// How the text is dressed: marked hidden while the value stays back, nothing was refused and
    /// no <see cref="Hidden"/> is given.
    /// </summary>
    private string TextClass
    {
        // Hidden styling applies only when the plain words stand in. A shown value, a refusal, or
        // a host-drawn Hidden fragment each draws its own text.
        get { return shown || refused.Count > 0 || Hidden is not null ? "sensitive-value__text" : "sensitive-value__text sensitive-value__text--hidden"; }
    }

    /// <summary>
    /// A sensitive value is fetched when asked for, and the eye that asks names what it asks after.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Checked on every parameter set, so a host that drops either parameter later fails at
        // once rather than when the eye is pressed.
        if (FetchValue is null) throw new System.InvalidOperationException("A sensitive value is fetched when its eye is pressed: give a FetchValue, never the value itself.");
        if (string.IsNullOrWhiteSpace(Label)) throw new System.InvalidOperationException("A sensitive value's eye is named by its Label, which says what it shows: \"Show the address of Pat Doe\".");
    }

    /// <summary>
    /// Shows the value by fetching it, or hides it again without asking anything.
    /// </summary>
    /// <returns>The hand-back.</returns>
    private async System.Threading.Tasks.Task ToggleAsync()
    {
        // A second press during a fetch is ignored, so only one request is ever in flight.
        if (fetching) return;

        if (shown)
        {
            shown = false;
            // The value is dropped rather than only hidden, so showing it again always fetches it
            // afresh.
            revealed = default;
            return;
        }

        fetching = true;
        // A refusal from the previous attempt is cleared so that it does not stand beside a new
        // result.
        refused = System.Array.Empty<ResultError>();
        try
        {
            var outcome = await FetchValue(gone.Token);
            if (outcome.IsSuccess)
            {
                revealed = outcome.Value;
                shown = true;
                return;
            }

            // The refusal is kept to be shown; the value stays back.
            refused = outcome.Errors;
        }
        catch (System.OperationCanceledException) when (gone.IsCancellationRequested)
        {
            // The component is gone; nothing is set that would need drawing.
            return;
        }
        finally
        {
            fetching = false;
        }
    }

    /// <summary>
    /// Cuts the ask off, if one is on its way.
    /// </summary>
    public void Dispose()
    {
        // Cancelled before the source is disposed, so a fetch still in flight sees the request and
        // does not touch a disposed source.
        gone.Cancel();
        gone.Dispose();
    }
}
