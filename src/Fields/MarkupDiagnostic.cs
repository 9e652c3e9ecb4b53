namespace Misadex.Web.Components.Fields;

/// <summary>
/// One finding in markup the <c>word-markup</c> spec refuses or warns about (§7.20):
/// <paramref name="Line"/> and <paramref name="Column"/> are 1-based, and <paramref name="Message"/>
/// describes what is refused and why.
/// </summary>
/// <param name="Line">The one-based line in the markup.</param>
/// <param name="Column">The one-based column in the markup.</param>
/// <param name="Severity">Whether the markup is refused, or only risky (§21.28.1).</param>
/// <param name="Message">What is refused and why.</param>
public sealed record MarkupDiagnostic(int Line, int Column, MarkupSeverity Severity, string Message);
