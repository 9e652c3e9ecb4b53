namespace Misadex.Web.Components.Localization;

/// <summary>
/// The marker type a localizer for this library is opened on (DESIGN.md section 28.6):
/// <see cref="Microsoft.Extensions.Localization.IStringLocalizer{TResourceSource}" /> needs a type to find its
/// resources by. It carries no code and is never created.
/// </summary>
public sealed class ComponentText
{
    /// <summary>
    /// A private constructor stops any instance from being made. The type exists only as the
    /// generic argument of IStringLocalizer.
    /// </summary>
    private ComponentText()
    {
    }
}
