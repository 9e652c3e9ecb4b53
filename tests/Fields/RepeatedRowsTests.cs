/*
 * Tests drive repeated rows, first on a plain list and then under an EditedRecord inside a
 * FieldArea. On the plain list, rows are added, moved and removed in place. Under the record, new
 * rows are marked, removed rows stay shown as removed, and a removed row can be restored to its
 * place. Control finds a row's buttons by position.
 */
using Microsoft.AspNetCore.Components;
using Misadex.Web.Components.Fields;

namespace Misadex.Tests.Fields;

public sealed class RepeatedRowsTests : PageContext
{
    private sealed record Line(Guid Id, string Name);

    /// <summary>
    /// Copy builds a new list holding the same lines, so changing the current order's list leaves
    /// the read order's list untouched.
    /// </summary>
    private sealed record Order(List<Line> Lines)
    {
        public static Order Copy(Order order) => new(order.Lines.ToList());
    }

    /// <summary>
    /// Each row's content is just its item's Name.
    /// </summary>
    private static RenderFragment<RepeatedRow<Line>> Named => row => builder => builder.AddContent(0, row.Item.Name);

    /// <summary>A row's controls: up, down and remove where the rows move, else remove alone.</summary>
    private static AngleSharp.Dom.IElement Control(IRenderedComponent<IComponent> rows, int row, int which) =>
        rows.FindAll(".repeated-row:not(.repeated-row--removed) .repeated-row__controls")[row].QuerySelectorAll("button")[which];

    [Fact]
    public void Rows_are_added_removed_and_moved()
    {
        List<Line> lines = [new(Guid.NewGuid(), "Bread"), new(Guid.NewGuid(), "Milk")];
        IRenderedComponent<RepeatedRows<Line>> rows = Render<RepeatedRows<Line>>(parameters => parameters
            .Add(p => p.Items, lines)
            .Add(p => p.NewItem, () => new Line(Guid.NewGuid(), "Eggs"))
            .Add(p => p.ItemName, "line")
            .Add(p => p.Reorderable, true)
            .Add(p => p.RowContent, Named));

        // Bread, Milk becomes Bread, Milk, Eggs. Row 0's second button (down) gives Milk, Bread,
        // Eggs, and row 2's third button (remove) drops Eggs.
        rows.Find(".repeated-rows__add button").Click();
        Control(rows, 0, 1).Click();
        Control(rows, 2, 2).Click();

        // The list passed as Items is changed in place, and the rendered rows match it.
        Assert.Equal(["Milk", "Bread"], lines.Select(line => line.Name));
        Assert.Equal(["Milk", "Bread"], rows.FindAll(".repeated-row__content").Select(row => row.TextContent));
    }

    [Fact]
    public void Under_an_edited_record_the_rows_mark_new_and_removed_lines_and_restore_one()
    {
        Order read = new([new(Guid.NewGuid(), "Bread"), new(Guid.NewGuid(), "Milk")]);
        EditedRecord<Order> record = new EditedRecord<Order>(read, Order.Copy)
            .Lines("Lines", order => order.Lines, line => line.Id, line => line with { }, line => line.Member("Name", each => each.Name));
        IRenderedComponent<FieldArea> area = Render<FieldArea>(parameters => parameters
            .Add(p => p.Edited, record)
            .AddChildContent<RepeatedRows<Line>>(rows => rows
                .Add(p => p.Items, record.Current.Lines)
                .Add(p => p.NewItem, () => new Line(Guid.NewGuid(), "Eggs"))
                .Add(p => p.ItemName, "line")
                .Add(p => p.Lines, "Lines")
                .Add(p => p.Changed, () => { })
                .Add(p => p.RowContent, Named)));

        area.Find(".repeated-rows__add button").Click();
        // Without Reorderable, a row's only button is remove, so this removes Bread, which stays
        // shown as removed.
        Control(area, 0, 0).Click();

        Assert.True(record.Changed);
        Assert.Single(area.FindAll(".repeated-row--removed"));
        Assert.Single(area.FindAll(".line-mark--new"));
        // Restoring puts Bread back at the front of the current lines and clears the removed row.
        area.Find(".repeated-row--removed button").Click();
        Assert.Equal(["Bread", "Milk", "Eggs"], record.Current.Lines.Select(line => line.Name));
        Assert.Empty(area.FindAll(".repeated-row--removed"));
    }
}
