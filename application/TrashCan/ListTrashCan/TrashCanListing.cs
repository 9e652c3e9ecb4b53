namespace Misadex.Application.TrashCan.ListTrashCan;

/// <summary>One line of the trash can's list.</summary>
/// <param name="Entry">The entry listed.</param>
public sealed record TrashCanListing(TrashCanEntry Entry);
