using Misadex.Web.Components.Localization;

using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Misadex.Web.Components.Shortcuts;

/// <summary>Tells the browser about the page's keyboard shortcuts and runs them when they are pressed.</summary>
/// <remarks>
/// <para>
/// The browser is told about the combinations when the page first renders interactively, and again whenever the
/// registrations change.
/// </para>
/// <para>
/// A render that is not interactive registers nothing: there is no browser to register with.
/// </para>
/// </remarks>
public sealed class KeyboardShortcutHost : ComponentBase, IAsyncDisposable {
	/// <summary>The script module that watches the keys.</summary>
	private const string Module = "./_content/Misadex.Web.Components/misadex.js";

	/// <summary>
	/// Set only after the first interactive render; while null, TellTheBrowserAsync and
	/// DisposeAsync leave the browser alone.
	/// </summary>
	private IJSObjectReference? script;
	private DotNetObjectReference<KeyboardShortcutHost>? self;
	/// <summary>
	/// The handle of the framework keys' lines, replaced each time they are listed again so only
	/// one save key is ever listed.
	/// </summary>
	private IDisposable? frameworkKeys;
	private IStringLocalizer<ComponentText>? text;

	/// <summary>The page's shortcuts.</summary>
	[Inject] private KeyboardShortcuts Shortcuts { get; set; } = null!;

	/// <summary>The browser, for attaching the events to the document.</summary>
	[Inject] private IJSRuntime JavaScript { get; set; } = null!;

	/// <summary>The services of the page, for the words the framework's own keys are listed with — taken from there
	/// rather than demanded, so that the shortcuts work without localisation; without it, the framework's keys are
	/// not listed.</summary>
	[Inject] private IServiceProvider Services { get; set; } = null!;

	/// <inheritdoc />
	protected override void OnInitialized() {
		// Subscribed before the script exists; changes made before the first render are sent along
		// with watchShortcuts instead.
		Shortcuts.Changed += ShortcutsChanged;
		// GetService gives null when no localisation is registered, which leaves text null and the
		// framework keys unlisted.
		text = Services.GetService(typeof(IStringLocalizer<ComponentText>))
			as IStringLocalizer<ComponentText>;
		ListFrameworkKeys();
	}

	/// <summary>Lists the keys the framework itself has taken — selecting a field's text and saving a form, the latter
	/// with the key of the platform the page is used on — with the words they are known by.</summary>
	private void ListFrameworkKeys() {
		if (text == null) {
			return;
		}
		// The earlier lines are taken away first; otherwise relisting after the platform is
		// learned would show both save keys.
		frameworkKeys?.Dispose();
		frameworkKeys = Shortcuts.List([
			new ListedShortcut(
				[KeyboardShortcuts.SelectFieldText], text["Shortcuts.SelectFieldText"].Value, ShortcutReach.Everywhere),
			new ListedShortcut([
				Shortcuts.OnApplePlatform ? KeyboardShortcuts.SaveFormOnApple : KeyboardShortcuts.SaveForm
			],
			text["Shortcuts.SaveForm"].Value, ShortcutReach.Everywhere),
		]);
	}

	/// <inheritdoc />
	protected override async Task OnAfterRenderAsync(bool firstRender) {
		// Only the first interactive render imports the module and starts watching; later changes
		// arrive through Changed.
		if (!firstRender || !RendererInfo.IsInteractive) {
			return;
		}
		// Lets the script call Pressed on this component; it is disposed last in DisposeAsync,
		// after the script has been told to stop watching.
		self = DotNetObjectReference.Create(this);
		script = await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);
		// Watching and declaring the combinations in one call; the browser answers whether the page runs on an
		// Apple platform, where saving a form takes another key.
		var apple = await script.InvokeAsync<bool>(
			"watchShortcuts", self, Shortcuts.Combinations);
		// Only a differing answer relists; PlatformIs also raises Changed, which sends the
		// combinations to the browser again.
		if (apple != Shortcuts.OnApplePlatform) {
			Shortcuts.PlatformIs(apple);
			ListFrameworkKeys();
		}
	}

	/// <summary>Called by the browser when a combination was pressed.</summary>
	/// <param name="combination">The combination, as the browser spelled it.</param>
	/// <remarks>An action that fails is passed on to the renderer.</remarks>
	[JSInvokable]
	public async Task Pressed(string combination) {
		// A failing action is handed to the renderer, as with a failing event handler, rather than
		// returned to the script that called.
		try {
			await Shortcuts.PressAsync(combination);
		} catch (Exception exception) {
			await DispatchExceptionAsync(exception);
		}
	}

	/// <summary>Tells the browser the combinations again when the registrations changed, on the renderer's
	/// dispatcher.</summary>
	private void ShortcutsChanged()
		=> _ = InvokeAsync(TellTheBrowserAsync);

	/// <summary>
	/// Reached through InvokeAsync, so it runs on the renderer's dispatcher even when Changed was
	/// raised elsewhere; the task is not awaited by the caller.
	/// </summary>
	private async Task TellTheBrowserAsync() {
		if (script == null) {
			return;
		}
		try {
			await script.InvokeVoidAsync("setShortcuts", Shortcuts.Combinations);
		} catch (JSDisconnectedException) {
			// No browser is listening, and the next attach hands the combinations over again.
		}
	}

	/// <inheritdoc />
	public async ValueTask DisposeAsync() {
		// Unsubscribed first, so a change raised during disposal no longer calls into a script
		// that is being released.
		Shortcuts.Changed -= ShortcutsChanged;
		frameworkKeys?.Dispose();
		if (script != null) {
			try {
				// The script is told to stop watching before the module is released, and it is
				// passed self, which is still alive here.
				await script.InvokeVoidAsync("unwatchShortcuts", self);
				await script.DisposeAsync();
			} catch (JSDisconnectedException) {
				// The window is gone with its registrations.
			}
		}
		// Disposed after unwatchShortcuts, which still needs the reference.
		self?.Dispose();
	}
}
