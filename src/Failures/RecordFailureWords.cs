using Misadex.Application.Failures;
using Misadex.Application.Results;
using Misadex.Web.Components.Localization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Failures;

/// <summary>Puts words to the two ways a record can be changed meanwhile, in the language of the components' localizer. Where no localizer is available, there is no text.</summary>
internal sealed class RecordFailureWords(System.IServiceProvider services) : IFailureTextFallback
{
    public string? TextFor(ResultError error)
    {
        ArgumentNullException.ThrowIfNull(error);

        // Unknown codes map to null, which is later turned into no text so another fallback can
        // answer.
        string name = error.Code switch
        {
            "Record.ChangedMeanwhile" => "Record.ChangedMeanwhile",
            "Record.DeletedMeanwhile" => "Record.DeletedMeanwhile",
            _ => null!,
        };

        // The localizer is looked up on each call, so a missing registration only gives null
        // instead of failing at construction.
        if (name is null || services.GetService<IStringLocalizer<ComponentText>>() is not { } localizer)
        {
            return null;
        }

        // Only a non-empty string changedBy is used; any other value type falls back to the plain
        // text.
        string? changedBy = error.Arguments?.TryGetValue("changedBy", out object? value) == true ? value as string : null;

        // The "By" variant of the key takes the name as its argument, for example
        // "Record.ChangedMeanwhileBy".
        return changedBy is not null && changedBy.Length > 0
            ? localizer[name + "By", changedBy]
            : localizer[name];
    }
}
