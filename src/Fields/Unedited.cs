/*
 * Answers every question about edits with no change, no conflict and no value, and ignores every
 * revert or keep.
 */
namespace Misadex.Web.Components.Fields
{
    /// <summary>
    /// The stand in for when no changes are followed.
    /// </summary>
    internal sealed class Unedited : IEditedRecord
    {
        /// <summary>
        /// Holding no state, one shared instance serves every field.
        /// </summary>
        public static Unedited Instance { get; } = new Unedited();

        public bool Changed => false;
        public bool HasConflicts => false;
        public IReadOnlyList<string> ChangedMeanwhileBy => Array.Empty<string>();

        public void Revert() { }
        public bool Compares(string name) => false;
        public bool MemberChanged(string name) => false;
        public object ReadValueOf(string name) => null;
        public bool InConflict(string name) => false;
        public bool ChangedByOther(string name) => false;
        public void KeepMine(string name) { }
    }
}
