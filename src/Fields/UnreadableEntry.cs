namespace Misadex.Web.Components.Fields
{
    /// <summary>
    /// What a field announces to screen readers about an entry, and how often the entry
    /// happened, so that a repeated announcement is read again.
    /// </summary>
    internal sealed class UnreadableEntry
    {
        /// <summary>
        /// Counts entries since the last Forget; Turn flips on its parity.
        /// </summary>
        private int times;

        /// <summary>
        /// Alternates between "1" and "2" each time the entry happened, null before the
        /// first time.
        /// </summary>
        public string Turn => times == 0 ? null : times % 2 == 0 ? "2" : "1";

        /// <summary>
        /// What is to be announced, null when nothing is.
        /// </summary>
        public string Announcement { get; private set; }

        /// <summary>
        /// What was last announced, until it is edited or forgotten.
        /// </summary>
        public string Mark { get; private set; }

        /// <summary>
        /// Whether the last announcement is a correction.
        /// </summary>
        public bool Corrected { get; private set; }

        public void Happened()
        {
            times++;

            // The announcement was made, so that it is not read twice.
            Announcement = null;
        }

        /// <summary>
        /// Sets what is to be announced, and whether it is a correction.
        /// </summary>
        public void Announce(string announcement, bool corrected = false)
        {
            Announcement = announcement;
            Mark = announcement;
            Corrected = corrected;
        }

        /// <summary>
        /// Clears the <see cref="Mark"/>.
        /// </summary>
        public void Edited() => Mark = null;

        /// <summary>
        /// Starts over, as for a new entry.
        /// </summary>
        public void Forget()
        {
            times = 0;
            Announcement = null;
            Mark = null;
            Corrected = false;
        }
    }
}
