using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Misadex.Application.People;

namespace Misadex.Application.TrashCan;

/// <summary>Registers the trash can.</summary>
public static class TrashCanServices
{
    /// <summary>Each member of this block is an extension method on the IServiceCollection named here.</summary>
    extension(IServiceCollection services)
    {
        /// <summary>
        /// Registers the trash can: its entries, kept in memory; the call a host's delete makes to put a record in
        /// (<see cref="PutInTrashCan.PutInTrashCan"/>); and the use cases that list, read, restore and purge its entries,
        /// which write the audit trail. The host registers an <see cref="Security.ICurrentUser"/>, a
        /// <see cref="TimeProvider"/>, and the restore of each kind it deletes (<see cref="AddTrashCanRestore{TRestore}"/>).
        /// </summary>
        public IServiceCollection AddTrashCan()
        {
            ArgumentNullException.ThrowIfNull(services);
            services.AddAudit();
            services.TryAddSingleton<TrashCanRecords>();
            services.TryAddScoped<TrashCanRestores>();
            services.TryAddScoped<PutInTrashCan.PutInTrashCan>();
            services.TryAddScoped<ListTrashCan.ListTrashCan>();
            services.TryAddScoped<ReadTrashCanEntry.ReadTrashCanEntry>();
            services.TryAddScoped<RestoreFromTrashCan.RestoreFromTrashCan>();
            services.TryAddScoped<PurgeFromTrashCan.PurgeFromTrashCan>();
            return services;
        }

        /// <summary>Registers <typeparamref name="TRestore"/> as the restore of the kind it names, scoped.</summary>
        public IServiceCollection AddTrashCanRestore<TRestore>()
            where TRestore : class, ITrashCanRestore
        {
            ArgumentNullException.ThrowIfNull(services);
            services.TryAddEnumerable(ServiceDescriptor.Scoped<ITrashCanRestore, TRestore>());
            return services;
        }
    }
}
