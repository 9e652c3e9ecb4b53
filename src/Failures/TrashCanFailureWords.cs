using Misadex.Application.Failures;
using Misadex.Application.Results;
using Misadex.Web.Components.Localization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Failures;

/// <summary>Puts words to the ways the trash can fails, in the language of the components' localizer.</summary>
/// <remarks>Where an argument is missing, an empty text takes its place. Codes not handled here, or a missing localizer, give no text.</remarks>
internal sealed class TrashCanFailureWords(System.IServiceProvider services) : IFailureTextFallback
{
    public string? TextFor(ResultError error)
    {
        ArgumentNullException.ThrowIfNull(error);

        string name = error.Code switch
        {
            "TrashCan.EntryGone" => "TrashCan.Failure.EntryGone",
            "TrashCan.IdTaken" => "TrashCan.Failure.IdTaken",
            "TrashCan.Unreadable" => "TrashCan.Failure.Unreadable",
            "TrashCan.KindNotRegistered" => "TrashCan.Failure.KindNotRegistered",
            "TrashCan.NotRestorable" => "TrashCan.Failure.NotRestorable",
            _ => null!,
        };

        if (name is null || services.GetService<IStringLocalizer<ComponentText>>() is not { } localizer)
        {
            return null;
        }

        // Both kind and id are always passed, in that order, whatever the code; a text that does
        // not use them ignores them.
        return localizer[name, Argument(error, "kind"), Argument(error, "id")];
    }

    private static object Argument(ResultError error, string name) =>
        error.Arguments?.TryGetValue(name, out object? value) == true && value is not null ? value : "";
}
