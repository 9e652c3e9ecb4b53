namespace Misadex.Web.Components.Localization;

/// <summary>One language the owner can read the interface in, and the name it offers itself by (DESIGN.md section 28.6).</summary>
/// <param name="Culture">The .NET culture name.</param>
/// <param name="NativeName">The language in its own words, because the selector has to be readable before its reader has chosen one.</param>
public sealed record InterfaceLanguage(string Culture, string NativeName);
