using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Shell;

/// <summary>
/// Who is signed in, for the chrome to say: a small leading picture where there is one, otherwise
/// their initials.
/// </summary>
public sealed class SignedInPerson : ComponentBase
{
    /// <summary>Who is signed in.</summary>
    [Parameter]
    public string? Name { get; set; }

    /// <summary>
    /// The link to a picture of them, where they have one.
    /// </summary>
    /// <remarks>
    /// Null to draw their initials.
    /// </remarks>
    [Parameter]
    public string? Picture { get; set; }

    /// <summary>
    /// Takes the first letter of the first and last words that begin with a letter, upper-cased:
    /// "ada de la cruz" gives "AC", "  7 ada " gives "A", and an empty or letterless name gives
    /// nothing.
    /// </summary>
    private string Initials
    {
        get
        {
            // RemoveEmptyEntries with TrimEntries leaves no empty word, so word[0] always exists.
            List<char> words = [..(Name ?? string.Empty)
                .Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Where(word => char.IsLetter(word[0]))
                .Select(word => char.ToUpperInvariant(word[0]))];

            return words.Count switch
            {
                0 => string.Empty,
                1 => words[0].ToString(),
                _ => $"{words[0]}{words[^1]}"
            };
        }
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Nothing at all is drawn for a null or blank name, so the badge vanishes rather than
        // showing an empty frame.
        if (!string.IsNullOrWhiteSpace(Name))
        {
            __builder.OpenElement(0, "span");
            __builder.AddAttribute(1, "class", "signed-in-person");
            if (!string.IsNullOrWhiteSpace(Picture))
            {
                __builder.OpenElement(2, "img");
                __builder.AddAttribute(3, "class", "signed-in-person__picture");
                __builder.AddAttribute(4, "src", Picture);
                // The empty alt marks the picture as decorative, since the name follows it as
                // text.
                __builder.AddAttribute(5, "alt");
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(6, "span");
                __builder.AddAttribute(7, "class", "signed-in-person__initials");
                // The initials repeat the name beside them, so they are hidden from screen
                // readers.
                __builder.AddAttribute(8, "aria-hidden", "true");
                __builder.AddContent(9, Initials);
                __builder.CloseElement();
            }
            __builder.OpenElement(10, "span");
            __builder.AddAttribute(11, "class", "signed-in-person__name");
            __builder.AddContent(12, Name);
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
