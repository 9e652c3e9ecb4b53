// STAND-IN: this file stands in for a real identity provider (an OpenID Connect or SAML sign-in, say), which cannot be
// had here. In its place a person signs in by typing a name, with no password: the name is the account, and a cookie
// carries it from then on. It checks nothing, so it is for development only.
using System.Net;
using System.Security.Claims;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Misadex.Web.Components.People;

namespace Misadex.Stubs;

/// <summary>The development sign-in: a person signs in by name, and a cookie says who they are.</summary>
public static class DevelopmentSignIn
{
    /// <summary>The page where a person signs in, or signs in as someone else.</summary>
    public const string SignInPath = "/sign-in";

    extension(IServiceCollection services)
    {
        /// <summary>Registers the cookie that carries the signed-in person, and sends a person who is not signed in, or who
        /// may not open a page, to <see cref="SignInPath"/>.</summary>
        public IServiceCollection AddDevelopmentSignIn()
        {
            services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
                .AddCookie(options =>
                {
                    options.LoginPath = SignInPath;
                    options.AccessDeniedPath = SignInPath;
                });
            return services;
        }
    }

    extension(IEndpointRouteBuilder endpoints)
    {
        /// <summary>Maps the sign-in page and the sign-in itself.</summary>
        public IEndpointRouteBuilder MapDevelopmentSignIn()
        {
            endpoints.MapGet(SignInPath, (string? returnUrl, HttpContext context, IAntiforgery antiforgery) =>
            {
                AntiforgeryTokenSet token = antiforgery.GetAndStoreTokens(context);
                string signedInAs = context.User.Identity?.IsAuthenticated == true
                    ? $"<p>Signed in as {Encoded(context.User.Identity.Name)}. Sign in as someone else:</p>"
                    : string.Empty;
                return Results.Content($"""
                    <!DOCTYPE html>
                    <html lang="en"><head><meta charset="utf-8"><title>Development sign-in</title><link rel="icon" href="data:,"></head>
                    <body>
                    <h1>Development sign-in</h1>
                    {signedInAs}
                    <form method="post" action="{SignInPath}">
                    <input type="hidden" name="{token.FormFieldName}" value="{Encoded(token.RequestToken)}">
                    <input type="hidden" name="returnUrl" value="{Encoded(Local(returnUrl))}">
                    <label>Your name <input name="name" required autofocus></label>
                    <button type="submit">Sign in</button>
                    </form>
                    </body></html>
                    """, "text/html");
            });

            endpoints.MapPost(SignInPath, async ([FromForm] string name, [FromForm] string? returnUrl, HttpContext context) =>
            {
                if (string.IsNullOrWhiteSpace(name))
                {
                    return Results.LocalRedirect(SignInPath);
                }

                // The account is the name, in lower case, so that typing it again finds the same person.
                string shown = name.Trim();
                ClaimsPrincipal principal = new(new ClaimsIdentity(
                    [
                        new Claim(ClaimTypes.NameIdentifier, shown.ToLowerInvariant()),
                        new Claim(ClaimTypes.Name, shown),
                    ],
                    CookieAuthenticationDefaults.AuthenticationScheme));
                await context.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, principal);
                await context.RecordSignInAsync(principal);
                return Results.LocalRedirect(Local(returnUrl));
            });


            return endpoints;
        }
    }

    private static string Encoded(string? text) => WebUtility.HtmlEncode(text ?? string.Empty);

    /// <summary>Only an address within this application is returned to.</summary>
    private static string Local(string? returnUrl) =>
        !string.IsNullOrEmpty(returnUrl) && returnUrl.StartsWith('/') && !returnUrl.StartsWith("//") && !returnUrl.StartsWith("/\\")
            ? returnUrl
            : "/";
}
