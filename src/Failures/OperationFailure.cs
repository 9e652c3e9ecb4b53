using Misadex.Application.Failures;
using Misadex.Application.Results;
using Misadex.Web.Components.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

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

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        var shown = Shown;
        // Without a failure of the whole nothing renders, so a page can always place one.
        if (shown.Count > 0)
        {
            // "alert": the operation failed, and the one who asked for it has to hear so.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "operation-failure");
            __builder.AddAttribute(2, "role", "alert");

            __builder.OpenElement(3, "span");
            __builder.AddAttribute(4, "class", "operation-failure__mark");
            __builder.OpenComponent<Icon>(5);
            __builder.AddComponentParameter(6, "Glyph", Glyph.Failure);
            __builder.CloseComponent();
            __builder.CloseElement();

            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "operation-failure__text");
            foreach (var error in shown)
            {
                __builder.OpenElement(9, "p");
                __builder.AddContent(10, Failures.TextFor(error));
                __builder.CloseElement();
            }
            __builder.CloseElement();

            __builder.CloseElement();
        }
    }
}
