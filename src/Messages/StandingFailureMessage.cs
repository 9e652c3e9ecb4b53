namespace Misadex.Web.Components.Messages;

/// <summary>A failure that has no result to carry it: the page's own, kept until the reader closes it.</summary>
internal sealed record StandingFailureMessage(int Id, string Message);
