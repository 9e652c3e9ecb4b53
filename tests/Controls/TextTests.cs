/*
 * Checks PlainText and FormattedText. PlainText should turn web and mail addresses into links,
 * apply any extra link rules it is given, and cut long text at MaxLines until asked for more.
 * FormattedText should keep the user's markup but drop script elements, while still linking plain
 * addresses.
 */
using System.Text.RegularExpressions;
using Misadex.Web.Components.Controls;

namespace Misadex.Tests.Controls;

public sealed class TextTests : PageContext
{
    [Fact]
    public void Plain_text_finds_its_links_and_the_rules_given_it()
    {
        IRenderedComponent<PlainText> text = Render<PlainText>(parameters => parameters
            .Add(p => p.Text, "See https://example.org/a or mail pat@example.org about #42.")
            .Add(p => p.LinkRules, [new TextLinkRule(new Regex("#(\\d+)"), match => "/issues/" + match.Groups[1].Value)]));

        string[] hrefs = [.. text.FindAll("a").Select(link => link.GetAttribute("href")!)];

        // Links come out in the order they appear in the text. A mail address is expected to get
        // the mailto: scheme.
        Assert.Equal(["https://example.org/a", "mailto:pat@example.org", "/issues/42"], hrefs);
        Assert.Contains("See ", text.Markup);
    }

    [Fact]
    public void A_long_text_shows_its_first_lines_until_all_are_asked_for()
    {
        // Four lines with MaxLines 2: the fourth line is absent from the markup until the button
        // asks for the whole text.
        IRenderedComponent<PlainText> text = Render<PlainText>(parameters => parameters
            .Add(p => p.Text, "one\ntwo\nthree\nfour")
            .Add(p => p.MaxLines, 2));

        Assert.DoesNotContain("four", text.Markup);
        text.Find("button").Click();
        Assert.Contains("four", text.Markup);
    }

    [Fact]
    public void Formatted_text_shows_the_users_markup_without_its_scripts_and_links_its_addresses()
    {
        IRenderedComponent<FormattedText> text = Render<FormattedText>(parameters => parameters
            .Add(p => p.Html, "<p><strong>Due</strong> see https://example.org<script>alert(1)</script></p>"));

        Assert.Equal("Due", text.Find(".formatted-text strong").TextContent);
        // The strong element survives, while the script element is removed from the output.
        Assert.Empty(text.FindAll("script"));
        Assert.Equal("https://example.org", text.Find("a").GetAttribute("href"));
    }
}
