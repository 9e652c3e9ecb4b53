/*
 * Tests render an EditedPage over an EditedRecord and check the tracking of edits against the
 * record as read. A changed field is marked, and clicking the mark restores the value that was
 * read. A save by another person, fed in through StoredMeanwhile while a member is changed, shows
 * a conflict naming who saved and what. The conflict is settled either by taking their value or by
 * keeping the local one, and in both cases it clears HasConflicts and the conflict block.
 */
using Misadex.Web.Components.Fields;

namespace Misadex.Tests.Fields;

/// <summary>
/// A one-member record with a settable Name, used as the edited type.
/// </summary>
public sealed class EditedPerson(string? name)
{
    public string? Name { get; set; } = name;
}

public sealed class EditedRecordTests : PageContext
{
    /// <summary>
    /// The second argument builds a separate copy of a person. Member registers Name by getter and
    /// setter, and the change, undo and conflict steps in these tests act on that registration.
    /// </summary>
    private static EditedRecord<EditedPerson> Record(string name) =>
        new EditedRecord<EditedPerson>(new(name), person => new(person.Name))
            .Member(nameof(EditedPerson.Name), person => person.Name, (person, value) => person.Name = value);

    /// <summary>
    /// Single throws unless exactly one button's text contains the words, so a missing or
    /// duplicated action fails the test.
    /// </summary>
    private static void Press(IRenderedComponent<EditedPage> page, string words) =>
        page.FindAll("button").Single(button => button.TextContent.Contains(words)).Click();

    [Fact]
    public void A_change_is_marked_on_its_field_and_undone_there()
    {
        EditedRecord<EditedPerson> record = Record("Ada");
        IRenderedComponent<EditedPage> page = Render<EditedPage>(parameters => parameters.Add(p => p.Record, record));

        page.Find("input").Input("Ava");
        Assert.True(record.Changed);

        // Clicking the change mark puts the read value back and clears Changed.
        page.Find(".field-changed").Click();
        Assert.False(record.Changed);
        Assert.Equal("Ada", record.Current.Name);
        Assert.Empty(page.FindAll(".field-changed"));
    }

    [Fact]
    public void Anothers_save_of_a_changed_member_is_settled_by_taking_theirs_or_keeping_mine()
    {
        EditedRecord<EditedPerson> record = Record("Ada");
        IRenderedComponent<EditedPage> page = Render<EditedPage>(parameters => parameters.Add(p => p.Record, record));

        page.Find("input").Input("Ava");
        // Bo's save of "Ida" arrives while Name is locally "Ava". The page is re-rendered so that
        // the conflict shows.
        record.StoredMeanwhile(new("Ida"), "Bo");
        page.Render(parameters => parameters.Add(p => p.Record, record));
        Assert.Equal(Words("Fields.ConflictNamed", "Bo", "Ida"), page.Find(".field-conflict__words").TextContent.Trim());

        Press(page, Words("Fields.TakeTheirs"));
        Assert.Equal("Ida", record.Current.Name);
        Assert.False(record.HasConflicts);
        Assert.Empty(page.FindAll(".field-conflict"));

        // A second round, after the first conflict is settled, checks that keeping the local value
        // also clears the conflict.
        page.Find("input").Input("Eva");
        record.StoredMeanwhile(new("Una"), "Bo");
        page.Render(parameters => parameters.Add(p => p.Record, record));
        Press(page, Words("Fields.KeepMine"));
        Assert.Equal("Eva", record.Current.Name);
        Assert.False(record.HasConflicts);
        Assert.Empty(page.FindAll(".field-conflict"));
    }
}
