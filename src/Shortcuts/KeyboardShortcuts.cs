using Microsoft.AspNetCore.Components;

namespace Misadex.Web.Components.Shortcuts;

/// <summary>The keyboard shortcuts registered for a page, the lines listed for them, and the dispatching of a pressed
/// combination to its action (Design Manual §7, Keyboard shortcuts).</summary>
public sealed class KeyboardShortcuts {
	/// <summary>Raised when the registrations or listings changed, or the platform was learned.</summary>
	internal event Action? Changed;

	private readonly NavigationManager navigation;
	private readonly List<Registration> standing;
	private readonly List<Listing> listings;

	/// <summary>Creates the shortcuts of a page.</summary>
	/// <param name="navigation">For the address a registration is made on.</param>
	public KeyboardShortcuts(NavigationManager navigation) {
		this.navigation = navigation;
		standing = [];
		listings = [];
	}

	/// <summary>The shortcuts pressable now — for each combination, the registration made last.</summary>
	public IReadOnlyList<KeyboardShortcut> InForce
		=> [.. Holders().Select(holder => holder.Shortcut)];

	/// <summary>Every line of the list of shortcuts: the registrations that reach the page, then the listed lines,
	/// then the registrations that reach everywhere.</summary>
	internal IReadOnlyList<ListedShortcut> Listed
		=> [
			.. Holders().Where(holder => holder.Shortcut.Reach == ShortcutReach.Page).Select(Line),
			.. listings.SelectMany(listing => listing.Lines),
			.. Holders().Where(holder => holder.Shortcut.Reach == ShortcutReach.Everywhere).Select(Line)
		];

	/// <summary>Whether the browser the page runs in is on an Apple platform, where a form is saved with Command and
	/// Enter.</summary>
	internal bool OnApplePlatform { get; private set; }

	/// <summary>The combinations in force, as the browser is told about them.</summary>
	internal IReadOnlyList<string> Combinations
		=> [.. Holders().Select(holder => holder.Shortcut.Keys.AriaKeyShortcuts)];

	/// <summary>Declares the shortcut to an action.</summary>
	/// <param name="shortcut">The shortcut (Design Manual §7, Keyboard shortcuts).</param>
	/// <param name="action">What it does.</param>
	/// <returns>A handle that takes the shortcut away.</returns>
	/// <exception cref="ArgumentNullException"><paramref name="shortcut" /> or <paramref name="action" /> is
	/// <see langword="null" />.</exception>
	/// <exception cref="ArgumentException">The shortcut names no key, names one of the framework's keys
	/// (<see cref="FrameworkKeys" />), or says nothing in words.</exception>
	/// <exception cref="InvalidOperationException">The page already has a shortcut with that combination of keys: one
	/// combination of keys does one thing on a page (Design Manual §7, Keyboard shortcuts).</exception>
	public IDisposable Register(KeyboardShortcut shortcut, Func<Task> action) {
		ArgumentNullException.ThrowIfNull(shortcut);
		ArgumentNullException.ThrowIfNull(action);
		// Only a default KeyCombination has no key; its constructor never makes one without.
		if (!shortcut.Keys.IsGiven) {
			throw new ArgumentException(
				"A shortcut is a combination of keys: give it a KeyCombination.", nameof(shortcut));
		}
		// Record equality compares Modifiers and Key, so Control with Enter matches SaveForm
		// exactly, while Alt with Enter is allowed.
		if (FrameworkKeys.Contains(shortcut.Keys)) {
			throw new ArgumentException(
				$"{shortcut.Keys} is one of the framework's keys, the same in every application on Misadex, so " +
				$"\"{shortcut.Words}\" cannot have it (Design Manual §7, Keyboard shortcuts). Give it another " +
				$"key; the keys Misadex never takes are {nameof(KeyboardShortcuts)}.{nameof(LeftToApplications)}.",
				nameof(shortcut));
		}
		if (string.IsNullOrWhiteSpace(shortcut.Words)) {
			throw new ArgumentException(
				$"A shortcut says in words what it does, so the list of shortcuts can say it: {shortcut.Keys} " +
				"has none.", nameof(shortcut));
		}
		// Null before the navigation is initialised; two registrations made then share the null
		// address.
		var address = Address();
		// Only the registration in force is compared. The same combination made on another address
		// is accepted, shadows the earlier one, and the earlier one returns when it is disposed.
		var earlier = Holders().FirstOrDefault(each => each.Shortcut.Keys == shortcut.Keys);
		if (earlier != null && earlier.Address == address) {
			throw new InvalidOperationException(
				$"{shortcut.Keys} is already a keyboard shortcut on this page, for \"{earlier.Shortcut.Words}\"; " +
				$"\"{shortcut.Words}\" cannot have it as well. One combination does one thing on a page (Design " +
				$"Manual §7, Keyboard shortcuts).");
		}
		var registration = new Registration(this, shortcut, action, address);
		// The order in standing decides shadowing: the one added last holds the combination.
		standing.Add(registration);
		// Raised on the caller's thread; KeyboardShortcutHost moves the work to its dispatcher.
		Changed?.Invoke();
		return registration;
	}

	/// <summary>Declares the shortcut to a component's action.</summary>
	/// <param name="shortcut">The shortcut (Design Manual §7, Keyboard shortcuts).</param>
	/// <param name="action">What it does.</param>
	/// <returns>A handle that takes the shortcut away.</returns>
	public IDisposable Register(KeyboardShortcut shortcut, EventCallback action)
		=> Register(shortcut, () => action.InvokeAsync());

