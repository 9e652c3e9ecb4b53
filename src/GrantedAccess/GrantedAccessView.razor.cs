using Misadex.Application.GrantedAccess.ListGrantablePeople;
using Misadex.Application.GrantedAccess.ListGrantedAccess;
using Misadex.Application.GrantedAccess.RevokeAccess;
using Misadex.Application.People;
using Misadex.Application.Results;
using Misadex.Application.Security;
using Misadex.Web.Components.Dialogues;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Messages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Globalization;
using RenderFragment = Microsoft.AspNetCore.Components.RenderFragment;
using SharedListFilter = Misadex.Web.Components.Tables.SharedListFilter;

namespace Misadex.Web.Components.GrantedAccess;

/// <summary>Who is allowed to use this system.</summary>
public sealed partial class GrantedAccessView : ComponentBase
{
   [Inject] private IStringLocalizer<ComponentText> Text { get; set; } = null!;
   [Inject] private ToastService Toasts { get; set; } = null!;
   [Inject] private DialogueService Dialogues { get; set; } = null!;
   [Inject] private RevokeAccess Revoke { get; set; } = null!;
   [Inject] private ListGrantablePeople Grantable { get; set; } = null!;
   [Inject] private ListGrantedAccess List { get; set; } = null!;

   /// <summary>The application's name for one runtime area, as the people in it know it.</summary>
   [Parameter, EditorRequired] public Func<string, string> AreaName { get; set; } = name => name;

   /// <summary>
   /// The application's name for an access profile, as it belongs to every area, administration
   /// included.
   /// </summary>
   [Parameter, EditorRequired] public Func<string, string> ProfileName { get; set; } = name => name;

   /// <summary>
   /// The application's own description of an access profile, where it has one. Without it the list
   /// shows no description column.
   /// </summary>
   [Parameter] public Func<string, string>? ProfileDescription { get; set; }

   /// <summary>A notice shown above the list, where the application has one.</summary>
   [Parameter] public RenderFragment? Bootstrap { get; set; }

   /// <summary>The heading level of each section's panel.</summary>
   [Parameter] public int Level { get; set; } = 2;

   /// <summary>
   /// The symbol for a runtime area. Administration, and any area without a symbol of its own, shows
   /// the panel's symbol.
   /// </summary>
   [Parameter] public Func<string, Glyph?>? AreaGlyph { get; set; }

   /// <summary>
   /// The symbol for administration and for areas that have none of their own; null shows none.
   /// </summary>
   [Parameter] public Glyph? PanelGlyph { get; set; } = Glyph.Access;

   /// <summary>Distinguishes the every-area group from an area that happens to be named like it.</summary>
   private const string AdministrationKey = "\0administration";

   private sealed record Section(
      string Key,
      string Title,
      List<Row> Rows,
      IReadOnlyList<AccessProfile> Grantable,
      Func<AccessProfile, bool> Holds);

   private sealed record Row(
      UserIdentity Person,
      string Name,
      string Profile,
      string ProfileText,
      string? Description,
      bool Declared,
      string Changed,
      bool Deactivated);

   /// <summary>
   /// Administration always takes the panel's symbol, even if an area callback would return one for
   /// its key.
   /// </summary>
   private Glyph? GlyphOf(Section section)
      => section.Key == AdministrationKey ? PanelGlyph : AreaGlyph?.Invoke(section.Key) ?? PanelGlyph;

   /// <summary>
   /// Kept apart from the sections so HeldIn and the toast names can look people up across every
   /// area.
   /// </summary>
   private IReadOnlyList<GrantedAccessEntry> entries = [];
   private List<Section>? sections;
   private bool anyDeactivated;

   // The filter survives the load, shared by every section.
   private readonly SharedListFilter filter = new();
   private ResultError? failure;
   private bool busy;

   protected override Task OnInitializedAsync() => LoadAsync();

   private async Task LoadAsync()
   {
      var listed = await List.ExecuteAsync();
      // On failure the previous sections stay on screen under the error, rather than being
      // cleared.
      if (!listed.IsSuccess)
      {
         failure = listed.Error;
         return;
      }

      var output = listed.Value;
      entries = output.Entries;

      List<Section> built = [];
      foreach (var area in output.Areas)
         built.Add(new Section(
            area.App.Value,
            AreaName(area.App.Value),
            [.. entries.SelectMany(entry => RowsOf(entry, profile => area.All.Contains(profile), false))],
            area.Grantable,
            profile => area.All.Contains(profile)));

      // Every profile the application does not place in any area.
      built.Add(new Section(
         AdministrationKey,
         Text["GrantedAccess.Panel"],
         [.. entries.SelectMany(entry => RowsOf(entry, profile => !output.Areas.Any(area => area.All.Contains(profile)), true))],
         output.DeclaredProfiles.Where(profile => !output.Areas.Any(area => area.All.Contains(profile))).ToList(),
         profile => !output.Areas.Any(area => area.All.Contains(profile))));

      sections = built;

      // Decided once per load rather than found again for every row of every area.
      anyDeactivated = entries.Any(entry => entry.Deactivated);
      // Cleared only after a full successful load, so a later failed load's error is not hidden.
      failure = null;
   }

