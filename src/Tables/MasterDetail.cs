using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Misadex.Web.Components.Tables;

/// <summary>
/// A list column and a detail beside it, with a RowList inside: the two always go together, and neither
/// is worth anything without the other, so they are the one component (Design Manual §6, Master and
/// detail; Architecture §7).
/// 
/// <para>
/// Nothing is chosen at first, and the detail then says what to do; choosing a row fills it, in place on
/// a wide screen and a full screen to itself on a narrow one, where Back returns to the list — all in
/// CSS, the detail simply always present. There is no edit or add in it: those are a detail page in
/// their own right, with their own route and their own Back (§6, Editing and creating records).
/// </para>
/// </summary>
/// <typeparam name="TItem">The record, as the RowList below names it.</typeparam>
public sealed class MasterDetail<TItem> : ComponentBase, IRowChooser, IMasterDetailAddress, IAsyncDisposable
   where TItem : class
{
   // ---- the two to give it ----
   [Inject] private NavigationManager Navigation { get; set; } = null!;

   /// <summary>
   /// Only the imported module's functions are called through it; nothing runs here until the first
   /// interactive render, since prerendering has no JavaScript.
   /// </summary>
   [Inject] private IJSRuntime JavaScript { get; set; } = null!;

   private const string Module = "./_content/Misadex.Web.Components/misadex.js";

   /// <summary>The RowList beside the detail — its Columns; the detail is the Detail fragment below.</summary>
   [Parameter]
   [EditorRequired]
   public RenderFragment? List { get; set; }

   /// <summary>
   /// The detail: drawn for the item chosen, in the RowList's own content, so any record's fields render
   /// here just as in the list, and the item is what it is given (§5.4 — a fragment, not a component).
   /// </summary>
   [Parameter]
   [EditorRequired]
   public RenderFragment<TItem>? Detail { get; set; }

   /// <summary>What the detail says while nothing is chosen: the empty state that invites the choice.</summary>
   [Parameter]
   [EditorRequired]
   public RenderFragment? NothingChosen { get; set; }

   /// <summary>Who has chosen, from the page — so it survives a refresh, and the page can do something by it (§5.3).</summary>
   [Parameter]
   public TItem? Chosen { get; set; }

   /// <summary>
   /// Raised for every choice made or given up here, with null on giving up; a choice the page sets
   /// through Chosen does not raise it.
   /// </summary>
   [Parameter] public EventCallback<TItem> ChosenChanged { get; set; }

   /// <summary>How much of the room the list takes; the detail takes the rest, so the choice is kept where one is asked for.</summary>
   [Parameter]
   public ColumnShare ListShare { get; set; }

   /// <summary>
   /// Whether the detail stays beside the list on a screen a detail for its own alone would be cut short
   /// on — the address, a walk around beside the lists, a set of particulars too long to let go — at the
   /// cost of the list's width. On decides the page, not the room: there is no JavaScript to measure the
   /// panels by, and what fits depends on the rows (a long name could be cut off side by side as readily
   /// as in turn), so the page says where it belongs and the width to give each, and in a sidebar the
   /// width is the call to make (Architecture §9, What is measured and what is not).
   /// </summary>
   [Parameter]
   public bool KeepDetailInView { get; set; }

   // ---- the address ----

   /// <summary>
   /// What names each choice — its code, or the value its row choice gives the page — when the choice
   /// belongs in the address (Design Manual §5.3; Architecture §9); null for a detail that is no page of
   /// its own's to have been chosen. Every choice needs one that is unique among the rows it can be
   /// between.
   /// </summary>
   [Parameter]
   public Func<TItem, string>? AddressKey { get; set; }

   /// <summary>The name of the query parameter the choice is held under, where AddressKey says it is that page's: "chosen" by default.</summary>
   [Parameter]
   public string QueryName { get; set; } = "chosen";

   /// <summary>The address the detail around this one puts its choice in; null in a detail that stands at the top.</summary>
   [CascadingParameter]
   private IMasterDetailAddress? Around { get; set; }

   /// <summary>
   /// The parameter the choice is held in, or null where it is left to the detail around — a choice of
   /// more than one level writes the whole statement there, and a second write of its own would race it.
   /// </summary>
   string? IMasterDetailAddress.QueryName => UsesAddress ? QueryName : null;

   /// <summary>Whether the choice is put into the address: a key to name it by, and a parameter to hold it.</summary>
   private bool UsesAddress => AddressKey is not null && !string.IsNullOrWhiteSpace(QueryName);

   // ---- private state ----
   private ElementReference root;
   /// <summary>
   /// Null until the first interactive render has imported the module, and stays null under
   /// prerendering, so every call through it checks first.
   /// </summary>
   private IJSObjectReference? script;
   /// <summary>
   /// Set by the RowList when it attaches; only one list is held, and a second different one
   /// throws.
   /// </summary>
   private IChoosableList? list;

   /// <summary>Who is chosen: what the page gave, at first, and then whatever is chosen here and chosen away.</summary>
   private TItem? chosen;

   /// <summary>What the page last gave, so a change in what it gave is told from our own choosing.</summary>
   private TItem? chosenAsGiven;

   /// <summary>The choice as a row of the list, so it can be put back where it was and the page need not hold the row too.</summary>
   private object? lastKey;

   /// <summary>Wanted in its detail, the next render — the row to choose is not made at the time of the click.</summary>
   private bool choiceToShow;

   /// <summary>Whether the detail is drawn where a screen is too narrow for it beside the list, read at the last render: set there, compared after a render.</summary>
   private bool? detailDrawn;

   /// <summary>The choice the address held when the page came, looked for once the rows are here: the choice is a row's, and a page's rows may be some way off.</summary>
   private string? addressKeyPending;

   /// <summary>Whether the last choice left an entry in the history of its own, so that Back only goes back when it is one of ours: it was not there at the first.</summary>
   private bool historyAdded;
   /// <summary>
   /// Gives the text of the button that goes back to the list, under "MasterDetail.BackToList".
   /// </summary>
   [Inject] private IStringLocalizer<ComponentText> Text { get; set; } = null!;

   /// <summary>A unique id for the drawn element, so its root can be told from another's on the page.</summary>
   private string Id { get; } = ElementIds.Next("master-detail");

   /// <summary>Whether the detail is drawn: always where a screen has room for it; on a narrow one, only once there is a row to choose — with none there is no name to go under "Back to the list".</summary>
   private bool ShowsDetail => chosen is not null || list is null || list.HasRows || list.IsBusy;

   // ---- the shape, as classes ----

   /// <summary>The root's classes: the widths, once there are two panels to share the room between.</summary>
   private string RootClass => $"master-detail master-detail--{(ListShare switch
   {
      ColumnShare.TwoFifths => "two-fifths",
      ColumnShare.Half => "half",
      _ => "third",
   })}{(KeepDetailInView ? " master-detail--detail-in-view" : string.Empty)}";
   /// <summary>
   /// The chosen modifier is what the stylesheet keys the full-screen detail on, on a narrow
   /// screen.
   /// </summary>
   private string DetailClass => chosen is null
       ? "master-detail__detail"
       : "master-detail__detail master-detail__detail--chosen";

   /// <summary>Whether the detail is drawn this render, remembered so a change in the list can tell whether it is still right.</summary>
   private bool DrawsDetail()
   {
      // Remembered so that ListChanged can re-render only when the answer has turned since this
      // render.
      this.detailDrawn = this.ShowsDetail;
      return this.detailDrawn.Value;
   }

   /// <summary>The key of the row chosen, where there is a list to ask; null otherwise.</summary>
   object? IRowChooser.ChosenKey =>
       this.chosen is not null && this.list is not null ? this.list.KeyOf(this.chosen) : null;

   // ---- draw ----
   protected override void OnInitialized()
   {
      // With no key or no parameter name the address is never read or written, and no handler is
      // hooked, so DisposeAsync's unhook is harmless.
      if (UsesAddress)
      {
         // The choice the address came holding, kept until the rows it names are here to be its.
         this.addressKeyPending = this.FromAddress();
         // Unhooked in DisposeAsync; otherwise the navigation manager would keep this component
         // alive and call it after it has gone.
         Navigation.LocationChanged += AddressChanged;
      }
   }

   /// <summary>
   /// Runs on every render of the parent, so what follows must hold up when repeated with the same
   /// values.
   /// </summary>
   protected override void OnParametersSet()
   {
      // Checked here and not in the constructor, because parameters are only set from this point
      // on.
      if (List is null || Detail is null || NothingChosen is null)
      {
         throw new InvalidOperationException(
             "A MasterDetail is given its List, the Detail it draws for the item chosen, and what it says "
             + "while NothingChosen: an empty pane beside a list looks broken (Design Manual §6, Master and detail).");
      }

      // The choice put into the address up a level names its whole statement there, with the choice the
      // detail around this one made within it — whichever of the two rendered last's own address from
      // here a refresh could open on the other. The right one is named once, there.
      if (UsesAddress && Around?.QueryName is { } around
         && string.Equals(around, this.QueryName, StringComparison.OrdinalIgnoreCase))
      {
         // Two levels under one name would each read the other's key out of the same query value.
         throw new InvalidOperationException(
             "A MasterDetail in the detail of another puts its choice in the address under a query parameter "
             + $"of its own: the one around it already holds ?{around}=, and the two would choose each other's "
             + "rows. Give this one another QueryName.");
      }

      // The page holds the choice (Design Manual §5.3, State that is the page's to hold): take what
      // it gives.
      if (!ReferenceEquals(this.Chosen, this.chosenAsGiven))
      {
         // Compared by reference, so a new instance of the same record counts as a new choice and
         // rewrites the address.
         this.chosen = this.Chosen;
         if (this.chosen is not null && this.list is not null)
         {
            this.lastKey = this.list.KeyOf(this.chosen);
         }

         // Replaces the entry and never adds one: a choice the page gives is not a step for Back
         // to undo.
         this.WriteAddress(false);
      }

      // Recorded after the comparison, so a page that keeps giving the same item never overrides a
      // choice made here since.
      this.chosenAsGiven = this.Chosen;
   }

   protected override async Task OnAfterRenderAsync(bool firstRender)
   {
      // Prerendering has no JavaScript, so the module is imported only on the first interactive
      // render.
      if (firstRender && RendererInfo.IsInteractive)
      {
         // By the first render the List has been drawn, and a RowList in it has attached, so a
         // null here means there is none.
         if (this.list is null)
         {
            throw new InvalidOperationException(
                $"A MasterDetail holds a RowList of its own items, {typeof(TItem).Name}, in its List: "
                + "there is no row to choose without one.");
         }

         this.script = await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);
         await this.script.InvokeVoidAsync("watchMasterDetail", this.root);
      }

      // Runs after the render that drew the new detail, so the script finds the chosen pane in the
      // DOM.
      if (this.choiceToShow && this.script is not null)
      {
         // Cleared before the await, so a render that starts during the call does not show the
         // same choice twice.
         this.choiceToShow = false;
         await this.script.InvokeVoidAsync("showMasterDetail", this.root);
      }
   }

   /// <summary>
   /// The list and the detail side by side: the list is given this as its chooser, and the detail is
   /// given none, so a RowList inside the detail chooses nothing here.
   /// </summary>
   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      // IsFixed: the value is this component and never changes, so descendants are not re-rendered
      // for it.
      builder.OpenComponent<CascadingValue<IRowChooser>>(0);
      builder.AddComponentParameter(1, "Value", (IRowChooser)this);
      builder.AddComponentParameter(2, "IsFixed", true);
      builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(panes =>
      {
         panes.OpenElement(4, "div");
         panes.AddAttribute(5, "class", this.RootClass);
         panes.AddAttribute(6, "id", this.Id);
         panes.AddElementReferenceCapture(7, value => this.root = value);

         panes.OpenElement(8, "div");
         panes.AddAttribute(9, "class", "master-detail__list");
         panes.AddContent(10, this.List);
         panes.CloseElement();

         // The detail gets a null chooser, so a RowList nested inside it neither attaches here nor
         // chooses the outer item.
         panes.OpenComponent<CascadingValue<IRowChooser>>(12);
         panes.AddComponentParameter(13, "Value", (IRowChooser?)null);
         panes.AddComponentParameter(14, "IsFixed", true);
         panes.AddComponentParameter(15, "ChildContent", (RenderFragment)(address =>
         {
            address.OpenComponent<CascadingValue<IMasterDetailAddress>>(16);
            address.AddComponentParameter(17, "Value", (IMasterDetailAddress)this);
            address.AddComponentParameter(18, "IsFixed", true);
            address.AddComponentParameter(19, "ChildContent", (RenderFragment)(part =>
            {
               // Marks everything in the detail as subordinate to this component.
               part.OpenComponent<CascadingValue<SubordinatePart>>(20);
               part.AddComponentParameter(21, "Value", SubordinatePart.Instance);
               part.AddComponentParameter(22, "IsFixed", true);
               part.AddComponentParameter(23, "ChildContent", (RenderFragment)(detail =>
               {
                  // Defer keeps the detail from being built until it is reached.
                  detail.AddContent(24, Deferred(this.DetailPane));
               }));
               part.CloseComponent();
            }));
            address.CloseComponent();
         }));
         panes.CloseComponent();

         panes.CloseElement();
      }));
      builder.CloseComponent();
   }

   /// <summary>The detail pane: the chosen item under a way back to the list, or what is said while nothing is chosen.</summary>
   private RenderFragment DetailPane => builder =>
   {
      // With no rows yet on a narrow screen the pane is left out altogether: no choice is
      // possible, so there is nothing to show.
      if (!this.DrawsDetail())
      {
         return;
      }

      builder.OpenElement(25, "div");
      builder.AddAttribute(26, "class", this.DetailClass);
      var item = this.chosen;
      if (item is not null)
      {
         builder.OpenElement(27, "div");
         builder.AddAttribute(28, "class", "master-detail__back");
         builder.OpenComponent<Button>(29);
         builder.AddComponentParameter(30, "Kind", (ButtonKind?)ButtonKind.Neutral);
         // The glyph and label make the button's meaning clear to sighted and screen-reader users
         // alike.
         builder.AddComponentParameter(31, "Glyph", (Glyph?)Glyph.Back);
         builder.AddComponentParameter(32, "type", "button");
         builder.AddComponentParameter(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.BackAsync));
         builder.AddComponentParameter(34, "ChildContent", (RenderFragment)(label =>
         {
            label.AddContent(35, this.Text["MasterDetail.BackToList"].Value);
         }));
         builder.CloseComponent();
         builder.CloseElement();
         // The Detail fragment is checked non-null in OnParametersSet, before any render.
         builder.AddContent(36, this.Detail!(item));
      }
      else
      {
         builder.OpenElement(37, "div");
         builder.AddAttribute(38, "class", "empty-state master-detail__nothing");
         builder.AddContent(39, this.NothingChosen);
         builder.CloseElement();
      }

      builder.CloseElement();
   };

   // -------------------------------------------------------------------- the chooser
   /// <summary>The RowList beside the detail, kept: drawn just now, its rows are read here.</summary>
   void IRowChooser.Attach(IChoosableList attaching)
   {
      // The chosen row is cast to TItem in ChooseAsync, so a list of another type is refused here
      // before that cast could fail.
      if (attaching.ItemType != typeof(TItem))
      {
         throw new InvalidOperationException(
             $"A MasterDetail of {typeof(TItem).Name} holds a RowList of {typeof(TItem).Name}, not of "
             + $"{attaching.ItemType.Name}: the row chosen is the item shown.");
      }

      if (this.list is not null && !ReferenceEquals(this.list, attaching))
      {
         throw new InvalidOperationException(
             "A MasterDetail holds one RowList: the row chosen in it is the item shown beside it.");
      }

      // A list that attaches after the page has given a choice still gets its key recorded, so
      // focus can return to that row.
      this.list = attaching;
      if (this.chosen is not null)
      {
         this.lastKey = this.list.KeyOf(this.chosen);
      }
   }

   void IRowChooser.Detach(IChoosableList detaching)
   {
      if (ReferenceEquals(this.list, detaching))
      {
         // Only the list held is dropped; a stale detach from another list leaves the current one
         // in place.
         this.list = null;
      }
   }

   /// <summary>
   /// The list's rows changed, or its busy: resolve an address held waiting for its row, where the page
   /// supplied it; and say, where the detail is shown on a narrow screen only once a row is there to
   /// choose (design manual 6) — which the list's busy says, where the addressed choice is being looked
   /// for.
   /// </summary>
   void IRowChooser.ListChanged()
   {
      // A key held from the address is resolved first, so ShowsDetail below reads the choice it
      // gives.
      var before = this.chosen;
      this.ResolveAddress();
      // Re-renders only when the choice or the drawn state has changed since the last render, so the
      // list's own updates do not cause renders here.
      if (!ReferenceEquals(before, this.chosen) || (this.detailDrawn is { } drawn && drawn != this.ShowsDetail))
      {
         this.StateHasChanged();
      }
   }

   /// <summary>Whether the row under this key is the one chosen.</summary>
   bool IRowChooser.IsChosen(object key) =>
       this.chosen is not null && this.list is not null && Equals(this.list.KeyOf(this.chosen), key);

   /// <summary>A row is chosen: its detail is shown beside it from the next render.</summary>
   async Task IRowChooser.ChooseAsync(object item)
   {
      // Replacing one choice with another does not add a history entry; only the first choice
      // after none does, so one Back returns to the list.
      var beside = chosen is not null;
      this.chosen = (TItem)item;
      this.lastKey = this.list?.KeyOf(this.chosen);
      // Makes the next OnAfterRenderAsync call showMasterDetail once the new detail is drawn.
      this.choiceToShow = true;
      this.WriteAddress(addEntry: !beside);
      await this.ChosenChanged.InvokeAsync(this.chosen);
      this.StateHasChanged();
   }

   /// <summary>
   /// The narrow screens' way back to the list (the manual's §6); on the wide screens there is nothing
   /// to go back from, and the button is the list's.
   /// </summary>
   private async Task BackAsync()
   {
      // Taken before the choice is cleared, so focus can go back to the row that was open.
      var from = this.lastKey;
      this.chosen = null;
      if (UsesAddress)
      {
         if (this.historyAdded && this.script is not null)
         {
            // The choice was put into the history of its own, so the way back to the list is its
            // Back: the address stops at the list, wherever the page has come from.
            this.historyAdded = false;
            // Going back in the history makes the LocationChanged handler see no key and clear the
            // choice, which is already null here.
            await this.script.InvokeVoidAsync("goBack");
         }
         else
         {
            // Replaces the entry with the address without the key, so Back still leaves the page
            // as before.
            this.WriteAddress(addEntry: false);
         }
      }

      await this.ChosenChanged.InvokeAsync(null);
      if (from is not null)
      {
         // Focus returns to the row that was open, so keyboard users are not left at the top of
         // the page.
         this.list?.FocusRow(from);
      }
   }

   // -------------------------------------------------------------------- the address

   /// <summary>The choice the address holds, looked for in the rows to come; null where it names none.</summary>
   private string? FromAddress()
   {
      // Navigation.Uri is absolute, so new Uri cannot fail on a relative address.
      var query = QueryHelpers.ParseQuery(new Uri(Navigation.Uri).Query);
      return query.TryGetValue(QueryName, out var code) ? code.ToString() : null;
   }

   /// <summary>
   /// Puts the choice into the address under its parameter, where AddressKey says it belongs there
   /// (Design Manual §5.3). A choice gained is an entry added to the history, so Back takes the way
   /// back to what is behind it; a choice cannot be given up by Back, but the question can, and the
   /// address is then the detail's alone to say so.
   /// </summary>
   private void WriteAddress(bool addEntry)
   {
      if (!UsesAddress)
      {
         return;
      }

      // A null key makes GetUriWithQueryParameter drop the parameter from the address altogether.
      var key = this.chosen is null ? null : AddressKey!(this.chosen);
      var uri = Navigation.GetUriWithQueryParameter(QueryName, key);
      // Nothing is navigated when the address would not change, so giving the same choice twice
      // adds no history.
      if (uri == Navigation.Uri)
      {
         return;
      }

      var wantsEntry = addEntry && key is not null;
      // Clearing the choice never adds an entry, since wantsEntry needs a key.
      Navigation.NavigateTo(uri, forceLoad: false, replace: !wantsEntry);

      // An entry added here is there for Back to come back to, so a narrow-screen Back goes to it rather
      // than taking a step out of all of it; without one, the address is the page's and Back is its own.
      this.historyAdded = wantsEntry || (this.historyAdded && key is not null);
   }

   /// <summary>
   /// Back and Forward move the address, and a choice in it is taken from there; a page's own write is a
   /// write of its own, and the page it belongs to has found what is there to be.
   /// </summary>
   private void AddressChanged(object? sender, LocationChangedEventArgs args)
   {
      // Also runs after this component's own navigation; there the key matches the choice and the
      // method returns at once.
      var key = this.FromAddress();
      var named = this.chosen is null ? null : AddressKey!(this.chosen);
      if (key == named)
      {
         return;
      }

      if (key is null)
      {
         // Back to before the choice: the detail stands by itself, as the page came.
         var from = this.lastKey;
         this.chosen = null;
         this.historyAdded = false;
         // LocationChanged may fire outside the renderer's sync context, so the state change is
         // marshalled through InvokeAsync.
         _ = this.InvokeAsync(async () =>
         {
            await this.ChosenChanged.InvokeAsync(null);
            this.StateHasChanged();
            if (from is not null)
            {
               this.list?.FocusRow(from);
            }
         });
      }
      else
      {
         // A different choice, said by the address itself: looked for among the rows.
         this.addressKeyPending = key;
         // Resolved on the renderer's context, since it reads the list and sets the choice.
         _ = this.InvokeAsync(() =>
         {
            this.ResolveAddress();
            this.StateHasChanged();
         });
      }
   }

   /// <summary>
   /// Chooses the row the address names, once there is one to be named — the page asking after rows of
   /// its own is what delays it; while the list is busy or has no rows yet, the name is kept to look for
   /// again.
   /// </summary>
   private void ResolveAddress()
   {
      // The key may name a row that has not loaded yet; it is kept until the list has rows and is
      // not busy.
      var named = this.addressKeyPending;
      if (named is null || this.list is null || this.AddressKey is null)
      {
         return;
      }

      // Keys are compared with ordinal string equality, so the address key must match exactly,
      // case included.
      var item = this.list.ItemsGiven.OfType<TItem>().FirstOrDefault(item => this.AddressKey(item) == named);
      if (item is null)
      {
         // Given up only once the list has finished loading and still lacks the row; until then
         // the key waits.
         if (!this.list.IsBusy && this.list.HasRows)
         {
            // The rows are there and none of them is it: whatever is chosen is the page's to say, where
            // the page asks after rows of its own — till then there is one to wait for.
            this.addressKeyPending = null;
         }

         return;
      }

      // Cleared before choosing, so a later ListChanged does not choose this same row again.
      this.addressKeyPending = null;
      if (ReferenceEquals(item, this.chosen))
      {
         return;
      }

      this.chosen = item;
      this.lastKey = this.list.KeyOf(item);
      // Not awaited: this runs from synchronous callers.
      _ = this.ChosenChanged.InvokeAsync(item);
   }

   /// <summary>
   /// The detail, deferred: nothing is asked of the page behind a choice that was never made — the page
   /// a detail belongs to is a full one of its own's, and loading one of those is not decided at the
   /// master of a master/detail (Design Manual §5.3).
   /// </summary>
   private static RenderFragment Deferred(RenderFragment content) =>
       builder =>
       {
          // Sequence numbers start again at 0, which is fine because this fragment has its own
          // frame.
          builder.OpenComponent<Defer>(0);
          builder.AddComponentParameter(1, nameof(Defer.ChildContent), content);
          builder.CloseComponent();
       };

   /// <summary>Dispose the JavaScript the tracking uses, if it was said to be used.</summary>
   public async ValueTask DisposeAsync()
   {
      // Unhooked even when the script never loaded, since OnInitialized may have hooked it without
      // any render.
      Navigation.LocationChanged -= AddressChanged;
      if (this.script is null)
      {
         return;
      }

      // A closed circuit throws JSDisconnectedException on disposal, and that is the only
      // exception swallowed here.
      try
      {
         await this.script.DisposeAsync();
      }
      catch (JSDisconnectedException)
      {
         // The circuit has gone with the page, and the module with it.
      }
   }
}
