using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Misadex.Application.Audit;
using Misadex.Application.GrantedAccess;
using Misadex.Application.GrantedAccess.ChangeAccess;
using Misadex.Application.GrantedAccess.ChangeGrantedAccessSettings;
using Misadex.Application.GrantedAccess.GrantAccess;
using Misadex.Application.GrantedAccess.ListGrantablePeople;
using Misadex.Application.GrantedAccess.ListGrantedAccess;
using Misadex.Application.GrantedAccess.ReadGrantedAccessSettings;
using Misadex.Application.GrantedAccess.RevokeAccess;
using Misadex.Application.People.ActivatePerson;
using Misadex.Application.People.ChangePreferences;
using Misadex.Application.People.DeactivatePerson;
using Misadex.Application.People.ListPeople;
using Misadex.Application.People.ReadPerson;
using Misadex.Application.Security;

namespace Misadex.Application.People;

/// <summary>Registers the people, their granted access and the audit trail.</summary>
public static class PeopleServices
{
    /// <summary>Each member of this block is an extension method on the IServiceCollection named here.</summary>
    extension(IServiceCollection services)
    {
        /// <summary>
        /// Registers the people who sign in (<see cref="SignInRecorder"/>), their preferences, the access granted to them with
        /// the <see cref="ICurrentUser"/> that holds its permissions, and the audit trail; their records are kept in memory.
        /// The host declares its areas as <see cref="GrantedAccessRegistration"/>s, and its bootstrap people in
        /// <paramref name="grantedAccess"/> (see <see cref="GrantedAccessOptions"/>). It registers an
        /// <see cref="ICurrentPrincipal"/> and a <see cref="TimeProvider"/>.
        /// </summary>
        public IServiceCollection AddPeople(IConfiguration grantedAccess)
        {
            ArgumentNullException.ThrowIfNull(services);
            services.AddAudit();
            services.Configure<GrantedAccessOptions>(grantedAccess);
            services.TryAddSingleton<GrantedAccessRecords>();
            services.TryAddSingleton<IPersonPreferencesStore>(provider => provider.GetRequiredService<PeopleRecords>());
            services.TryAddSingleton<PreferencesRegistration>();
            services.TryAddScoped<ICurrentUser, CurrentUser>();
            services.TryAddScoped<GrantingRules>();
            services.TryAddScoped<SignInRecorder>();
            services.TryAddScoped<ListPeople.ListPeople>();
            services.TryAddScoped<ReadPerson.ReadPerson>();
            services.TryAddScoped<DeactivatePerson.DeactivatePerson>();
            services.TryAddScoped<ActivatePerson.ActivatePerson>();
            services.TryAddScoped<ChangePreferences.ChangePreferences>();
            services.TryAddScoped<ListGrantedAccess>();
            services.TryAddScoped<ListGrantablePeople>();
            services.TryAddScoped<ChangeAccess>();
            services.TryAddScoped<GrantAccess>();
            services.TryAddScoped<RevokeAccess>();
            services.TryAddScoped<ReadGrantedAccessSettings>();
            services.TryAddScoped<ChangeGrantedAccessSettings>();
            return services;
        }

        /// <summary>
        /// Registers the audit trail: the one way use cases write what they did (<see cref="AuditWriter"/>), and the use
        /// cases that read it. The host registers an <see cref="ICurrentUser"/> and a <see cref="TimeProvider"/>.
        /// </summary>
        public IServiceCollection AddAudit()
        {
            ArgumentNullException.ThrowIfNull(services);
            services.TryAddSingleton<AuditTrail>();
            services.TryAddSingleton<PeopleRecords>();
            services.TryAddScoped<AuditWriter>();
            services.TryAddScoped<Audit.ReadAuditTrail.ReadAuditTrail>();
            services.TryAddScoped<Audit.AuditDetails.ReadAuditDetails>();
            return services;
        }
    }
}
