using System.Text.Json.Serialization;

namespace Misadex.Web.Components.Messages;

/// <summary>A message carried from the page that produced it to the page it navigates to.</summary>
/// <remarks>
/// It rides the request itself, in a cookie of its own, so the page that is answered next can show what the previous one produced.
/// </remarks>
internal sealed record CarriedMessage(CarriedKind Kind, string? Text, long? Milliseconds)
{
    /// <summary>What it is saying.</summary>
    [JsonPropertyName("k")]
    public CarriedKind Kind { get; init; } = Kind;

    /// <summary>The words to show.</summary>
    [JsonPropertyName("t")]
    public string? Text { get; init; } = Text;

    /// <summary>How long it stays, counted from now: absent for a failure, and -1 where it lasts until it is removed.</summary>
    [JsonPropertyName("ms")]
    public long? Milliseconds { get; init; } = Milliseconds;

    /// <summary>
    /// Any other toast kind is carried as Attention. An infinite timeout casts to -1 milliseconds,
    /// which is the lasting value.
    /// </summary>
    public static CarriedMessage For(Toast toast)
        => new(
            toast.Kind switch
            {
                ToastKind.Success => CarriedKind.Success,
                ToastKind.Notice => CarriedKind.Notice,
                ToastKind.Warning => CarriedKind.Warning,
                _ => CarriedKind.Attention,
            },
            toast.Message,
            (long)toast.Timeout.TotalMilliseconds);

    /// <summary>A failure to show on the next page.</summary>
    public static CarriedMessage Failure(string text)
        => new(CarriedKind.Failure, text, null);

    /// <summary>Whether it is a failure.</summary>
    public bool IsFailure => Kind == CarriedKind.Failure;

    /// <summary>As a toast, lasting as long as it was carried to last.</summary>
    public Toast AsToast()
        => new(
            Kind switch
            {
                CarriedKind.Success => ToastKind.Success,
                CarriedKind.Notice => ToastKind.Notice,
                CarriedKind.Warning => ToastKind.Warning,
                _ => ToastKind.Attention,
            },
            Text,
            Milliseconds is { } timeout and >= 0 ? TimeSpan.FromMilliseconds(timeout) : Timeout.InfiniteTimeSpan);

    /// <summary>Whether what the cookie carried is as the server wrote it, since anyone can write the cookie.</summary>
    public bool IsWellFormed
        => Enum.IsDefined(Kind)
           && !string.IsNullOrWhiteSpace(Text)
           && Text.Length <= MessageCookie.MaximumLength
           && (IsFailure
               ? Milliseconds is null
               : Milliseconds is > 0 or -1);
}
