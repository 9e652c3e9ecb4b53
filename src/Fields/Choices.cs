using System.Globalization;
using Microsoft.AspNetCore.Components;

namespace Misadex.Web.Components.Fields;

/// <summary>The value a field is the choice of, as the key a control picks out by.</summary>
internal static class Choices
{
    /// <summary>The key an option says it is done with no choice by.</summary>
    public const string NoChoiceKey = "";

    /// <summary>The key a value is offered by.</summary>
    public static string KeyOf<TValue>(TValue value) =>
        BindConverter.FormatValue(value, CultureInfo.InvariantCulture)?.ToString() ?? "";

    /// <summary>An option offering no choice needs a type that can hold none.</summary>
    public static void RefuseNoChoiceWithoutNone<TValue>(string? noChoice, string field)
    {
        var type = typeof(TValue);
        // Nullable value types and reference types can hold none and pass; a plain int with a
        // NoChoice option would pass on 0 as if it had been chosen.
        if (noChoice is not null && type.IsValueType && Nullable.GetUnderlyingType(type) is null)
        {
            throw new InvalidOperationException(
                $"A {field} offering NoChoice needs a type that can hold none. Choosing no choice on {type.Name} would pass " +
                $"on {default(TValue)}, which the person did not choose. Use {type.Name}? instead.");
        }
    }
}
