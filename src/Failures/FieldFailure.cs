using Misadex.Application.Failures;
using Misadex.Application.Results;
using Microsoft.AspNetCore.Components;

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
