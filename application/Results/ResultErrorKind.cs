namespace Misadex.Application.Results;

/// <summary>What kind of failure a <see cref="ResultError"/> is: it tells the screens where to show it.</summary>
public enum ResultErrorKind
{
    /// <summary>Something the person entered is not acceptable; with a field named, that field shows it.</summary>
    Input,

    /// <summary>The person may not do this.</summary>
    Refused,

    /// <summary>What the use case was asked about is not there (any more).</summary>
    NotFound,

    /// <summary>The records stand otherwise than the use case was told: changed meanwhile, or a name already taken.</summary>
    Conflict,

    /// <summary>The use case could not finish for a reason that is nobody's entry.</summary>
    Failed,
}
