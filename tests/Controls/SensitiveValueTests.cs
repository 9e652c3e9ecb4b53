/*
 * Checks that SensitiveValue calls FetchValue only when the value is shown and does not keep the
 * value once it is hidden. It also checks that a refused fetch shows the refusal text and leaves
 * the toggle unpressed. The fetches counter records each call made through the local Render
 * helper.
 */
using Misadex.Application.Results;
using Misadex.Web.Components.Controls;

namespace Misadex.Tests.Controls;

public sealed class SensitiveValueTests : PageContext
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so the count always starts at zero.
    /// </summary>
    private int fetches;

    /// <summary>
    /// Each call to FetchValue bumps the counter and returns the given result as an already
    /// completed task.
    /// </summary>
    private IRenderedComponent<SensitiveValue<string>> Render(Result<string> answer) => Render<SensitiveValue<string>>(parameters => parameters
        .Add(p => p.Label, "Show the address of Pat Doe")
        .Add(p => p.FetchValue, _ =>
        {
            fetches++;
            return Task.FromResult(answer);
        }));

    [Fact]
    public void A_sensitive_value_is_fetched_only_when_shown_and_dropped_when_hidden()
    {
        IRenderedComponent<SensitiveValue<string>> value = Render(Result.Success("Main Street 1"));
        Assert.Equal(0, fetches);
        Assert.Equal("Show the address of Pat Doe", value.Find("button").GetAttribute("aria-label"));

        value.Find("button").Click();
        Assert.Equal("Main Street 1", value.Find(".sensitive-value__text").TextContent.Trim());

        value.Find("button").Click();
        // Hiding removes the fetched text from the markup, not merely from view.
        Assert.DoesNotContain("Main Street 1", value.Markup);
        value.Find("button").Click();
        // Show, hide, show gives two fetches, so the value is fetched again each time it is shown
        // rather than cached.
        Assert.Equal(2, fetches);
    }

    [Fact]
    public void A_refused_value_says_why_and_stays_back()
    {
        IRenderedComponent<SensitiveValue<string>> value = Render(Result.Failure<string>(new ResultError("People.NotAllowed", "You may not see this.", ResultErrorKind.Refused)));

        value.Find("button").Click();

        Assert.Contains("You may not see this.", value.Find(".sensitive-value__refused").TextContent);
        // After a refusal the toggle stays unpressed, so the button still reads as hidden.
        Assert.Equal("false", value.Find("button").GetAttribute("aria-pressed"));
    }
}
