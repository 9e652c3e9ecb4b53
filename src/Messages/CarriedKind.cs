namespace Misadex.Web.Components.Messages;

/// <summary>What a <see cref="CarriedMessage"/> says: a toast's kind, or a failure.</summary>
internal enum CarriedKind
{
    Success,
    Notice,
    Attention,
    Warning,
    Failure,
}
