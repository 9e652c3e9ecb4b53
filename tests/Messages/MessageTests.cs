/*
 * Drives MessageHost against the services AddMessages registers, with a FakeTimeProvider as the
 * TimeProvider, so a toast's timeout runs only when the test advances time. Toasts and failures
 * are shown through their services on an interactive renderer; a carried message instead goes
 * through a cookie. ShowToastOnNextPage writes it when the first response starts, StartingResponse
 * runs those starting callbacks and returns the Set-Cookie header, and a second request carrying
 * that cookie has the host show the toast and expire the cookie.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Time.Testing;
using Misadex.Web.Components;
using Misadex.Web.Components.Messages;

namespace Misadex.Tests.Messages;

public sealed class MessageTests : BunitContext
{
    private readonly FakeTimeProvider time = new();

    public MessageTests()
    {
        Services.AddLocalization();
        // Registered before the messages so that their timers read this clock.
        Services.AddSingleton<TimeProvider>(time);
        Services.AddMessages();
    }

    [Fact]
    public void A_toast_shows_in_its_kind_until_it_is_dismissed()
    {
        SetRendererInfo(new RendererInfo("Server", isInteractive: true));
        IRenderedComponent<MessageHost> host = Render<MessageHost>();

        Services.GetRequiredService<ToastService>().Show(ToastKind.Success, "Pat Doe is saved.");
        host.WaitForAssertion(() => Assert.Contains("Pat Doe is saved.", host.Find(".misadex-toast--success").TextContent));
        // Dismissing removes the toast at once, with no waiting for the renderer.
        host.Find(".misadex-toast__dismiss").Click();

        Assert.Empty(host.FindAll(".misadex-toast"));
    }

    [Fact]
    public void A_toast_held_by_pointer_and_focus_stays_until_both_let_go()
    {
        SetRendererInfo(new RendererInfo("Server", isInteractive: true));
        IRenderedComponent<MessageHost> host = Render<MessageHost>();
        Services.GetRequiredService<ToastService>().Show(ToastKind.Notice, "Copied.");
        host.WaitForElement(".misadex-toast");

        host.Find(".misadex-toast").MouseEnter();
        host.Find(".misadex-toast").FocusIn();
        // The pointer leaves but focus still holds the toast, so a whole minute passing leaves it
        // in place.
        host.Find(".misadex-toast").MouseLeave();
        time.Advance(TimeSpan.FromMinutes(1));
        Assert.Single(host.FindAll(".misadex-toast"));

        host.Find(".misadex-toast").FocusOut();
        // With focus gone too, one default timeout is enough for the toast to leave; removal
        // follows the timer, hence the wait.
        time.Advance(Toast.DefaultTimeout);
        host.WaitForAssertion(() => Assert.Empty(host.FindAll(".misadex-toast")));
    }

    [Fact]
    public void A_failure_stands_until_it_is_dismissed()
    {
        SetRendererInfo(new RendererInfo("Server", isInteractive: true));
        IRenderedComponent<MessageHost> host = Render<MessageHost>();

        Services.GetRequiredService<FailureMessageService>().Show("The list could not be read.");
        host.WaitForAssertion(() => Assert.Contains("The list could not be read.", host.Find(".misadex-failure-message").TextContent));
        host.Find(".misadex-message__dismiss").Click();

        Assert.Empty(host.FindAll(".misadex-failure-message"));
    }

    [Fact]
    public void A_carried_message_shows_on_the_next_page_and_no_further()
    {
        // A non-interactive renderer, as for a page answered statically, where the message must
        // come from the request's cookie.
        SetRendererInfo(new RendererInfo("Static", isInteractive: false));
        HttpContext saving = Request(cookie: null);
        saving.ShowToastOnNextPage(ToastKind.Success, "Pat Doe is saved.");
        // Starting the response runs the callback that writes the cookie and yields the Set-Cookie
        // text for the next request.
        string carried = ((StartingResponse)saving.Features.Get<IHttpResponseFeature>()!).Start();

        HttpContext next = Request(carried);
        // The next request is made current, so what reads the request during rendering sees the
        // carried cookie.
        Services.GetRequiredService<IHttpContextAccessor>().HttpContext = next;
        IRenderedComponent<MessageHost> host = Render<MessageHost>();
        string answered = ((StartingResponse)next.Features.Get<IHttpResponseFeature>()!).Start();

        Assert.Contains("Pat Doe is saved.", host.Find(".misadex-toast").TextContent);
        // The second response sets the cookie empty and expired at the epoch, so a browser drops
        // it and the toast shows on no later page.
        Assert.StartsWith("misadex-messages=;", answered);
        Assert.Contains("expires=Thu, 01 Jan 1970", answered);
    }

    private HttpContext Request(string? cookie)
    {
        // RequestServices is the test's provider, so the extensions called on this context resolve
        // the same message services.
        var context = new DefaultHttpContext { RequestServices = Services };
        context.Features.Set<IHttpResponseFeature>(new StartingResponse());
        if (cookie is not null)
        {
            // A Set-Cookie value is "name=value" followed by attributes after ';'; only the pair
            // before the first ';' is what a browser sends back.
            context.Request.Headers.Cookie = cookie.Split(';')[0];
        }
        return context;
    }

    /// <summary>A response that runs its OnStarting callbacks when the test starts it, and hands back the cookie it sets.</summary>
    private sealed class StartingResponse : HttpResponseFeature
    {
        /// <summary>
        /// Callbacks are kept with their state in the order they were registered and run in that
        /// order by Start.
        /// </summary>
        private readonly List<(Func<object, Task> Callback, object State)> starting = [];

        public override void OnStarting(Func<object, Task> callback, object state) => starting.Add((callback, state));

        public string Start()
        {
            foreach (var (callback, state) in starting)
            {
                // Run synchronously, one after another, so every header is set before it is read.
                callback(state).GetAwaiter().GetResult();
            }
            return Headers.SetCookie.ToString();
        }
    }
}
