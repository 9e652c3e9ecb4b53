namespace Misadex.Web.Components.Shortcuts;

/// <summary>The modifier keys held with a shortcut's key.</summary>
[Flags]
public enum KeyModifiers {
    /// <summary>No modifier.</summary>
    None = 0,

    /// <summary>Control.</summary>
    Control = 1,

    /// <summary>Alt, or Option on an Apple keyboard.</summary>
    Alt = 2,

    /// <summary>Shift.</summary>
    Shift = 4,

    /// <summary>The Windows key, or Command on an Apple keyboard.</summary>
    Meta = 8
}
