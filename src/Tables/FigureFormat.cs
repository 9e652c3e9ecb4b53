using System;
using System.Globalization;

namespace Misadex.Web.Components.Tables;

/// <summary>
/// How a table renders a figure and a percent change: rounded away from zero at the midpoint, with the
/// current culture's separators, and signed with the typographic minus sign (U+2212), which is wider
/// than a hyphen.
/// </summary>
public static class FigureFormat
{
	/// <summary>What a read says when there is no value to state.</summary>
	public const string NoValue = "–";

	// The typographic minus sign: longer than a hyphen.
	private const string Minus = "−";

	// One mark before three digits reads back as a thousands group.
	private const int ThousandsDecimals = 3;

	/// <summary>A figure rounded to <paramref name="decimals"/> decimal places, culture's separators, signed.</summary>
	public static string Figure(decimal value, int decimals)
	{
		// Rounding comes before the sign test, so a value that rounds to zero, such as −0.004 at
		// two decimals, shows with no minus sign.
		var rounded = Rounded(value, decimals);
		// The magnitude is formatted without its sign so the culture's own negative pattern never
		// appears; the sign is always added here as U+2212.
		var magnitude = Math.Abs(rounded).ToString($"N{decimals}", CultureInfo.CurrentCulture);

		return rounded < 0 ? Minus + magnitude : magnitude;
	}

	/// <summary>
	/// The direction a percent change reads in once rounded: +1, 0, or −1.
	/// </summary>
	public static int Direction(decimal percent, int decimals) => Math.Sign(Rounded(percent, decimals));

	/// <summary>
	/// A percent change rounded to <paramref name="decimals"/> decimal places, signed, with the culture's
	/// percent symbol. Zero takes no sign: a "+0%" would claim a movement that isn't there.
	/// </summary>
	public static string Change(decimal percent, int decimals)
	{
		var culture = CultureInfo.CurrentCulture;
		// Rounded first so that sign and digits agree: −0.04 at one decimal rounds to 0.0 and
		// reads "0.0 %" with no sign.
		var rounded = Rounded(percent, decimals);

		// The P format reads a fraction, so the percent is brought back to one.
		var magnitude = (Math.Abs(rounded) / 100m).ToString($"P{decimals}", culture);

		// Sign of the rounded value, not the raw one, so the text agrees with Direction for the
		// same decimals.
		return Math.Sign(rounded) switch
		{
			> 0 => "+" + magnitude,
			< 0 => Minus + magnitude,
			_ => magnitude,
		};
	}

	/// <summary>
	/// Refuses exactly three decimals for a figure whose decimals the caller has chosen.
	/// </summary>
	/// <param name="decimals">The decimals the caller has chosen.</param>
	/// <param name="what">The component's name for the message.</param>
	/// <exception cref="InvalidOperationException">When <paramref name="decimals"/> is 3 — one mark before three digits reads back as thousands, so 1,125 would become 1125.</exception>
	internal static void RefuseThreeDecimals(int decimals, string what)
	{
		// Only exactly three is refused; 0, 1, 2, 4 and more pass, and no upper or lower bound is
		// checked here.
		if (decimals == ThousandsDecimals)
		{
			throw new InvalidOperationException($"{what} never shows exactly {ThousandsDecimals} decimals: one mark before three digits reads back as thousands, so 1,125 would become 1125. Give 2 or 4.");
		}
	}

	// Away from zero at exactly .5.
	private static decimal Rounded(decimal value, int decimals) => Math.Round(value, decimals, MidpointRounding.AwayFromZero);
}
