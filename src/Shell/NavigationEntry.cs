using System;
using Misadex.Web.Components.Authorization;
using Misadex.Web.Components.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Misadex.Web.Components.Shell;

/// <summary>
/// One place the workplace can open, offered by a <see cref="NavigationProvider"/>:
/// what it is called, where it leads, and who may be offered it.
/// </summary>
/// <remarks>
/// <para>
/// An entry is either a door, leading to one address, or a group holding doors. A
/// group is one level deep: it never holds another group.
/// </para>
/// <para>
/// <see cref="Href"/> holds the address <i>without</i> its base and without a leading
/// slash. <see cref="Keywords"/> carries the words the place answers to that are not
/// its label.
/// </para>
/// </remarks>
public sealed class NavigationEntry
{
    /// <summary>
    /// This is the only constructor, and every factory goes through it. A label that is null, empty
    /// or only white space is rejected here for every kind of entry.
    /// </summary>
    private NavigationEntry(Glyph glyph, string label, string href, PageAccess access, IReadOnlyList<NavigationEntry> entries)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(label);

        Glyph = glyph;
        Label = label;
        Href = href;
        Access = access;
        Entries = entries;
    }

    /// <summary>The button's glyph.</summary>
    public Glyph Glyph { get; }

    /// <summary>What the button is called.</summary>
    public string Label { get; }

    /// <summary>The address, without the app's base; null for a group or a place not yet built.</summary>
    public string Href { get; }

    /// <summary>The capability needed to see this entry, or null.</summary>
    public PageAccess Access { get; }

    /// <summary>What the entry answers with after its label, or null.</summary>
    public string Badge { get; private init; }

    /// <summary>The words the entry answers to beyond its label.</summary>
    public IReadOnlyList<string> Keywords { get; private init; } = System.Array.Empty<string>();

    /// <summary>The places a group holds, in order; empty for a door.</summary>
    public IReadOnlyList<NavigationEntry> Entries { get; }

    /// <summary>Whether this entry is a group.</summary>
    public bool IsGroup => Entries.Count > 0;

    /// <summary>Builds a door that opens the Blazor page of type <typeparamref name="TPage"/>.</summary>
    /// <typeparam name="TPage">The page component; its <c>@page</c> routes supply the address.</typeparam>
    /// <param name="glyph">The button's glyph.</param>
    /// <param name="label">What the button is called.</param>
    /// <returns>The door.</returns>
    public static NavigationEntry ForPage<TPage>(Glyph glyph, string label)
        where TPage : IComponent
        => ForPage(typeof(TPage), glyph, label);

    /// <summary>
    /// Builds a door that opens the Blazor page <paramref name="page"/> — as
    /// <see cref="ForPage{TPage}"/>, naming the type rather than taking it in the angle
    /// brackets, for when the type is known only at run time.
    /// </summary>
    /// <param name="page">The page component; its <c>@page</c> routes supply the address.</param>
    /// <param name="glyph">The button's glyph.</param>
    /// <param name="label">What the button is called.</param>
    /// <returns>The door.</returns>
    public static NavigationEntry ForPage(System.Type page, Glyph glyph, string label)
    {
        ArgumentNullException.ThrowIfNull(page);

        // The type is checked at run time because this overload takes the type as a value, where
        // the generic form has the compiler check it.
        if (!typeof(IComponent).IsAssignableFrom(page))
        {
            throw new ArgumentException(
                $"{page.FullName} is not a component, so it is not a page.", nameof(page));
        }

        // A parameterised route cannot be an address by itself — it names no record.
        var addresses = page
            .GetCustomAttributes(typeof(RouteAttribute), false)
            .Cast<RouteAttribute>()
            .Select(route => route.Template)
            .Where(template => !template.Contains('{'))
            .ToList();

        // Exactly one route without parameters is needed. For example, routes "/orders" and
        // "/orders/{id}" leave just "/orders". Two such routes would leave no single address to
        // choose, so the build fails instead of picking one.
        var href = addresses.Count switch
        {
            1 => addresses[0],
            0 => throw new ArgumentException(
                     $"{page.FullName} has no route without parameters, so there is no address to offer.", nameof(page)),
            _ => throw new ArgumentException(
                     $"{page.FullName} has {addresses.Count} routes without parameters " +
                     $"({string.Join(", ", addresses)}), and an entry leads to one.", nameof(page)),
        };

        // The leading slash is removed so the address stays relative to the app's base: "/orders"
        // becomes "orders". The capability is read from the page type itself.
        return new NavigationEntry(glyph, label, href.TrimStart('/'), PageAccess.Of(page), System.Array.Empty<NavigationEntry>());
    }

    /// <summary>Builds a door to an address no page of the app serves.</summary>
    /// <param name="glyph">The button's glyph.</param>
    /// <param name="label">What the button is called.</param>
    /// <param name="href">The address, without the app's base.</param>
    /// <param name="access">The capability needed to see it.</param>
    /// <returns>The door.</returns>
    public static NavigationEntry ToAddress(Glyph glyph, string label, string href, PageAccess access)
    {
        // Unlike NotYetBuilt, a door built from an address must name both its address and its
        // capability.
        ArgumentNullException.ThrowIfNull(href);
        ArgumentNullException.ThrowIfNull(access);

        return new(glyph, label, href, access, System.Array.Empty<NavigationEntry>());
    }

    /// <summary>
    /// Builds a door to a place that has not been built — it carries no address and is
    /// shown disabled and noted instead of leading anywhere.
    /// </summary>
    /// <param name="glyph">The button's glyph.</param>
    /// <param name="label">What the button is called.</param>
    /// <returns>The door.</returns>
    public static NavigationEntry NotYetBuilt(Glyph glyph, string label)
        => new(glyph, label, null, null, System.Array.Empty<NavigationEntry>());

    /// <summary>
    /// Builds a group — a named cluster of places, carried by the drawer as a heading
    /// and a gap.
    /// </summary>
    /// <param name="glyph">The group's glyph.</param>
    /// <param name="label">The group's name.</param>
    /// <param name="entries">The places it holds, in order.</param>
    /// <returns>The group.</returns>
    public static NavigationEntry Group(Glyph glyph, string label, params NavigationEntry[] entries)
        => Group(glyph, label, null, entries);

    /// <summary>
    /// Builds a group — a named cluster of places, carried by the drawer as a heading
    /// and a gap.
    /// </summary>
    /// <param name="glyph">The group's glyph.</param>
    /// <param name="label">The group's name.</param>
    /// <param name="access">The group's capability; a person lacking it sees none of its places.</param>
    /// <param name="entries">The places it holds, in order.</param>
    /// <returns>The group.</returns>
    public static NavigationEntry Group(Glyph glyph, string label, PageAccess access, IEnumerable<NavigationEntry> entries)
    {
        ArgumentNullException.ThrowIfNull(entries);

        // A group holds places — not none, and never another group.
        var held = entries.Append(null).SkipLast(1).ToList().AsReadOnly();

        // IsGroup is defined as holding at least one entry, so an empty group would read back as a
        // door.
        if (held.Count == 0)
        {
            throw new ArgumentException($"The group {label} holds no places.", nameof(entries));
        }

        if (held.Any(place => place == null))
        {
            throw new ArgumentException($"The group {label} holds a null entry.", nameof(entries));
        }

        // Groups are one level deep. The drawer renders a heading and its places, with no nesting
        // below that.
        if (held.Any(place => place.IsGroup))
        {
            throw new ArgumentException(
                $"The group {label} holds a group. A group is one level deep: a heading and its places.", nameof(entries));
        }

        // A group has no address of its own. It only leads through its places.
        return new NavigationEntry(glyph, label, null, access, held);
    }

    /// <summary>
    /// Returns a copy of this entry answering to <paramref name="keywords"/>, stored in
    /// <see cref="Keywords"/>. Empty words and spaces are dropped rather than stored as
    /// words that match nothing, and the rest are trimmed.
    /// </summary>
    /// <param name="keywords">The words the door answers to beyond its label.</param>
    /// <returns>The same entry, carrying its badge and the words.</returns>
    /// <remarks>
    /// The words survive rebuilding the entry with <see cref="WithOnly"/>.
    /// </remarks>
    public NavigationEntry WithKeywords(params string[] keywords)
    {
        ArgumentNullException.ThrowIfNull(keywords);

        // A new entry is built instead of changing this one, so entries can be shared. The badge
        // is copied across explicitly because init-only values are not carried over otherwise.
        return new NavigationEntry(Glyph, Label, Href, Access, Entries)
        {
            Badge = Badge,
            Keywords = keywords.Where(keyword => !string.IsNullOrWhiteSpace(keyword))
                               .Select(keyword => keyword.Trim())
                               .ToList().AsReadOnly(),
        };
    }

    /// <summary>Answers with <paramref name="badge"/>, shown after the button's label — a count of the records behind the page.</summary>
    /// <param name="badge">What the door answers with.</param>
    /// <returns>The same entry, carrying <paramref name="badge"/>.</returns>
    /// <remarks>The entry's keywords are carried on.</remarks>
    public NavigationEntry WithBadge(string badge) => new(Glyph, Label, Href, Access, Entries) { Badge = badge, Keywords = Keywords };

    /// <summary>Keeps exactly <paramref name="places"/> of a group, with its label, glyph, access, badge and keywords unchanged.</summary>
    /// <param name="places">The places the group keeps.</param>
    /// <returns>The group, holding <paramref name="places"/>.</returns>
    internal NavigationEntry WithOnly(IReadOnlyList<NavigationEntry> places)
        => new(Glyph, Label, Href, Access, places) { Badge = Badge, Keywords = Keywords };
}
