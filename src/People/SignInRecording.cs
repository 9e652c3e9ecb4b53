using System.Security.Claims;
using Misadex.Application.People;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Misadex.Web.Components.People;

/// <summary>Records the people who sign in here: a thin adapter from the request pipeline to <see cref="SignInRecorder"/>.</summary>
public static class SignInRecording
{
    /// <summary>Places the recording in the pipeline: every request of a signed-in person tells the recorder that the person was seen.</summary>
    public static IApplicationBuilder UseSignInRecording(this IApplicationBuilder app)
    {
        ArgumentNullException.ThrowIfNull(app);

        // Every request passes through this; anonymous requests skip the recorder and go straight
        // on, so only authenticated principals are ever recorded.
        return app.Use(async (context, next) =>
        {
            if (context.User.Identity?.IsAuthenticated is true)
            {
                // Awaited before the rest of the pipeline, so a failing recorder fails the
                // request, and an aborted request cancels the recording.
                await context.RequestServices.GetRequiredService<SignInRecorder>().SeenAsync(context.User, context.RequestAborted);
            }

            await next(context);
        });
    }

    /// <summary>Records that the given person has just signed in on this request.</summary>
    public static Task RecordSignInAsync(this HttpContext context, ClaimsPrincipal principal)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(principal);

        // Resolved per call from the request's own services, so the recorder shares the request's
        // scope.
        return context.RequestServices.GetRequiredService<SignInRecorder>().SignedInAsync(principal, context.RequestAborted);
    }
}
