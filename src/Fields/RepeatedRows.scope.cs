/*
 * Pairs a repeated-rows layout with an item name as one immutable record that compares by value.
 */
namespace Misadex.Web.Components.Fields;

internal sealed record RepeatedRowsScope(RepeatedRowsLayout Layout, string ItemName);
