using Misadex.Application.Failures;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Misadex.Application;

/// <summary>Registers the application layer's services.</summary>
public static class DependencyInjection
{
    /// <summary>Each member of this block is an extension method on the IServiceCollection named here.</summary>
    extension(IServiceCollection services)
    {
        /// <summary>
        /// Registers <typeparamref name="T"/> as one more source of failure words, asked after those registered before it, and
        /// the <see cref="IFailureText"/> that asks them.
        /// </summary>
        public IServiceCollection AddFailureTextFallback<T>()
            where T : class, IFailureTextFallback
        {
            ArgumentNullException.ThrowIfNull(services);
            // TryAddEnumerable registers each fallback once, however often this runs, and keeps the order of the first calls.
            services.TryAddEnumerable(ServiceDescriptor.Scoped<IFailureTextFallback, T>());
            // An IFailureText registered earlier is kept.
            services.TryAddScoped<IFailureText, FailureText>();
            return services;
        }
    }
}
