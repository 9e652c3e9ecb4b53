/*
 * Renders AuditTrailView with bUnit over the use cases of a signed-in owner, so the view reads a
 * real trail. Enough changes are made to need a second page, then the view's buttons load more and
 * open one record's details.
 */
using Microsoft.Extensions.DependencyInjection;
using Misadex.Application.Audit.AuditDetails;
using Misadex.Application.Audit.ReadAuditTrail;
using Misadex.Application.People.ChangePreferences;
using Misadex.Application;
using Misadex.Application.Failures;
using Misadex.Application.Results;
using Misadex.Tests.People;
using Misadex.Web.Components.Audit;

namespace Misadex.Tests.Audit;

public sealed class AuditTrailViewTests : BunitContext
{
    [Fact]
    public async Task The_view_shows_the_trail_a_page_at_a_time_and_a_records_details_on_asking()
    {
        using SignedInPeople people = new();
        IServiceProvider owner = people.As("owner");
        // 26 changes plus the owner's sign-in give 27 records: one page of 25 and two more.
        for (int change = 0; change < 26; change++)
        {
            await owner.GetRequiredService<ChangePreferences>().ExecuteAsync(new(new("owner"), null, change % 2 == 0 ? "dark" : "light", false));
        }
        // The owner's own instances are registered, so the view reads the trail as the owner.
        Services.AddSingleton(owner.GetRequiredService<ReadAuditTrail>());
        Services.AddSingleton(owner.GetRequiredService<ReadAuditDetails>());
        Services.AddSingleton(TimeProvider.System);
        Services.AddLocalization();
        Services.AddFailureTextFallback<OwnWords>();
        // Loose mode lets JavaScript calls that no test set up return defaults instead of failing.
        JSInterop.Mode = JSRuntimeMode.Loose;

        IRenderedComponent<AuditTrailView> view = Render<AuditTrailView>();
        Assert.Equal(25, view.FindAll("li.audit-record").Count);
        view.Find(".audit-trail__more button").Click();
        // The second page brings the count to 27 and, with nothing left, the More button goes.
        Assert.Equal(27, view.FindAll("li.audit-record").Count);
        Assert.Empty(view.FindAll(".audit-trail__more"));

        // Opens the details of the newest record, a preferences change, whose changed value is
        // ColourMode.
        view.Find(".audit-record__show button").Click();
        Assert.Contains("ColourMode", view.Find("table.audit-record__details").TextContent);
    }

    /// <summary>Leaves each error to its own message.</summary>
    private sealed class OwnWords : IFailureTextFallback
    {
        public string? TextFor(ResultError error) => null;
    }
}
