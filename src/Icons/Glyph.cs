namespace Misadex.Web.Components.Icons;

/// <summary>One stock glyph - the token the stylesheet pins to a Font Awesome icon.</summary>
/// <remarks>
/// DESIGN.md §5.3: icons come from one library, Font Awesome, and a control names a stock icon rather
/// than naming a path or a raw class. This is the token that stock icon is held as. Use <see cref="Icon" /> to
/// render one.
/// </remarks>
public readonly record struct Glyph(string ClassName)
{
    /// <summary>circle-info: the page or section explains itself (the help control).</summary>
    public static Glyph Information { get; } = new("fas fa-circle-info");

    /// <summary>bars</summary>
    public static Glyph Menu { get; } = new("fas fa-bars");

    /// <summary>ellipsis-vertical</summary>
    public static Glyph ActionDrawer { get; } = new("fas fa-ellipsis-vertical");

    /// <summary>triangle-exclamation: development-database notice and root banner</summary>
    public static Glyph DevelopmentWarning { get; } = new("fas fa-triangle-exclamation");

    /// <summary>triangle-exclamation: attention banner</summary>
    public static Glyph Attention { get; } = new("fas fa-triangle-exclamation");

    /// <summary>triangle-exclamation: validation summary</summary>
    public static Glyph Warning { get; } = new("fas fa-triangle-exclamation");

    /// <summary>circle-check</summary>
    public static Glyph Positive { get; } = new("fas fa-circle-check");

    /// <summary>circle-dot</summary>
    public static Glyph Neutral { get; } = new("fas fa-circle-dot");

    /// <summary>circle-exclamation: failure banner and validation failure summary</summary>
    public static Glyph Failure { get; } = new("fas fa-circle-exclamation");

    /// <summary>user-secret</summary>
    public static Glyph ActingAs { get; } = new("fas fa-user-secret");

    /// <summary>sun: the light colour-mode menu row</summary>
    public static Glyph LightMode { get; } = new("fas fa-sun");

    /// <summary>moon: the dark colour-mode menu row</summary>
    public static Glyph DarkMode { get; } = new("fas fa-moon");

    /// <summary>
    /// circle-half-stroke: the colour-mode menu row that follows the operating system's setting
    /// rather than fixing light or dark.
    /// </summary>
    public static Glyph SystemColourMode { get; } = new("fas fa-circle-half-stroke");

    /// <summary>floppy-disk: save</summary>
    public static Glyph Save { get; } = new("fas fa-floppy-disk");

    /// <summary>plus: new</summary>
    public static Glyph New { get; } = new("fas fa-plus");

    /// <summary>xmark: cancel an edit</summary>
    public static Glyph Cancel { get; } = new("fas fa-xmark");

    /// <summary>plus: add</summary>
    public static Glyph Add { get; } = new("fas fa-plus");

    /// <summary>trash-can: remove from a list (not delete, which is Delete)</summary>
    public static Glyph Remove { get; } = new("fas fa-trash-can");

    /// <summary>trash-can: delete a record</summary>
    public static Glyph Delete { get; } = new("fas fa-trash-can");

    /// <summary>trash-can-arrow-up: restore a deactivated record</summary>
    public static Glyph Restore { get; } = new("fas fa-trash-can-arrow-up");

    /// <summary>xmark: dismiss a notification</summary>
    public static Glyph Dismiss { get; } = new("fas fa-xmark");

    /// <summary>xmark: close a dialog</summary>
    public static Glyph Close { get; } = new("fas fa-xmark");

    /// <summary>arrow-up-right-from-square: open in a new browser tab, so an expensive detail is reached without losing an unsaved edit elsewhere in the application (DESIGN.md section 14)</summary>
    public static Glyph NewTab { get; } = new("fas fa-arrow-up-right-from-square");

    /// <summary>hand-back-fist: keep the value whose language changed, across languages</summary>
    public static Glyph Keep { get; } = new("fa-regular fa-hand-back-fist");

    /// <summary>hand: decline to keep it; the stored value stands</summary>
    public static Glyph NotNow { get; } = new("fa-regular fa-hand");

    /// <summary>pen: edit</summary>
    public static Glyph Edit { get; } = new("fas fa-pen");

    /// <summary>circle-check: activate a deactivated record (the opposite of removing it)</summary>
    public static Glyph Activate { get; } = new("fas fa-circle-check");

    /// <summary>ban: deactivate a person, so they cannot sign in (DESIGN.md §16, §18). Never for a general trash can.</summary>
    public static Glyph Deactivate { get; } = new("fas fa-ban");

    /// <summary>arrows-rotate: reset a password (DESIGN.md §18: reset stands beside change)</summary>
    public static Glyph ResetPassword { get; } = new("fas fa-arrows-rotate");

    /// <summary>power-off: restart the whole application (DESIGN.md section 10)</summary>
    public static Glyph Restart { get; } = new("fas fa-power-off");

    /// <summary>key: change a password (DESIGN.md §18: change stands beside reset)</summary>
    public static Glyph ChangePassword { get; } = new("fas fa-key");

    /// <summary>eye: a control reveals what it hides (a password)</summary>
    public static Glyph Reveal { get; } = new("fas fa-eye");

    /// <summary>eye-slash: an already-revealed control hides it again</summary>
    public static Glyph Revealed { get; } = new("fas fa-eye-slash");

    /// <summary>pen-to-square: the owner could leave without saving (DESIGN.md §20.3)</summary>
    public static Glyph Unsaved { get; } = new("fas fa-pen-to-square");

    /// <summary>copy: put the value on the clipboard</summary>
    public static Glyph Copy { get; } = new("fas fa-copy");

    /// <summary>check: the value is on the clipboard</summary>
    public static Glyph Copied { get; } = new("fas fa-check");

    /// <summary>right-to-bracket: sign in (DESIGN.md section 13.6)</summary>
    public static Glyph SignIn { get; } = new("fas fa-right-to-bracket");

    /// <summary>right-from-bracket: sign out (DESIGN.md section 13.6)</summary>
    public static Glyph SignOut { get; } = new("fas fa-right-from-bracket");

    /// <summary>arrow-left: a heading's step back to the contents screen (DESIGN.md section 13.2)</summary>
    public static Glyph Back { get; } = new("fas fa-arrow-left");

    /// <summary>
    /// chevron-down: a control that opens more of what it sits under. It shares no class with
    /// Disclosure, so the two can be told apart in the markup.
    /// </summary>
    public static Glyph More { get; } = new("fas fa-chevron-down");

    /// <summary>
    /// chevron-right: a row that discloses further detail. It draws the same class as Unfold, so
    /// equality between the two tokens holds, because a record struct compares by its class name.
    /// </summary>
    public static Glyph Disclosure { get; } = new("fas fa-chevron-right");

    /// <summary>arrow-right: a navigation row that goes somewhere</summary>
    public static Glyph Opens { get; } = new("fas fa-arrow-right");

    /// <summary>
    /// arrow-up: a value went up. The arrow tells the direction without relying on colour alone.
    /// </summary>
    public static Glyph Increase { get; } = new("fas fa-arrow-up");

    /// <summary>
    /// arrow-down: a value went down, paired with Increase.
    /// </summary>
    public static Glyph Decrease { get; } = new("fas fa-arrow-down");

    /// <summary>chevron-right: a collapsed section's control, which expands when activated</summary>
    public static Glyph Unfold { get; } = new("fas fa-chevron-right");

    /// <summary>angles-down: show every item a list trims below its first few</summary>
    public static Glyph ShowAll { get; } = new("fas fa-angles-down");

    /// <summary>angles-up: show those first few again</summary>
    public static Glyph ShowLess { get; } = new("fas fa-angles-up");

    /// <summary>
    /// caret-up: move an item one place earlier in an ordered list.
    /// </summary>
    public static Glyph MoveUp { get; } = new("fas fa-caret-up");

    /// <summary>
    /// caret-down: move an item one place later, the counterpart of MoveUp.
    /// </summary>
    public static Glyph MoveDown { get; } = new("fas fa-caret-down");
    /// <summary>
    /// calendar-days: opens a date picker.
    /// </summary>
    public static Glyph Calendar { get; } = new("fas fa-calendar-days");

    /// <summary>
    /// clock: opens a time picker.
    /// </summary>
    public static Glyph Clock { get; } = new("fas fa-clock");

    /// <summary>
    /// angle-left: step back one period in a date or page sequence.
    /// </summary>
    public static Glyph Previous { get; } = new("fas fa-angle-left");

    /// <summary>
    /// angle-right: step forward one period, the counterpart of Previous.
    /// </summary>
    public static Glyph Next { get; } = new("fas fa-angle-right");

    /// <summary>
    /// calendar-day: jump to the current day.
    /// </summary>
    public static Glyph Today { get; } = new("fas fa-calendar-day");

    /// <summary>
    /// hourglass-half: something not yet confirmed.
    /// </summary>
    public static Glyph Tentative { get; } = new("fas fa-hourglass-half");

    /// <summary>
    /// thumbtack: the item held in focus.
    /// </summary>
    public static Glyph InFocus { get; } = new("fas fa-thumbtack");

    /// <summary>
    /// circle-notch: work in progress. The class carries no spin, so any motion has to come from
    /// the stylesheet.
    /// </summary>
    public static Glyph Busy { get; } = new("fas fa-circle-notch");

    /// <summary>filter: the funnel that opens a column's filter</summary>
    public static Glyph Filter { get; } = new("fas fa-filter");

    /// <summary>filter-circle-xmark: a filter is applied; the second state of the one funnel, so it
    /// keeps the open control's place and size rather than adding an icon beside it</summary>
    public static Glyph ClearFilter { get; } = new("fas fa-filter-circle-xmark");

    /// <summary>sort: a column header that could be sorted has no sort applied</summary>
    public static Glyph Sortable { get; } = new("fas fa-sort");

    /// <summary>arrow-down-short-wide: the list came from here; selecting it again reverses it</summary>
    public static Glyph SortAscending { get; } = new("fas fa-arrow-down-short-wide");

    /// <summary>arrow-down-wide-short: the list came from here; selecting it again reverses it</summary>
    public static Glyph SortDescending { get; } = new("fas fa-arrow-down-wide-short");

    /// <summary>shoe-prints: one log entry, the finest-grained of normal progress narration</summary>
    public static Glyph LogTrace { get; } = new("fas fa-shoe-prints");

    /// <summary>bug: one log entry, narration a developer reads while chasing a specific problem</summary>
    public static Glyph LogDebug { get; } = new("fas fa-bug");

    /// <summary>circle-xmark: one log entry, the server's recovered-from-an-exception level</summary>
    public static Glyph LogError { get; } = new("fas fa-circle-xmark");

    /// <summary>burst: one log entry, the most serious the server reports</summary>
    public static Glyph LogCritical { get; } = new("fas fa-burst");

    /// <summary>arrows-down-to-line: newest entries' place in the default direction (at the bottom)</summary>
    public static Glyph Newest { get; } = new("fas fa-arrows-down-to-line");

    /// <summary>arrows-up-to-line: newest entries' place in the reversed direction (at the top)</summary>
    public static Glyph NewestAbove { get; } = new("fas fa-arrows-up-to-line");

    /// <summary>eraser: clear the log view</summary>
    public static Glyph ClearView { get; } = new("fas fa-eraser");

    /// <summary>arrows-left-right-to-line: show the whole width where the column is too narrow to read</summary>
    public static Glyph FitWidth { get; } = new("fas fa-arrows-left-right-to-line");

    /// <summary>magnifying-glass-plus: show the full text where the column's width cut it short</summary>
    public static Glyph ActualSize { get; } = new("fas fa-magnifying-glass-plus");

    /// <summary>keyboard: the keyboard-navigation control that opens its diagram (DESIGN.md section 19.2)</summary>
    public static Glyph Keyboard { get; } = new("fas fa-keyboard");

    /// <summary>circle-question: the open-the-help-contents control (DESIGN.md section 24.5)</summary>
    public static Glyph Help { get; } = new("fas fa-circle-question");

    /// <summary>upload: import a database backup</summary>
    public static Glyph Upload { get; } = new("fas fa-upload");

    /// <summary>download: export a database backup</summary>
    public static Glyph Download { get; } = new("fas fa-download");

    /// <summary>chart-column: the extents of an unbounded permission, an organisation's storage limits</summary>
    public static Glyph Statistics { get; } = new("fas fa-chart-column");

    /// <summary>camera: the person's own photograph (DESIGN.md §16, section 28.13)</summary>
    public static Glyph Camera { get; } = new("fas fa-camera");

    /// <summary>house: the Home destination of the navigation drawer (DESIGN.md section 13.7)</summary>
    public static Glyph Home { get; } = new("fas fa-house");

    /// <summary>magnifying-glass: the Search destination of the navigation drawer</summary>
    public static Glyph Search { get; } = new("fas fa-magnifying-glass");

    /// <summary>bell: the Notifications destination of the navigation drawer</summary>
    public static Glyph Notifications { get; } = new("fas fa-bell");

    /// <summary>circle-user: the Account destination of the navigation drawer</summary>
    public static Glyph Account { get; } = new("fas fa-circle-user");

    /// <summary>bold: the rich-text editor's bold mark (DESIGN.md section 25.1)</summary>
    public static Glyph Bold { get; } = new("fas fa-bold");

    /// <summary>italic: the rich-text editor's italic mark</summary>
    public static Glyph Italic { get; } = new("fas fa-italic");

    /// <summary>underline: the rich-text editor's underline mark</summary>
    public static Glyph Underline { get; } = new("fas fa-underline");

    /// <summary>strikethrough: the rich-text editor's strikethrough mark</summary>
    public static Glyph Strikethrough { get; } = new("fas fa-strikethrough");

    /// <summary>heading: the rich-text editor's heading block</summary>
    public static Glyph Heading { get; } = new("fas fa-heading");

    /// <summary>paragraph: the rich-text editor's subheading block</summary>
    public static Glyph Subheading { get; } = new("fas fa-paragraph");

    /// <summary>list-ul, the rich-text editor's bulleted list</summary>
    public static Glyph BulletedList { get; } = new("fas fa-list-ul");

    /// <summary>list-ol, the rich-text editor's numbered list</summary>
    public static Glyph NumberedList { get; } = new("fas fa-list-ol");

    /// <summary>indent</summary>
    public static Glyph Indent { get; } = new("fas fa-indent");

    /// <summary>outdent</summary>
    public static Glyph Outdent { get; } = new("fas fa-outdent");

    /// <summary>quote-right, the rich-text editor's block quote</summary>
    public static Glyph Quote { get; } = new("fas fa-quote-right");

    /// <summary>code, the rich-text editor's code block</summary>
    public static Glyph Code { get; } = new("fas fa-code");

    /// <summary>link</summary>
    public static Glyph Link { get; } = new("fas fa-link");

    /// <summary>link-slash</summary>
    public static Glyph Unlink { get; } = new("fas fa-link-slash");

    /// <summary>font: the editor's text colour</summary>
    public static Glyph TextColour { get; } = new("fas fa-font");

    /// <summary>highlighter: the editor's text highlight</summary>
    public static Glyph Highlight { get; } = new("fas fa-highlighter");

    /// <summary>image: an editor picture</summary>
    public static Glyph Picture { get; } = new("fas fa-image");

    /// <summary>table: an editor table</summary>
    public static Glyph Table { get; } = new("fas fa-table");

    /// <summary>text-slash: remove the formatting already applied</summary>
    public static Glyph ClearFormatting { get; } = new("fas fa-text-slash");

    /// <summary>rotate-left</summary>
    public static Glyph Undo { get; } = new("fas fa-rotate-left");

    /// <summary>rotate-right</summary>
    public static Glyph Redo { get; } = new("fas fa-rotate-right");

    /// <summary>arrow-down-long, a row below</summary>
    public static Glyph RowAdd { get; } = new("fas fa-arrow-down-long");

    /// <summary>arrow-right-long, a column to the right</summary>
    public static Glyph ColumnAdd { get; } = new("fas fa-arrow-right-long");

    /// <summary>grip-lines, remove the row</summary>
    public static Glyph RowDelete { get; } = new("fas fa-grip-lines");

    /// <summary>table-columns, remove the column</summary>
    public static Glyph ColumnDelete { get; } = new("fas fa-table-columns");

    /// <summary>A person a steward has deactivated (DESIGN.md §16, §30.2).</summary>
    public static Glyph Deactivated { get; } = new("fas fa-user-slash");

    /// <summary>A person a steward has not yet let in (DESIGN.md §16, §30.2).</summary>
    public static Glyph NoAccess { get; } = new("fas fa-user-clock");

    /// <summary>users: the people, the people themselves or the people given access (DESIGN.md §16, §30.2)</summary>
    public static Glyph People { get; } = new("fas fa-users");

    /// <summary>user: one person (DESIGN.md §30.2)</summary>
    public static Glyph Person { get; } = new("fas fa-user");

    /// <summary>sliders: account preferences (DESIGN.md §16, §30.3)</summary>
    public static Glyph Preferences { get; } = new("fas fa-sliders");

    /// <summary>user-shield: what a person may do (DESIGN.md §16, §30.2, §30.4)</summary>
    public static Glyph Access { get; } = new("fas fa-user-shield");

    /// <summary>sliders: what may be done, in list configuration (DESIGN.md §15, §30.4)</summary>
    public static Glyph AccessSettings { get; } = new("fas fa-sliders");
}
