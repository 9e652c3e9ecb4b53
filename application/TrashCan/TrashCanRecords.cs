namespace Misadex.Application.TrashCan;

/// <summary>The entries of the trash can, kept in memory for the life of the process.</summary>
public sealed class TrashCanRecords
{
    private readonly Lock gate = new();
    private readonly List<TrashCanContents> entries = [];

    /// <summary>Keeps <paramref name="contents"/> as the newest entry.</summary>
    internal void Put(TrashCanContents contents)
    {
        lock (gate)
        {
            entries.Add(contents);
        }
    }

    /// <summary>The entries of which <paramref name="chosen"/> is true, newest first.</summary>
    internal IReadOnlyList<TrashCanEntry> Where(Func<TrashCanEntry, bool> chosen)
    {
        lock (gate)
        {
            return [.. Enumerable.Reverse(entries).Select(contents => contents.Entry).Where(chosen)];
        }
    }

    /// <summary>The entry <paramref name="id"/>; null where it is not in the trash can.</summary>
    internal TrashCanContents? Find(string id)
    {
        lock (gate)
        {
            return entries.Find(contents => contents.Entry.Id == id);
        }
    }

    /// <summary>Takes the entry <paramref name="id"/> out; answers whether it was there.</summary>
    internal bool Remove(string id)
    {
        lock (gate)
        {
            return entries.RemoveAll(contents => contents.Entry.Id == id) > 0;
        }
    }
}