   private IEnumerable<Row> RowsOf(GrantedAccessEntry entry, Func<AccessProfile, bool> inSection, bool unknown)
   {
      // Falls back to the raw identity when the person has no known name; the same fallback
      // applies to who made the change.
      var name = entry.Name ?? entry.Person.Value;
      // Worked out once per entry and shared by all of that entry's rows.
      var changed = Text["GrantedAccess.ChangedBy", entry.ChangedAt.ToLocalTime().ToString("g", CultureInfo.CurrentCulture), entry.ChangedByName ?? entry.ChangedBy.Value];
      // Each declared profile the entry holds that falls in this section becomes its own row, so
      // one person can appear on several rows of one section.
      foreach (var profile in entry.Profiles.Where(inSection))
         yield return new Row(entry.Person, name, profile.Name, ProfileName(profile.Name), ProfileDescription?.Invoke(profile.Name), true, changed, entry.Deactivated);
      // Only the every-area section gets the undeclared profiles: they belong to no area, so
      // listing them elsewhere would repeat them; they show their raw name and no description.
      if (unknown)
         foreach (var profile in entry.UnknownProfiles)
            yield return new Row(entry.Person, name, profile, profile, null, false, changed, entry.Deactivated);
   }

   /// <summary>Grant an access profile, with no one in mind, or change who has one.</summary>
   private async Task ChangeAsync(Section section, Row? row)
   {
      failure = null;
      IReadOnlyList<KnownPerson> people = [];
      // Changing a row edits a known person, so the grantable list is fetched only when granting
      // anew; on failure the dialogue never opens.
      if (row is null)
      {
         // The people access can be granted to are only asked for when granting anew.
         busy = true;
         try
         {
            var listed = await Grantable.ExecuteAsync();
            if (!listed.IsSuccess)
            {
               failure = listed.Error;
               return;
            }

            people = listed.Value;
         }
         finally
         {
            // Reset in finally so a thrown call cannot leave every button disabled.
            busy = false;
         }
      }

      var result = await Dialogues.OpenAsync<ChangeAccessForm, UserIdentity>(new()
      {
         [nameof(ChangeAccessForm.PeopleToGrant)] = people,
         [nameof(ChangeAccessForm.Person)] = row is null ? null : new KnownPerson(row.Person, row.Name, null),
         [nameof(ChangeAccessForm.Profiles)] = section.Grantable,
         [nameof(ChangeAccessForm.HeldBy)] = (Func<UserIdentity, IReadOnlyList<string>>)(person => HeldIn(section, person)),
         [nameof(ChangeAccessForm.ProfileName)] = ProfileName,
         [nameof(ChangeAccessForm.ProfileDescription)] = ProfileDescription,
         [nameof(ChangeAccessForm.Title)] = Text[row is null ? "GrantedAccess.GrantIn" : "GrantedAccess.ChangeIn", section.Title].Value,
      });

      if (result.IsSaved)
      {
         // A person granted access for the first time may only be in the list once it has been loaded
         // again.
         var name = row?.Name ?? entries.FirstOrDefault(entry => entry.Person == result.Value)?.Name;
         await LoadAsync();
         name ??= entries.FirstOrDefault(entry => entry.Person == result.Value)?.Name ?? result.Value.Value;
         Toasts.Show(ToastKind.Success, Text["GrantedAccess.AccessChanged", name]);
      }
   }

   /// <summary>The access profiles (the ones in this section) a person already holds.</summary>
   private IReadOnlyList<string> HeldIn(Section section, UserIdentity person)
   {
      // A person with no entry holds nothing here, which is also the case for someone being
      // granted for the first time.
      var held = entries.FirstOrDefault(entry => entry.Person == person);
      if (held is null) return [];
      return [.. held.Profiles.Where(section.Holds).Select(profile => profile.Name)];
   }

   /// <summary>Take an access profile away.</summary>
   private async Task RevokeAsync(Row row)
   {
      failure = null;
      busy = true;
      try
      {
         // Revokes one profile for one person; the reload follows only on success, so a failure
         // leaves the shown list as it was.
         var outcome = await Revoke.ExecuteAsync(new(row.Person, row.Profile));
         if (!outcome.IsSuccess)
         {
            failure = outcome.Error;
            return;
         }

         await LoadAsync();
         Toasts.Show(ToastKind.Success, Text["GrantedAccess.Revoked", row.ProfileText, row.Name]);
      }
      finally
      {
         busy = false;
      }
   }

   /// <summary>The marker's label, the same words a screen reader hears in the marker's place.</summary>
   private string FlagText(Row row) => row.Deactivated ? Text["GrantedAccess.Deactivated"].Value : string.Empty;
}