	/// <summary>The key a field's text is selected with.</summary>
	internal static KeyCombination SelectFieldText { get; } = new(KeyModifiers.None, "F2");

	/// <summary>The key a form is saved with: Control with Enter.</summary>
	internal static KeyCombination SaveForm { get; } = KeyCombination.Control("Enter");

	/// <summary>The key a form is saved with on an Apple platform: Command with Enter.</summary>
	internal static KeyCombination SaveFormOnApple { get; }
		= new(KeyModifiers.Meta, "Enter");

	/// <summary>The key the Menu's search is opened with.</summary>
	internal static KeyCombination SearchTheMenu { get; } = KeyCombination.Alt("Q");

	/// <summary>The keys the framework itself answers for, which no registration may have (Design Manual §7,
	/// Keyboard shortcuts).</summary>
	public static IReadOnlyList<KeyCombination> FrameworkKeys { get; } = [
		SelectFieldText, SaveForm, SaveFormOnApple, SearchTheMenu
	];

	/// <summary>Combinations the framework never takes, left to the applications: F4, Alt with F, Alt with A,
	/// Control with Q, and Control with Shift and a letter the browser does not keep.</summary>
	public static IReadOnlyList<KeyCombination> LeftToApplications { get; } = [
		new KeyCombination(KeyModifiers.None, "F4"),
		KeyCombination.Alt("F"),
		KeyCombination.Alt("A"),
		KeyCombination.Control("Q"),
		..Enumerable.Range('A', 26)
			.Select(letter => ((char)letter).ToString())
			.Where(letter => !KeyCombination.LettersTheBrowserKeeps.Contains(letter))
			.Select(KeyCombination.ControlShift)
	];

	/// <summary>Shows lines in the list of shortcuts until the handle is disposed.</summary>
	internal IDisposable List(IReadOnlyList<ListedShortcut> lines) {
		var listing = new Listing(this, lines);
		listings.Add(listing);
		Changed?.Invoke();
		return listing;
	}

	/// <summary>Runs the action of the registration in force for the pressed combination; a combination nothing
	/// answers for does nothing.</summary>
	/// <param name="combination">The combination, as the browser spelled it.</param>
	internal Task PressAsync(string combination) {
		// The browser's spelling is compared with AriaKeyShortcuts, for example "Control+Shift+K";
		// a shadowed registration never runs.
		var registration = Holders().FirstOrDefault(each => each.Shortcut.Keys.AriaKeyShortcuts == combination);
		return registration == null ? Task.CompletedTask : registration.Action();
	}

	/// <summary>Records whether the browser runs on an Apple platform.</summary>
	internal void PlatformIs(bool apple) {
		// Changed is raised only on an actual change, so learning the same platform twice does not
		// resend the combinations.
		if (OnApplePlatform != apple) {
			OnApplePlatform = apple;
			Changed?.Invoke();
		}
	}

	/// <summary>The registrations in force: each one that no later registration with the same combination
	/// shadows.</summary>
	private IEnumerable<Registration> Holders()
		=> standing.Where(registration => !standing.Any(newer =>
			newer.Shortcut.Keys == registration.Shortcut.Keys && standing.IndexOf(newer) > standing.IndexOf(registration)));

	/// <summary>The address the page is on, or <see langword="null" /> where there is none yet.</summary>
	private string? Address() {
		// NavigationManager throws InvalidOperationException when it is not yet initialised, as
		// when a registration is made during prerendering.
		try {
			return navigation.Uri;
		} catch (InvalidOperationException) {
			return null;
		}
	}

	/// <summary>The line a registration is listed with.</summary>
	private static ListedShortcut Line(Registration registration)
		=> new([registration.Shortcut.Keys], registration.Shortcut.Words, registration.Shortcut.Reach);

	/// <summary>Takes a listing away.</summary>
	private void Unlisted(Listing listing) {
		// Remove gives false on a second Dispose, so disposing a handle twice raises Changed once.
		if (listings.Remove(listing)) {
			Changed?.Invoke();
		}
	}

	/// <summary>Takes a registration away.</summary>
	private void Ended(Registration registration) {
		// The same holds here: a second Dispose of a registration raises no Changed.
		if (standing.Remove(registration)) {
			Changed?.Invoke();
		}
	}

	/// <summary>A shortcut declared on a page, and the action it runs.</summary>
	private sealed class Registration : IDisposable {
		private readonly KeyboardShortcuts owner;

		public Registration(KeyboardShortcuts owner, KeyboardShortcut shortcut, Func<Task> action, string? address) {
			this.owner = owner;
			Shortcut = shortcut;
			Action = action;
			Address = address;
		}

		/// <summary>The address the shortcut was registered on, or <see langword="null" /> where there was
		/// none.</summary>
		public string? Address { get; }

		/// <summary>What the shortcut is.</summary>
		public KeyboardShortcut Shortcut { get; }

		/// <summary>What it does.</summary>
		public Func<Task> Action { get; }

		/// <summary>Takes the shortcut away.</summary>
		public void Dispose() => owner.Ended(this);
	}

	/// <summary>Lines shown together in the list of shortcuts.</summary>
	private sealed class Listing : IDisposable {
		private readonly KeyboardShortcuts owner;

		public Listing(KeyboardShortcuts owner, IReadOnlyList<ListedShortcut> lines) {
			this.owner = owner;
			Lines = lines;
		}

		public IReadOnlyList<ListedShortcut> Lines { get; }

		public void Dispose() => owner.Unlisted(this);
	}
}
