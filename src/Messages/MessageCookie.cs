/*
 * Carries messages across a redirect in one data-protected cookie. Add queues messages in
 * per-request state kept in HttpContext.Items and registers one OnStarting callback, so Write runs
 * once when the response starts. Write merges any messages still in the incoming cookie, unless
 * Take consumed them, with the queued ones. Take reads the incoming cookie at most once per
 * request and deletes it unless messages were added. Read unprotects, parses and checks count,
 * form and age, and treats any such failure as no messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Misadex.Web.Components.Messages;

// Messages carried across a redirect to the next page in a protected, short-lived cookie.
internal static class MessageCookie
{
  public const string Name = "misadex-messages";
  public const int MaximumLength = 500;
  public const int MaximumCount = 5;
  /// <summary>
  /// Bounds the protected string, not the message count; Write drops messages until the value fits
  /// under it.
  /// </summary>
  public const int MaximumValueLength = 3800;
  private const string Purpose = "Misadex.Web.Components.Messages.NextPage.v1";
  public static readonly TimeSpan Lifetime = TimeSpan.FromMinutes(2);
  /// <summary>
  /// A private object key, so no string key in Items can collide with this request's state.
  /// </summary>
  private static readonly object StateKey = new();
  private static readonly JsonSerializerOptions Json = new() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };

  // Queues a message for the next page; the cookie is written once, when the response starts.
  public static void Add(HttpContext context, CarriedMessage message)
  {
    if (message.Text.Length > MaximumLength) throw new ArgumentOutOfRangeException(
      nameof(message), message.Text.Length,
      $"A message carried to the next page is at most {MaximumLength} characters.");
    if (context.Response.HasStarted) throw new InvalidOperationException(
      "A message for the next page is asked for before the response starts — before the redirect is returned.");
    var state = StateOf(context);
    state.Added.Add(message);
    // Only the first Add registers the callback; later Adds still reach Write because it reads the
    // same Added list when the response starts.
    if (state.Writing) return;
    state.Writing = true;
    context.Response.OnStarting(() =>
    {
      Write(context, state);
      return Task.CompletedTask;
    });
  }

  // Takes the carried messages once per request and removes the cookie unless this request adds messages of its own.
  public static IReadOnlyList<CarriedMessage> Take(HttpContext context)
  {
    var state = StateOf(context);
    // Empty on a second call, once the response has started (when the cookie can no longer be
    // deleted), or when no cookie came in.
    if (state.Taken || context.Response.HasStarted || !context.Request.Cookies.ContainsKey(Name))
      return Array.Empty<CarriedMessage>();
    state.Taken = true;
    var taken = Read(context);
    // When this request added messages, Write replaces the cookie anyway, so deleting it here is
    // skipped.
    if (state.Added.Count == 0) context.Response.Cookies.Delete(Name, Options(context));
    return taken;
  }

  // A cookie that cannot be unprotected or parsed, carries malformed messages, or is older than its lifetime is read as empty.
  internal static IReadOnlyList<CarriedMessage> Read(HttpContext context)
  {
    if (!context.Request.Cookies.TryGetValue(Name, out var protectedMessage) || String.IsNullOrEmpty(protectedMessage))
      return Array.Empty<CarriedMessage>();
    try
    {
      var payload = JsonSerializer.Deserialize<Payload>(Protector(context).Unprotect(protectedMessage), Json);
      var messages = payload?.Messages;
      if (messages is null || messages.Count is < 1 or > MaximumCount || !messages.All(static message => message is { IsWellFormed: true }))
        return Array.Empty<CarriedMessage>();
      var written = DateTimeOffset.FromUnixTimeSeconds(payload!.Written);
      var now = Clock(context).GetUtcNow();
      // Allows one minute of clock skew into the future; a cookie written three minutes ago
      // exceeds the two-minute lifetime and yields an empty list.
      return written <= now.AddMinutes(1) && now - written <= Lifetime ? messages : new List<CarriedMessage>();
    }
    catch (Exception exception) when (exception is CryptographicException or JsonException or FormatException or ArgumentException)
    {
      return Array.Empty<CarriedMessage>();
    }
  }

  // Writes the carried and added messages; while they do not fit, non-failures are dropped first, oldest first.
  private static void Write(HttpContext context, RequestState state)
  {
    // After Take, the incoming messages are not carried again; otherwise they stay ahead of the
    // new ones in order.
    IReadOnlyList<CarriedMessage> carried = state.Taken ? Array.Empty<CarriedMessage>() : Read(context);
    var added = state.Added;
    var messages = new List<CarriedMessage>(carried.Count + added.Count);
    // SetCount sizes the list so the span slots can be filled directly, carried messages first,
    // then added ones.
    CollectionsMarshal.SetCount(messages, carried.Count + added.Count);
    var span = CollectionsMarshal.AsSpan(messages);
    var copied = 0;
    foreach (var message in carried) span[copied++] = message;
    var additions = CollectionsMarshal.AsSpan(added);
    additions.CopyTo(span.Slice(copied, additions.Length));
    copied += additions.Length;
    var remaining = messages;
    // One timestamp serves every attempt of the loop below.
    var written = Clock(context).GetUtcNow().ToUnixTimeSeconds();
    while (true)
    {
      if (remaining.Count == 0)
      {
        context.Response.Cookies.Delete(Name, Options(context));
        return;
      }
      // Above MaximumCount, serializing is skipped and a message is dropped straight away.
      if (remaining.Count <= MaximumCount)
      {
        var protectedMessage = Protector(context).Protect(JsonSerializer.Serialize(new Payload(written, remaining), Json));
        if (protectedMessage.Length <= MaximumValueLength)
        {
          var options = Options(context);
          options.MaxAge = Lifetime;
          context.Response.Cookies.Append(Name, protectedMessage, options);
          return;
        }
      }
      // Each pass removes exactly one message, so the loop ends with a fitting cookie or an empty
      // list. With failures at positions 0 and 3 of seven, positions 1, 2, 4… go first; with only
      // failures left, the oldest goes.
      var drop = remaining.FindIndex(static message => !message.IsFailure);
      remaining.RemoveAt(drop >= 0 ? drop : 0);
    }
  }

  /// <summary>
  /// Delete and Append share these options, so the path and flags match the cookie being replaced.
  /// </summary>
  private static CookieOptions Options(HttpContext context) => new()
  {
    HttpOnly = true,
    IsEssential = true,
    SameSite = SameSiteMode.Lax,
    Secure = context.Request.IsHttps,
    Path = context.Request.PathBase.HasValue ? context.Request.PathBase.Value : "/"
  };
  private static IDataProtector Protector(HttpContext context) =>
    context.RequestServices.GetRequiredService<IDataProtectionProvider>().CreateProtector(Purpose);

  /// <summary>
  /// Falls back to the system clock when no TimeProvider is registered.
  /// </summary>
  private static TimeProvider Clock(HttpContext context) => context.RequestServices.GetService<TimeProvider>() ?? TimeProvider.System;

  private static RequestState StateOf(HttpContext context) =>
    context.Items.TryGetValue(StateKey, out var state) && state is RequestState existing ? existing : (RequestState)(context.Items[StateKey] = new RequestState());

  private sealed class RequestState
  {
    public List<CarriedMessage> Added { get; } = new();
    public bool Taken { get; set; }
    public bool Writing { get; set; }
  }

  // Short names keep the protected value small.
  private sealed record Payload([property: JsonPropertyName("w")] long Written, [property: JsonPropertyName("m")] List<CarriedMessage> Messages);
}
