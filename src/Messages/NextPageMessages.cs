/*
 * Extension methods that validate a toast or a failure text at once and queue it through
 * MessageCookie.Add, so bad input throws in the request that asks for it.
 */
using System;
using Microsoft.AspNetCore.Http;

namespace Misadex.Web.Components.Messages;

// Messages shown on the page after a redirect.
public static class NextPageMessages
{
  public static void ShowToastOnNextPage(this HttpContext context, ToastKind kind, string message, TimeSpan? timeout = null)
  {
    ArgumentNullException.ThrowIfNull(context);
    // Without a timeout, a toast gets its kind's default.
    var toast = new Toast(kind, message, timeout ?? Toast.DefaultTimeoutFor(kind));
    ToastService.Check(toast);
    MessageCookie.Add(context, CarriedMessage.For(toast));
  }

  public static void ShowFailureOnNextPage(this HttpContext context, string message)
  {
    ArgumentNullException.ThrowIfNull(context);
    ArgumentException.ThrowIfNullOrWhiteSpace(message);
    MessageCookie.Add(context, CarriedMessage.Failure(message));
  }
}
