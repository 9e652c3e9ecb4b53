namespace Misadex.Web.Components.Controls;

/// <summary>The share of the row a side column takes; by default a third.</summary>
public enum ColumnShare
{
    Third,
    TwoFifths,
    Half,
}
