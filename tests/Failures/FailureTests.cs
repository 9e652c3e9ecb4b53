/*
 * Checks how failure components split errors between the whole operation and single fields. It
 * also covers a localized conflict message, cautions and notices that appear only with content,
 * and an error boundary that logs a reference and shows it. The class derives from BunitContext
 * directly and registers localization with a single interface language, so that localized texts
 * resolve.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Misadex.Application.Results;
using Misadex.Web.Components;
using Misadex.Web.Components.Failures;
using Misadex.Web.Components.Localization;

namespace Misadex.Tests.Failures;

public sealed class FailureTests : BunitContext
{
    /// <summary>
    /// This error has no field, so it concerns the whole operation.
    /// </summary>
    private static readonly ResultError Refused = new("People.NotAllowed", "You may not change people.", ResultErrorKind.Refused);
    /// <summary>
    /// This validation error is tied to the Name field, so only a FieldFailure for Name should show
    /// it.
    /// </summary>
    private static readonly ResultError NameMissing = ResultError.Validation("People.NameMissing", "Give a name.", "Name");

    public FailureTests()
    {
        Services.AddLocalization();
        Services.AddInterfaceLanguages([new InterfaceLanguage("en", "English")]);
    }

    [Fact]
    public void An_operation_failure_shows_what_concerns_the_whole_and_leaves_the_fields_theirs()
    {
        IRenderedComponent<OperationFailure> failure = Render<OperationFailure>(parameters => parameters
            .Add(p => p.Errors, [Refused, NameMissing]));

        Assert.Equal("alert", failure.Find(".operation-failure").GetAttribute("role"));
        // Given both errors, OperationFailure shows only the refusal and leaves the Name error to
        // its field.
        Assert.Equal(["You may not change people."], failure.FindAll(".operation-failure__text p").Select(p => p.TextContent));
    }

    [Fact]
    public void A_field_failure_shows_only_its_own_fields_errors_and_nothing_without_them()
    {
        IRenderedComponent<FieldFailure> name = Render<FieldFailure>(parameters => parameters
            .Add(p => p.Field, "Name").Add(p => p.Id, "name-failure").Add(p => p.Errors, [Refused, NameMissing]));
        IRenderedComponent<FieldFailure> email = Render<FieldFailure>(parameters => parameters
            .Add(p => p.Field, "Email").Add(p => p.Errors, [Refused, NameMissing]));
        // An OperationFailure holding only a field error renders nothing at all.
        IRenderedComponent<OperationFailure> none = Render<OperationFailure>(parameters => parameters.Add(p => p.Error, NameMissing));

        Assert.Equal("Give a name.", name.Find("#name-failure").TextContent.Trim());
        // The Email field has no errors of its own, so its FieldFailure renders no markup.
        Assert.Empty(email.Markup);
        Assert.Empty(none.Markup);
    }

    [Fact]
    public void A_record_changed_meanwhile_is_said_in_the_components_words()
    {
        IRenderedComponent<OperationFailure> failure = Render<OperationFailure>(parameters => parameters
            .Add(p => p.Error, new ResultError("Record.ChangedMeanwhile", "changed", ResultErrorKind.Conflict)));

        // The Record.ChangedMeanwhile code with the Conflict kind is shown in the component's own
        // localized words, not in the error's message.
        Assert.Equal("Someone else changed this record meanwhile.", failure.Find("p").TextContent);
    }

    [Fact]
    public void A_caution_and_a_notice_show_only_with_content()
    {
        IRenderedComponent<OperationCaution> caution = Render<OperationCaution>(parameters => parameters.Add(p => p.ChildContent, "Half of the rows were kept."));
        IRenderedComponent<OperationNotice> notice = Render<OperationNotice>(parameters => parameters.Add(p => p.ChildContent, "Saved."));
        IRenderedComponent<OperationNotice> empty = Render<OperationNotice>();

        // A caution carries role=note and a notice carries role=status, so a notice is announced
        // politely.
        Assert.Equal("note", caution.Find(".operation-caution").GetAttribute("role"));
        Assert.Equal("status", notice.Find(".operation-notice").GetAttribute("role"));
        Assert.Empty(empty.Markup);
    }

    [Fact]
    public void An_error_is_caught_logged_and_shown_with_its_reference()
    {
        var logged = new List<string>();
        // The list logger is registered before rendering, so the boundary receives it rather than
        // a default logger.
        Services.AddSingleton<ILogger<LoggedErrorBoundary>>(new ListLogger(logged));
        IRenderedComponent<LoggedErrorBoundary> boundary = Render<LoggedErrorBoundary>(parameters => parameters
            .Add(p => p.ChildContent, (RenderFragment)(builder =>
            {
                builder.OpenComponent<Failing>(0);
                builder.CloseComponent();
            })));

        string reference = boundary.Find(".general-failure__reference code").TextContent;
        // The reference shown to the user must equal the boundary's Reference property and must
        // appear in a logged line, so the two can be matched up.
        Assert.Equal(boundary.Instance.Reference, reference);
        Assert.Contains(logged, line => line.Contains(reference));
    }

    /// <summary>
    /// Throws during initialization, so the error happens inside the boundary's ChildContent and is
    /// caught there.
    /// </summary>
    private sealed class Failing : ComponentBase
    {
        protected override void OnInitialized() => throw new InvalidOperationException("broken");
    }

    /// <summary>
    /// Collects each formatted log message. IsEnabled returns true for every level, so nothing is
    /// filtered, and BeginScope returns no scope.
    /// </summary>
    private sealed class ListLogger(List<string> lines) : ILogger<LoggedErrorBoundary>
    {
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) =>
            lines.Add(formatter(state, exception));

        public bool IsEnabled(LogLevel logLevel) => true;

        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
    }
}
