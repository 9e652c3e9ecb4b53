using Misadex.Application.Failures;
using Misadex.Application.Results;
using Misadex.Web.Components.Icons;
using Microsoft.AspNetCore.Components;

namespace Misadex.Web.Components.Failures;

/// <summary>The failures that concern an operation as a whole rather than any field of it.</summary>
public sealed class OperationFailure : ComponentBase
{
    [Inject]
    private IFailureText Failures { get; set; } = default!;

    /// <summary>One error, as one result carries it. Used where "Errors" is not given.</summary>
    [Parameter]
    public ResultError? Error { get; set; }

    /// <summary>All errors of an answer; where given, these are used instead of "Error".</summary>
    [Parameter]
    public IReadOnlyList<ResultError>? Errors { get; set; }

    /// <remarks>Leaves out the input errors that name a field, which the field shows itself.</remarks>
    private IReadOnlyList<ResultError> Shown =>
        FieldFailure.All(Error, Errors)
            .Where(error => error.Kind is not ResultErrorKind.Input || error.Field is null)
            .ToArray();
}
