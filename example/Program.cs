// The example host: the start of the program. It registers the library's and the application layer's services, uses
// their middlewares, maps their endpoints and lays its pages out in the library's shell.
using Misadex.Example.Components;
using Misadex.Application.People;
using Misadex.Application.TrashCan;
using Misadex.Example.Notes;
using Misadex.Stubs;
using Misadex.Web.Components;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.People;
using Misadex.Web.Components.Shell;
using Misadex.Web.Components.TrashCan;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);

builder.Services.AddRazorComponents()
    .AddInteractiveServerComponents();
builder.Services.AddLocalization();
builder.Services.AddCascadingAuthenticationState();
builder.Services.AddDevelopmentSignIn();
builder.Services.AddSingleton(TimeProvider.System);

// The library's services.
builder.Services.AddInterfaceLanguages([new("en-GB", "English"), new("de-DE", "Deutsch")]);
builder.Services.AddColourModes();
builder.Services.AddPageAuthorization();
builder.Services.AddSignedInPrincipal();
builder.Services.AddDialogues();
builder.Services.AddMessages();
builder.Services.AddKeyboardShortcuts();

// The application layer: the people who sign in and the access granted to them, which the ICurrentUser that page
// authorization asks holds; the first to administer access are named in appsettings (GrantedAccess:Bootstrap).
builder.Services.AddPeople(builder.Configuration.GetSection("GrantedAccess"));
// The example's own area, its notes, with their profiles.
builder.Services.AddSingleton(Access.Notes);

// Live log: the example's own log, handed on as it is written to the Live log page's LiveLog, at the levels of the log
// settings, which give it the requests' Information that the console leaves out (appsettings.json).
Misadex.Example.Logging.LogFeed logFeed = new(TimeProvider.System);
builder.Logging.AddProvider(logFeed);
builder.Services.AddSingleton(logFeed);

// The trash can, and the example's own notes, which its notes page deletes into it and a restore brings back.
builder.Services.AddTrashCan();
builder.Services.AddTrashCanRestore<NoteRestore>();
builder.Services.AddTrashCanPresentation<NotesTrashCanPresentation>();
builder.Services.AddSingleton<NoteRecords>();
builder.Services.AddScoped<NoteDeletion>();

WebApplication app = builder.Build();

string[] cultures = [.. app.Services.GetRequiredService<SupportedLanguages>().All.Select(language => language.Culture)];
app.UseRequestLocalization(options => options
    .SetDefaultCulture(cultures[0])
    .AddSupportedCultures(cultures)
    .AddSupportedUICultures(cultures));
app.UseAuthentication();
app.UseAuthorization();
// Each signed-in request tells when the person was seen, and a new browser is given their preferences.
app.UseSignInRecording();
app.UsePersonPreferences();
app.UseAntiforgery();

app.MapStaticAssets();
app.MapDevelopmentSignIn();
app.MapColourModeSelection();
app.MapLanguageSelection();
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode();

app.Run();
