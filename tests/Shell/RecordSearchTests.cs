/*
 * Renders a record search whose search function is given inline, types a name and follows the one
 * result with Enter.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Shell;
using Misadex.Web.Components.Shortcuts;

namespace Misadex.Tests.Shell;

public sealed class RecordSearchTests : PageContext
{
    private static readonly RecordKind People = new("People", Glyph.Person);

    [Fact]
    public void A_record_found_by_its_words_is_gone_to_with_Enter()
    {
        // Only the text ann finds a record, and any other text gets an empty list; with no
        // debounce the search runs as soon as the text is typed.
        IRenderedComponent<RecordSearch> search = Render<RecordSearch>(parameters => parameters
            .Add(p => p.Search, (typed, _) => Task.FromResult<IReadOnlyList<RecordSearchResult>?>(
                typed == "ann" ? [new RecordSearchResult(People, "Ann Berg", "people/ann")] : []))
            .Add(p => p.Keys, [KeyCombination.Alt("F")])
            .Add(p => p.Debounce, TimeSpan.Zero));

        search.Find("input.record-search__box").Input("ann");
        // Waited for, since the search answers through a task.
        search.WaitForAssertion(() => Assert.Contains("Ann Berg", search.Find(".record-search__list").TextContent));
        search.Find("input.record-search__box").KeyDown(new KeyboardEventArgs { Key = "Enter" });

        Assert.Equal("http://localhost/people/ann", Services.GetRequiredService<NavigationManager>().Uri);
    }
}
