/*
 * FormattedTextSanitiser cleans formatted text. The showing options change the result: a link
 * finder turns matching text into anchors with a new-tab mark, and colour styles survive only when
 * asked for. The rules cap the size of embedded pictures.
 */
using Misadex.Application.FormattedText;

namespace Misadex.Tests.Application;

public sealed class FormattedTextTests
{
    [Fact]
    public void Shown_text_gains_its_found_links_marked_for_a_new_tab_and_loses_its_colours_unless_asked()
    {
        var showing = new FormattedTextShowing
        {
            Links = text => text.IndexOf("#12", StringComparison.Ordinal) is var at and >= 0 ? [new TextLink(at, 3, "https://example.org/12", "issue 12", true)] : [],
            NewTabMark = new NewTabMark("glyph", "unseen", "opens in a new tab"),
        };

        // Without ColoursAsProperties the style attribute is dropped.
        string shown = FormattedTextSanitiser.Default.SanitiseForShowing("""<p style="color: #c00000">See #12.</p>""", showing);

        // The anchor opens in a new tab with noopener and noreferrer, and carries the mark twice:
        // an icon hidden from screen readers and hidden text with the label in brackets.
        Assert.Equal("""<p>See <a href="https://example.org/12" target="_blank" rel="noopener noreferrer">issue 12<i class="glyph" aria-hidden="true"></i><span class="unseen"> (opens in a new tab)</span></a>.</p>""", shown);
        Assert.Contains("color", FormattedTextSanitiser.Default.SanitiseForShowing("""<p style="color: #c00000">See</p>""", new FormattedTextShowing { ColoursAsProperties = true }));
    }

    [Fact]
    public void A_picture_past_the_rules_size_is_left_out()
    {
        // Three bytes at most for an embedded picture.
        var sanitiser = new FormattedTextSanitiser(new FormattedTextRules { MaxImageBytes = 3 });

        // Four base64 characters carry three bytes, within the limit.
        Assert.Equal("""<img src="data:image/png;base64,AAAA">""", sanitiser.Sanitise("""<img src="data:image/png;base64,AAAA">"""));
        // Eight characters carry six bytes, so the whole element is removed.
        Assert.Equal("", sanitiser.Sanitise("""<img src="data:image/png;base64,AAAAAAAA">"""));
    }
}
