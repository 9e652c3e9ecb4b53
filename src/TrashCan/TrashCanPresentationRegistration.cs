using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
namespace Misadex.Web.Components.TrashCan;

public static class TrashCanPresentationRegistration
{
	/// <summary>
	/// Registers a <see cref="TrashCanPresentation"/> as the presentation, scoped: removes every one registered before it.
	/// </summary>
	public static IServiceCollection AddTrashCanPresentation<TPresentation>(this IServiceCollection services) where TPresentation : TrashCanPresentation
	{
		ArgumentNullException.ThrowIfNull(services);
		// RemoveAll runs first so that the last call wins: a presentation added earlier, of any
		// lifetime, cannot be resolved in its place.
		services.RemoveAll<TrashCanPresentation>();
		services.AddScoped<TrashCanPresentation, TPresentation>();
		return services;
	}
}
