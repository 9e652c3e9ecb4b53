using Misadex.Application.Failures;
using Misadex.Application.Results;
using Misadex.Web.Components.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Failures;

/// <summary>Shows the errors that concern one field.</summary>
public sealed class FieldFailure : ComponentBase, IDisposable
{
    [Inject]
    private IFailureText Failures { get; set; } = default!;

    [Parameter]
    [EditorRequired]
    public string Field { get; set; } = string.Empty;

    /// <summary>One error, as one result carries it. Used where "Errors" is not given.</summary>
    [Parameter]
    public ResultError? Error { get; set; }

    /// <summary>All errors of an answer; where given, these are used instead of "Error".</summary>
    [Parameter]
    public IReadOnlyList<ResultError>? Errors { get; set; }

    [Parameter]
    public string? Id { get; set; }

    [CascadingParameter]
    private IFailureWatch? Watch { get; set; }

    /// <summary>
    /// Only input errors that name this very field are shown; errors of other kinds, or without a
    /// field, are left to OperationFailure.
    /// </summary>
    private IReadOnlyList<ResultError> Shown =>
        All(Error, Errors).Where(error => Concerns(error, Field)).ToArray();

    protected override void OnParametersSet()
    {
        // The watch is told on every parameter set whether this field shows anything, along with
        // the errors it was given, so it can follow which fields report errors.
        Watch?.Report(this, Shown.Count > 0, Errors ?? (object?)Error);
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        var shown = Shown;
        // Nothing renders for a field without failures; the field names Id in its description
        // only while it has some.
        if (shown.Count > 0)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "field-failure");
            __builder.AddAttribute(2, "id", Id);
            foreach (var error in shown)
            {
                __builder.OpenElement(3, "p");
                __builder.AddAttribute(4, "class", "field-failure__text");
                __builder.OpenComponent<Icon>(5);
                __builder.AddComponentParameter(6, "Glyph", Glyph.Failure);
                __builder.CloseComponent();
                __builder.AddContent(7, " ");
                __builder.AddContent(8, Failures.TextFor(error));
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }

    public void Dispose()
    {
        // Without forgetting, a removed field would stay reported to the watch.
        Watch?.Forget(this);
    }

    /// <summary>The list of errors where there is one, otherwise the single error, if any.</summary>
    internal static IEnumerable<ResultError> All(ResultError? error, IReadOnlyList<ResultError>? errors) =>
        errors ?? (error is null ? [] : [error]);

    /// <summary>
    /// A null field never matches, even an error whose Field is null.
    /// </summary>
    internal static bool Concerns(ResultError error, string? field) =>
        error is not null && error.Kind == ResultErrorKind.Input && field is not null && error.Field == field;

    /// <summary>Whether any of a page's errors concerns the field.</summary>
    public static bool ConcernsAny(ResultError? error, IReadOnlyList<ResultError>? errors, string field) =>
        All(error, errors).Any(each => Concerns(each, field));
}
