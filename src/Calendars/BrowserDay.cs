/*
 * Asks the browser for its local date through a script module and parses the reply as a DateOnly.
 * The public overload imports the module, hands the module reference to the internal overload, and
 * disposes that reference even when the call throws.
 */
using Microsoft.JSInterop;

namespace Misadex.Web.Components.Calendars;

// Today's date as the browser sees it, or null when the answer cannot be read.
public static class BrowserDay
{
    internal const string Module = "./_content/Misadex.Web.Components/misadex.js";

    public static async ValueTask<DateOnly?> TodayAsync(
        IJSRuntime javaScript, CancellationToken cancellation = default)
    {
        ArgumentNullException.ThrowIfNull(javaScript);

        var script = await javaScript.InvokeAsync<IJSObjectReference>(
            "import", cancellation, [Module]);

        try
        {
            return await TodayAsync(script, cancellation);
        }
        finally
        {
            await script.DisposeAsync();
        }
    }

    internal static async ValueTask<DateOnly?> TodayAsync(
        IJSObjectReference script, CancellationToken cancellation = default)
    {
        var day = await script.InvokeAsync<string?>("browserToday", cancellation);

        // A reply that is not exactly yyyy-MM-dd, including a null reply, yields null instead of
        // an exception.
        return DateOnly.TryParseExact(day, "yyyy-MM-dd",
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var date) ? date : null;
    }
}
