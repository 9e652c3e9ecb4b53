// The example host: the start of the program. It registers the library's and the application layer's services, uses
// their middlewares, maps their endpoints and lays its pages out in the library's shell.
using Misadex.Example.Components;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);

builder.Services.AddRazorComponents()
	.AddInteractiveServerComponents();
builder.Services.AddSingleton(TimeProvider.System);

WebApplication app = builder.Build();

if(!app.Environment.IsDevelopment())
	app.UseExceptionHandler("/Error", createScopeForErrors: true);

app.UseAntiforgery();

app.MapStaticAssets();
app.MapRazorComponents<App>()
	.AddInteractiveServerRenderMode();

app.Run();
