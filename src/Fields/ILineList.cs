using System.Collections;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// One list of lines on an owner, whatever the type of its lines: what an edited record reads and
/// copies lines through (<see cref="LineList{TLine}"/>).
/// </summary>
internal interface ILineList
{
    /// <summary>The name of the list on its owner.</summary>
    string Name { get; }

    /// <summary>The type of the lines.</summary>
    Type LineType { get; }

    /// <summary>The members the lines are compared by.</summary>
    IReadOnlyList<LineMember> Members { get; }

    /// <summary>The names of the members that are not compared.</summary>
    IReadOnlyList<string> Ignored { get; }

    /// <summary>The lists of lines that each line holds in turn.</summary>
    IReadOnlyList<ILineList> Lists { get; }

    /// <summary>The lines that <paramref name="owner"/> holds.</summary>
    IList Items(object owner);

    /// <summary>The id <paramref name="line"/> is known by.</summary>
    Guid IdOf(object line);

    /// <summary>A copy of <paramref name="line"/>, apart from it.</summary>
    object CopyLine(object line);
}
