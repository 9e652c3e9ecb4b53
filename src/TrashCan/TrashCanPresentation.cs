using Misadex.Application.TrashCan;
namespace Misadex.Web.Components.TrashCan;

/// <summary>
/// The presentation the trash can's surfaces use for their wording: the local name for a kind and a member, and where a record
/// was deleted. The defaults are the names as given and no address; a host replaces it with its own through
/// <see cref="TrashCanPresentationRegistration.AddTrashCanPresentation{TPresentation}"/>.
/// </summary>
public class TrashCanPresentation
{
	/// <summary>The local name for a kind; by default the kind itself.</summary>
	public virtual string KindName(string kind) => kind;

	/// <summary>The local name for a member of <paramref name="kind"/>, or none where the member is not shown; by default the
	/// member itself.</summary>
	public virtual string? FieldName(string kind, string member) => member;

	/// <summary>Where a record was deleted, or no address.</summary>
	public virtual string? AddressOf(TrashCanReference record) => null;
}
