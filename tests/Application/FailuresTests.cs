/*
 * IFailureText turns a ResultError into words for people. The first registered fallback that
 * answers with non-blank text wins, in registration order; otherwise the error's own message is
 * used; if that is blank too, the general text is.
 */
using Microsoft.Extensions.DependencyInjection;
using Misadex.Application;
using Misadex.Application.Failures;
using Misadex.Application.Results;

namespace Misadex.Tests.Application;

public sealed class FailuresTests
{
    [Fact]
    public void Failure_words_come_from_the_first_fallback_with_some_then_the_message_then_the_general_text()
    {
        using ServiceProvider services = new ServiceCollection()
            .AddFailureTextFallback<Silent>()
            .AddFailureTextFallback<Gone>()
            .BuildServiceProvider();
        using IServiceScope scope = services.CreateScope();
        IFailureText words = scope.ServiceProvider.GetRequiredService<IFailureText>();

        // Silent answers with empty text, which counts as no answer, so the next fallback's words
        // win over the message.
        Assert.Equal("It is gone.", words.TextFor(new ResultError("Thing.Gone", "Not found.", ResultErrorKind.NotFound)));
        // Neither fallback knows this code, so the message is used.
        Assert.Equal("No person is chosen.", words.TextFor(ResultError.Validation("Person.Required", "No person is chosen.", "Person")));
        // A message of only white space counts as none.
        Assert.Equal(words.GeneralText, words.TextFor(new ResultError("Thing.Broken", " ", ResultErrorKind.Failed)));
    }

    private sealed class Silent : IFailureTextFallback
    {
        public string? TextFor(ResultError error) => "";
    }

    private sealed class Gone : IFailureTextFallback
    {
        public string? TextFor(ResultError error) => error.Code == "Thing.Gone" ? "It is gone." : null;
    }
}
