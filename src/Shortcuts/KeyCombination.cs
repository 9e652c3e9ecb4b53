namespace Misadex.Web.Components.Shortcuts;

/// <summary>A keyboard shortcut's combination of keys — which keys a shortcut may be declared with is decided here
/// (Design Manual §7, Keyboard shortcuts).</summary>
/// <remarks>
/// Enter needs Control, Alt or the Windows key with it. A symbol is matched by the character it types, so Shift is
/// not part of one. Control or Command with the zoom symbols, or with the letters the browser keeps for its tabs and
/// windows, is not taken.
///
/// <see cref="ToString">String</see> is the combination as <c>aria-keyshortcuts</c> writes it.
/// </remarks>
public readonly record struct KeyCombination : IEquatable<KeyCombination> {
	/// <summary>The symbols the browser zooms with under Control or Command.</summary>
	private static readonly string[] SymbolsTheBrowserZoomsWith = ["+", "-", "=", "0"];

	/// <summary>The letters the browser keeps to itself.</summary>
	internal static readonly string[] LettersTheBrowserKeeps = ["T", "W", "N"];

	/// <summary>
	/// The same order that AriaKeyShortcuts writes the modifiers in, so ModifierNames and the aria
	/// spelling list them alike.
	/// </summary>
	private static readonly (KeyModifiers Flag, string Name)[] ModifierOrder = [
		(KeyModifiers.Control, "control"),
		(KeyModifiers.Alt, "alt"),
		(KeyModifiers.Shift, "shift"),
		(KeyModifiers.Meta, "meta")
	];

	/// <summary>A combination of modifiers and a key.</summary>
	/// <param name="modifiers">The modifiers held with the key.</param>
	/// <param name="key">A letter, a digit, F1 to F12, Enter or one symbol.</param>
	public KeyCombination(KeyModifiers modifiers, string key) {
		// Rejected before Normalised, which reads key[0] and would fail on an empty string.
		ArgumentException.ThrowIfNullOrWhiteSpace(key);
		var given = Normalised(key) ?? throw new ArgumentException(
			$"A shortcut's key is a letter, a digit, F1 to F12, Enter or one symbol, not \"{key}\" (Design Manual §7, " +
			"Keyboard shortcuts).", nameof(key));
		// Enter alone, or with Shift, presses the control with the focus.
		if (given == "Enter"
			&& (modifiers & (KeyModifiers.Control | KeyModifiers.Alt | KeyModifiers.Meta)) == KeyModifiers.None) {
			throw new ArgumentException(
				"Enter alone, or with Shift, is what presses the control with the focus and makes a new line; a " +
				"shortcut holds Ctrl, Alt or the Windows key with it.", nameof(modifiers));
		}
		// The check runs on the normalised key, so letters and digits never count as symbols, and
		// Shift with a letter stays allowed.
		if (IsSymbol(given) && modifiers.HasFlag(KeyModifiers.Shift)) {
			throw new ArgumentException(
				$"A symbol is matched by the character it types, so Shift is not part of it: which character Shift " +
				"gives depends on the keyboard. Name the character itself — KeyCombination.Control(\"" +
				$"{given}\") — not Shift with the key it shares.",
				nameof(modifiers));
		}
		// Under Control or Command, the zoom symbols and the tab and window letters stay with the browser.
		var browserReserved = (modifiers & (KeyModifiers.Control | KeyModifiers.Meta)) != 0;
		// Either Control or Meta is enough; for example, Meta with "=" is refused just as Control
		// with "=" is.
		if (browserReserved && SymbolsTheBrowserZoomsWith.Contains(given)) {
			throw new ArgumentException(
				$"Ctrl or Command with \"{given}\" is the browser's zoom, which a person who needs larger text depends " +
				"on; a page does not take it.", nameof(key));
		}
		// Letters are compared after being put in upper case, so "t" is caught as "T".
		if (browserReserved && LettersTheBrowserKeeps.Contains(given)) {
			throw new ArgumentException(
				$"Ctrl or Command with {given} opens or closes a tab or a window, and the browser never gives it to a " +
				"page.", nameof(key));
		}
		// Reached only when every check passes; default(KeyCombination) skips the constructor,
		// which leaves Key null.
		Modifiers = modifiers;
		Key = given;
	}

	/// <summary>The modifiers held with the key.</summary>
	public KeyModifiers Modifiers { get; }

	/// <summary>The key itself, or <see langword="null" /> for a combination that was never given one.</summary>
	public string? Key { get; }

	/// <summary>Control with <paramref name="key" />.</summary>
	public static KeyCombination Control(string key) => new(KeyModifiers.Control, key);

	/// <summary>Control and Shift with <paramref name="key" />.</summary>
	public static KeyCombination ControlShift(string key) => new(KeyModifiers.Control | KeyModifiers.Shift, key);

	/// <summary>Alt with <paramref name="key" />.</summary>
	public static KeyCombination Alt(string key) => new(KeyModifiers.Alt, key);

	/// <summary>Alt and Shift with <paramref name="key" />.</summary>
	public static KeyCombination AltShift(string key) => new(KeyModifiers.Alt | KeyModifiers.Shift, key);

	/// <summary>The combination as <see cref="AriaKeyShortcuts" /> writes it.</summary>
	public override string ToString() => AriaKeyShortcuts;

	/// <summary>The combination as <c>aria-keyshortcuts</c> writes it: the modifiers in the order Control, Alt, Shift,
	/// Meta, then the key, joined with "+".</summary>
	/// <remarks>Nothing for a combination with no key.</remarks>
	public string AriaKeyShortcuts {
		get {
			// A default combination spells as an empty string; Register refuses it before it could
			// reach Combinations.
			if (Key == null) {
				return string.Empty;
			}
			var keywords = new List<string>(5);
			if (Modifiers.HasFlag(KeyModifiers.Control)) {
				keywords.Add("Control");
			}
			if (Modifiers.HasFlag(KeyModifiers.Alt)) {
				keywords.Add("Alt");
			}
			if (Modifiers.HasFlag(KeyModifiers.Shift)) {
				keywords.Add("Shift");
			}
			if (Modifiers.HasFlag(KeyModifiers.Meta)) {
				keywords.Add("Meta");
			}
			// "+" is spelled Plus because "+" joins the keywords; for example, Alt with "+" gives
			// "Alt+Plus", not "Alt++".
			keywords.Add(Key == "+" ? "Plus" : Key);
			return string.Join('+', keywords);
		}
	}

	/// <summary>Whether a combination may fire while someone is writing in a text box — only one holding Control, Alt
	/// or the Windows key, or a function key, since without those the keys are the box's own words.</summary>
	public bool WorksWhileTyping
		=> (Modifiers & (KeyModifiers.Control | KeyModifiers.Alt | KeyModifiers.Meta)) != 0 || IsFunctionKey;

	/// <summary>The names of the modifiers held, in lower case and separated by spaces.</summary>
	internal string ModifierNames {
		get {
			var modifiers = Modifiers;
			return string.Join(' ', ModifierOrder
				.Where(each => modifiers.HasFlag(each.Flag))
				.Select(each => each.Name));
		}
	}

	/// <summary>Whether the key is one of F1 to F12.</summary>
	internal bool IsFunctionKey {
		get {
			var key = Key;
			// After normalisation, only F1 to F12 have more than one character and start with F;
			// Enter does not, and letters are one character.
			return key != null && key.Length > 1 && Key[0] == 'F';
		}
	}

	/// <summary>Whether a key was given — a default combination has none.</summary>
	internal bool IsGiven => Key != null;

	/// <summary>Whether the given key is a symbol: one character that is neither a letter nor a digit.</summary>
	internal static bool IsSymbol(string key) => key.Length == 1
		&& !char.IsLetterOrDigit(key[0]);

	/// <summary>A key in the form a combination holds it: a letter in upper case, a digit, a symbol, Enter, or F1 to
	/// F12.</summary>
	/// <returns>The key, or <see langword="null" /> for keys that are none of those.</returns>
	private static string? Normalised(string key) {
		// One character is a letter, a digit or a symbol; longer keys can only be Enter or a
		// function key.
		if (key.Length == 1) {
			var character = key[0];
			if (char.IsLetter(character)) {
				return char.ToUpperInvariant(character).ToString();
			}
			if (char.IsAsciiDigit(character)) {
				return key;
			}
			// Any other visible character is a symbol.
			return char.IsWhiteSpace(character) || char.IsControl(character) || char.IsDigit(character) ? null : key;
		}
		if (string.Equals(key, "Enter", StringComparison.OrdinalIgnoreCase)) {
			return "Enter";
		}
		// key has at least two characters here. NumberStyles.None refuses signs and spaces, and
		// the check on key[1] refuses a leading zero such as "F05"; "f3" becomes "F3".
		if (key[0] is 'F' or 'f'
			&& int.TryParse(key.AsSpan(1), System.Globalization.NumberStyles.None,
				System.Globalization.CultureInfo.InvariantCulture, out var number)
			&& number is >= 1 and <= 12 && key[1] != '0') {
			return "F" + number.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
		return null;
	}
}
