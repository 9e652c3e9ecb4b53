using System.Globalization;

namespace Misadex.Application.Numbers;

/// <summary>How a number is typed and written.</summary>
/// <remarks>
/// Read without a culture, a number may be typed with either mark, "1.5" or "1,5". Where both stand in it, the last is the
/// decimal mark; where one stands more than once, or once before exactly three digits, it marks thousands, so "1,125" is
/// 1125 and "0,125" an eighth. Spaces and apostrophes may mark thousands too. So a number written in any culture with
/// other than three decimals reads back as itself.
/// </remarks>
public static class TypedNumber
{
    private static readonly char[] Marks = ['.', ','];

    /// <summary>The number with the digits it holds, no fewer and no more, its thousands marked where asked.</summary>
    public static string Write(decimal number, CultureInfo culture, bool groupsThousands)
    {
        // Dividing by one with many noughts drops the noughts a decimal carries at its end.
        decimal held = number / 1.0000000000000000000000000000m;
        return Write(held, culture, held.Scale, groupsThousands);
    }

    /// <summary>The number with <paramref name="decimals"/> digits after the mark, its thousands marked where asked.</summary>
    public static string Write(decimal number, CultureInfo culture, int decimals, bool groupsThousands)
    {
        ArgumentNullException.ThrowIfNull(culture);
        return number.ToString((groupsThousands ? "N" : "F") + decimals.ToString(CultureInfo.InvariantCulture), culture);
    }

    /// <summary>The number the text holds, with either decimal mark; null where it holds none.</summary>
    public static decimal? Read(string? text)
    {
        string typed = new([.. (text ?? "").Where(letter => !char.IsWhiteSpace(letter) && letter is not '\'' and not '’')]);
        string sign = "";
        if (typed.Length > 0 && typed[0] is '-' or '+' or '−')
        {
            sign = typed[0] == '+' ? "" : "-";
            typed = typed[1..];
        }
        if (typed.Length == 0 || !typed.All(letter => char.IsAsciiDigit(letter) || Marks.Contains(letter)))
        {
            return null;
        }

        int lastMark = typed.LastIndexOfAny(Marks);
        char? decimalMark = null;
        if (lastMark >= 0)
        {
            char mark = typed[lastMark];
            bool other = typed.Contains(mark == '.' ? ',' : '.');
            bool once = typed.IndexOf(mark) == lastMark;
            string before = typed[..lastMark];
            bool thousands = !other && (!once || typed.Length - lastMark - 1 == 3 && before.Trim('0').Length > 0);
            if (!thousands)
            {
                decimalMark = mark;
            }
        }

        string whole = decimalMark is null ? typed : typed[..lastMark];
        string fraction = decimalMark is null ? "" : typed[(lastMark + 1)..];
        if (fraction.Any(letter => !char.IsAsciiDigit(letter)))
        {
            return null;
        }

        // Every group of thousands after the first holds three digits.
        string[] groups = whole.Split(Marks);
        if (groups.Length > 1 && (groups[0].Length is 0 or > 3 || groups.Skip(1).Any(group => group.Length != 3)))
        {
            return null;
        }
        string digits = string.Concat(groups);
        if (digits.Length == 0 && fraction.Length == 0)
        {
            return null;
        }

        return decimal.TryParse(sign + (digits.Length == 0 ? "0" : digits) + (fraction.Length == 0 ? "" : "." + fraction),
            NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out decimal number)
            ? number
            : null;
    }

    /// <summary>The number the text holds as the culture writes numbers; null where it holds none.</summary>
    public static decimal? Read(string? text, CultureInfo culture)
    {
        ArgumentNullException.ThrowIfNull(culture);
        string typed = text?.Trim() ?? "";
        // A culture that marks thousands with a space of its own kind takes any space there.
        string group = culture.NumberFormat.NumberGroupSeparator;
        if (group.Length == 1 && char.IsWhiteSpace(group[0]))
        {
            typed = new([.. typed.Select(letter => char.IsWhiteSpace(letter) ? group[0] : letter)]);
        }
        // Every group of thousands after the first holds three digits, as in the reading without a culture.
        string[] groups = typed.Split(culture.NumberFormat.NumberDecimalSeparator)[0].Split(group);
        return groups.Skip(1).All(digits => digits.Length == 3)
            && decimal.TryParse(typed, NumberStyles.Number, culture, out decimal number) ? number : null;
    }
}
