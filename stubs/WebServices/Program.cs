// Stand-in for every web service the program calls (SEC EDGAR, news feeds, Yahoo, Nasdaq,
// ForexFactory, CNN, X, the accounts/support/community site, app releases, IBKR Flex, the cTrader
// token endpoint). Listens on 127.0.0.1 only; the program reaches it through
// LT_SERVICES_URL, the first path segment being the original host. Start: dotnet run -- [port]
using WebServices;

var port = args.Length > 0 && int.TryParse(args[0], out var p) ? p : 5080;
var root = AppContext.BaseDirectory;
while (root is not null && !File.Exists(Path.Combine(root, "WebServices.csproj"))) root = Path.GetDirectoryName(root);
var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = args, ContentRootPath = root ?? Directory.GetCurrentDirectory() });
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.AddSignalR();
builder.Services.AddSingleton<Site>();
builder.Services.AddSingleton<Microsoft.AspNetCore.SignalR.IUserIdProvider, MemberIdProvider>();
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase);
var app = builder.Build();

Sec.Map(app);
Calendars.Map(app);
Accounts.Map(app);
Community.Map(app);
X.Map(app);
Flex.Map(app);
Feeds.Map(app);
app.Run();
