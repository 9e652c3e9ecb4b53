using Misadex.Web.Components.Authorization;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Dialogues;
using Misadex.Web.Components.Failures;
using Misadex.Web.Components.Fields;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Messages;
using Misadex.Web.Components.Shell;
using Misadex.Web.Components.Shortcuts;
using Misadex.Application;
using Misadex.Application.GrantedAccess;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
namespace Misadex.Web.Components;

/// <summary>Registers the Blazor component library's services.</summary>
public static class DependencyInjection
{
	/// <summary>
	/// Each member of this block is an extension method on the IServiceCollection named here; the
	/// ArgumentNullException checks guard a direct static call with null.
	/// </summary>
	extension(IServiceCollection services)
	{
		/// <summary>
		/// Registers the interface languages the navigation pages offer, in the order given, and the fallback failure wording
		/// for the records whose surfaces report failures in this assembly.
		/// </summary>
		public IServiceCollection AddInterfaceLanguages(IReadOnlyList<InterfaceLanguage> languages)
		{
			ArgumentNullException.ThrowIfNull(services);
			// The fallback failure wording for the two records in this assembly.
			services.AddFailureTextFallback<RecordFailureWords>();
			// Both fallbacks are registered before the languages, so they are in place whatever
			// the languages list holds.
			services.AddFailureTextFallback<TrashCanFailureWords>();
			// One SupportedLanguages instance is built now and shared by every scope; the list's
			// order is the order the pages offer.
			return services.AddSingleton(new SupportedLanguages(languages));
		}

		/// <summary>
		/// Registers the colour-mode service (<see cref="IChosenColourMode"/>) and the HTTP context accessor. For a host's <c>Program</c>.
		/// </summary>
		public IServiceCollection AddColourModes()
		{
			ArgumentNullException.ThrowIfNull(services);
			// AddHttpContextAccessor can be called many times, so this method,
			// AddSignedInPrincipal and AddMessages may all run in one host.
			services.AddHttpContextAccessor();
			return services.AddScoped<IChosenColourMode, ChosenColourMode>();
		}

		/// <summary>
		/// Registers <b>page-level authorisation</b>: the page policy provider (<see cref="PagePolicyProvider"/>), the
		/// <see cref="PageAuthorizationHandler"/>, the page's <see cref="PageAdmission"/>, the <see cref="NamedPlace"/>, and the
		/// <see cref="PageAuthorizationOptions"/>.
		/// </summary>
		/// <param name="configure">Optional configuration of the <see cref="PageAuthorizationOptions"/>.</param>
		public IServiceCollection AddPageAuthorization(Action<PageAuthorizationOptions>? configure = null)
		{
			ArgumentNullException.ThrowIfNull(services);
			services.AddAuthorization();
			// AddSingleton, not TryAdd, so this provider is appended after the one
			// AddAuthorization registers and is the one resolved as the single
			// IAuthorizationPolicyProvider.
			services.AddSingleton<IAuthorizationPolicyProvider, PagePolicyProvider>();
			// TryAddEnumerable adds the handler once even if this method runs twice, and leaves
			// other IAuthorizationHandler registrations in place.
			services.TryAddEnumerable(ServiceDescriptor.Scoped<IAuthorizationHandler, PageAuthorizationHandler>());
			services.TryAddScoped<PageAdmission>();
			services.TryAddScoped<NamedPlace>();
			// The options are registered even with no configure, so PageAuthorizationOptions
			// always resolves, with its defaults.
			OptionsBuilder<PageAuthorizationOptions> options = services.AddOptions<PageAuthorizationOptions>();
			if(configure is not null)
				options.Configure(configure);
			return services;
		}

		/// <summary>
		/// Registers the <b>signed-in account's principal</b> as an <see cref="ICurrentPrincipal"/> (see <see cref="SignedInPrincipal"/>),
		/// and the HTTP context accessor it reads. For a host's <c>Program</c>.
		/// </summary>
		public IServiceCollection AddSignedInPrincipal()
		{
			ArgumentNullException.ThrowIfNull(services);
			services.AddHttpContextAccessor();
			// A principal registered earlier is kept.
			services.TryAddScoped<ICurrentPrincipal, SignedInPrincipal>();
			return services;
		}

		/// <summary>
		/// Registers <b>dialogues</b>: the <see cref="DialogueService"/> and the <see cref="PageHelp"/>, one per scope. For a host's <c>Program</c>.
		/// </summary>
		public IServiceCollection AddDialogues()
		{
			ArgumentNullException.ThrowIfNull(services);
			// TryAddScoped keeps a registration made earlier, including one from
			// AddKeyboardShortcuts.
			services.TryAddScoped<DialogueService>();
			services.TryAddScoped<PageHelp>();
			return services;
		}

		/// <summary>
		/// Registers the <b>messages</b> services: <see cref="ToastService"/>, <see cref="FailureMessageService"/> and
		/// <see cref="CarriedMessages"/>, one per scope, with data protection and the HTTP context accessor. For a host's
		/// <c>Program</c>.
		/// </summary>
		public IServiceCollection AddMessages()
		{
			ArgumentNullException.ThrowIfNull(services);
			services.AddHttpContextAccessor();
			// Data protection is added here with its defaults; a host configures it through its
			// own AddDataProtection call.
			services.AddDataProtection();
			services.TryAddScoped<ToastService>();
			services.TryAddScoped<FailureMessageService>();
			services.TryAddScoped<CarriedMessages>();
			return services;
		}

		/// <summary>
		/// Registers the keyboard shortcuts (<see cref="KeyboardShortcuts"/>), together with the <see cref="DialogueService"/> and
		/// <see cref="PageHelp"/> they use. For a host's <c>Program</c>.
		/// </summary>
		public IServiceCollection AddKeyboardShortcuts()
		{
			ArgumentNullException.ThrowIfNull(services);
			services.TryAddScoped<KeyboardShortcuts>();
			// Registered again here so the shortcuts resolve even when AddDialogues is never
			// called; TryAddScoped makes the order of the two calls irrelevant.
			services.TryAddScoped<DialogueService>();
			services.TryAddScoped<PageHelp>();
			return services;
		}

		/// <summary>
		/// Registers the editing options the record pages read (see <see cref="EditingOptions"/>). For a host's <c>Program</c>.
		/// </summary>
		public IServiceCollection AddEditing(Action<EditingOptions> configure)
		{
			ArgumentNullException.ThrowIfNull(services);
			ArgumentNullException.ThrowIfNull(configure);
			// Unlike AddPageAuthorization, configure is required, and each call adds one more
			// configure step for the same options.
			services.AddOptions<EditingOptions>().Configure(configure);
			return services;
		}
	}
}
