using Misadex.Web.Components;

namespace Misadex.Tests.People;

/// <summary>
/// A page that the bootstrap person "owner" has open, with the application layer joined to its services as a host joins
/// it (<see cref="SignedInPeople"/>), and the dialogues and messages that a host adds.
/// </summary>
public abstract class OwnersPage : PageContext
{
    protected OwnersPage() : this(null)
    {
    }

    // The people are made where the page's services are added, before it is drawn.
    private OwnersPage(SignedInPeople? people) : base(services =>
    {
        services.AddDialogues().AddMessages();
        people = new SignedInPeople(services);
    })
    {
        People = people!;
        People.As("owner", Services);
    }

    /// <summary>Everybody who signs in, "owner" first.</summary>
    protected SignedInPeople People { get; }
}
