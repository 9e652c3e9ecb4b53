using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Shell;

/// <summary>
/// A small piece of script set before the stylesheets, so that the page is not drawn in one
/// colour scheme and then repainted in another.
/// </summary>
/// <remarks>
/// The cookie holds the reader's own choice of colour mode. Where that is neither light nor dark,
/// the theme follows the operating system.
/// </remarks>
public class ColourModeResolver : ComponentBase
{
    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // This must run before the stylesheets and before first paint; moving it later shows the
        // page in one scheme and then repaints it.
        __builder.OpenElement(0, "script");
        __builder.AddMarkupContent(1, "\n    (function () {\n        var root = document.documentElement;\n        var query = window.matchMedia('(prefers-color-scheme: dark)');\n\n        function preference() {\n            var written = document.cookie.split(';');\n            for (var i = 0; i < written.length; i++) {\n                var pair = written[i].split('=');\n                if (pair[0].trim() === '");
        // The cookie name goes in through AddContent, so it is encoded as text and must match the
        // name the cookie is written under.
        __builder.AddContent(2, ColourModeCookie.Name);
        // Any cookie value other than 'light' or 'dark', or no cookie at all, follows the system
        // setting, and the change listener keeps the page in step when that setting changes.
        __builder.AddMarkupContent(3, "') {\n                    return pair[1];\n                }\n            }\n            return 'system';\n        }\n\n        function apply() {\n            var chosen = preference();\n            var mode = chosen === 'light' || chosen === 'dark'\n                ? chosen\n                : (query.matches ? 'dark' : 'light');\n\n            root.setAttribute('data-bs-theme', mode);\n        }\n\n        apply();\n        query.addEventListener('change', apply);\n    })();\n");
        __builder.CloseElement();
    }
}
