// Stand-in for the site's accounts API, support tickets, app releases and the cTrader token endpoint (part of stubs/WebServices).
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace WebServices;

/// <summary>The site's accounts API, support tickets, app releases and the cTrader token endpoint.</summary>
public static class Accounts
{
    static readonly TimeSpan AccessLifetime = TimeSpan.FromMinutes(15), RefreshLifetime = TimeSpan.FromDays(30);

    public static void Map(WebApplication app)
    {
        var site = app.Services.GetRequiredService<Site>();
        var log = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("Accounts");
        const string api = "/{host}/accounts/api";

        app.MapPost(api + "/sessions", (JsonObject body) =>
        {
            string user = Str(body, "username"), password = Str(body, "password");
            if (user.Length == 0 || password.Length == 0) return Errors(("Username", "Username and password are required."));
            using (site.Gate.EnterScope())
            {
                var failures = site.Failures.TryGetValue(user, out var f) ? f : site.Failures[user] = [];
                failures.RemoveAll(x => x < DateTimeOffset.UtcNow.AddMinutes(-5));
                if (failures.Count >= 5) return Results.Json(new[] { new { errorMessage = "Too many attempts." } }, statusCode: 429).WithRetryAfter(failures[0].AddMinutes(5));
                if (!site.Members.TryGetValue(user, out var member) || member.Password != Hash(password)) { failures.Add(DateTimeOffset.UtcNow); return Results.Unauthorized(); }
                var session = new Session { Id = site.NextId(), MemberId = member.Id, Username = member.Email };
                site.Sessions[session.Id] = session;
                return Results.Json(Issue(session), statusCode: 201);
            }
        });
        app.MapPut(api + "/sessions/{id:long}", (long id, JsonObject body) =>
        {
            using (site.Gate.EnterScope())
                return site.Sessions.TryGetValue(id, out var s) && s.RefreshToken == Str(body, "refreshToken") && s.RefreshExpiresAt > DateTimeOffset.UtcNow
                    ? Results.Json(Issue(s)) : Results.Unauthorized();
        });
        app.MapDelete(api + "/sessions/{id:long}", async (long id, HttpRequest r) =>
        {
            var body = await JsonNode.ParseAsync(r.Body) as JsonObject ?? [];
            using (site.Gate.EnterScope())
                return site.Sessions.TryGetValue(id, out var s) && s.RefreshToken == Str(body, "refreshToken") && site.Sessions.Remove(id) ? Results.NoContent() : Results.Unauthorized();
        });
        app.MapPost(api + "/registrations", (JsonObject body) =>
        {
            string email = Str(body, "email"), password = Str(body, "password");
            if (!email.Contains('@') || email.StartsWith('@') || email.EndsWith('@')) return Errors(("Email", "Enter a valid email address."));
            if (password.Length < 8) return Errors(("Password", "The password needs at least 8 characters."));
            using (site.Gate.EnterScope())
            {
                if (site.Members.ContainsKey(email)) return Errors(("Email", "This email is already registered."));
                var code = RandomNumberGenerator.GetInt32(1_000_000).ToString("D6", CultureInfo.InvariantCulture);
                var reg = new Registration(site.NextId(), email, Hash(password), code, DateTimeOffset.UtcNow.AddHours(1));
                site.Registrations[reg.Id] = reg;
                // The code is kept in the outbox, readable at /mail/{email}, and written to the
                // log. It is not sent by email as a real registration would send it.
                site.Outbox[email] = code;
                log.LogInformation("Verification code for {Email}: {Code}", email, code);
                return Results.Json(new { id = reg.Id }, statusCode: 201);
            }
        });
        app.MapPost(api + "/registrations/{id:long}/verification", (long id, JsonObject body) =>
        {
            using (site.Gate.EnterScope())
            {
                if (!site.Registrations.TryGetValue(id, out var reg) || reg.ExpiresAt < DateTimeOffset.UtcNow) return Results.NotFound();
                if (reg.Code != Str(body, "code"))
                {
                    if (++reg.Attempts >= 5) site.Registrations.Remove(id);
                    return Errors(("Code", "The code is not correct."));
                }
                site.Registrations.Remove(id);
                site.Members[reg.Email] = new Member(site.NextId(), reg.Email, reg.Password, site.Members.Count == 0);
                return Results.NoContent();
            }
        });
        app.MapGet("/mail/{email}", (string email) => { using (site.Gate.EnterScope()) return site.Outbox.TryGetValue(email, out var code) ? Results.Text(code) : Results.NotFound(); });
        app.MapGet(api + "/licenses/mine", (HttpRequest r) => site.Caller(r) is null ? Results.Unauthorized() : Results.Json(Array.Empty<object>()));
        app.MapPost(api + "/licenses/check", (HttpRequest r, JsonObject body) => site.Caller(r) is null ? Results.Unauthorized()
            : Errors(("Key", Str(body, "key").Length == 0 ? "Enter a licence key." : "This licence key is not known.")));
        app.MapPost(api + "/beta-usage", (HttpRequest r, JsonObject body) => site.Caller(r) is null ? Results.Unauthorized()
            : Errors(("LicenseKeyId", Str(body, "licenseKeyId").Length == 0 ? "A licence key id is required." : "No beta licence with this id belongs to the account.")));
        app.MapGet(api + "/ping", () => Results.Json(new { time = DateTimeOffset.UtcNow }));

        Delegate create = (string host, HttpRequest r, JsonObject body) =>
        {
            if (site.Caller(r) is not { } member) return Results.Unauthorized();
            string type = Str(body, "type"), title = Str(body, "title"), text = Str(body, "body");
            if (type is not ("bug" or "feature")) return Errors(("Type", "The type must be bug or feature."));
            if (title.Length == 0 || text.Length == 0) return Errors(("Title", "Title and description are required."));
            using (site.Gate.EnterScope())
            {
                var number = site.Tickets.Count + 1;
                var ticket = new Ticket(number, member.Id, type, title, text, Str(body, "appVersion"), Str(body, "operatingSystem"), DateTimeOffset.UtcNow, $"https://{host}/support/tickets/{number}");
                site.Tickets.Add(ticket);
                return Results.Json(new { number, url = ticket.Url }, statusCode: 201);
            }
        };
        Delegate list = (HttpRequest r) =>
        {
            if (site.Caller(r) is not { } member) return Results.Unauthorized();
            using (site.Gate.EnterScope()) return Results.Json(site.Tickets.Where(x => x.MemberId == member.Id).ToList());
        };
        foreach (var path in new[] { "/{host}/api/support/tickets", "/{host}/{prefix}/api/support/tickets" })
        {
            app.MapPost(path, create);
            app.MapGet(path, list);
        }

        MapReleases(app);

        MapCtrader(app, site);
    }

    static object Issue(Session s)
    {
        s.AccessToken = Site.Token();
        s.RefreshToken = Site.Token();
        s.AccessExpiresAt = DateTimeOffset.UtcNow + AccessLifetime;
        s.RefreshExpiresAt = DateTimeOffset.UtcNow + RefreshLifetime;
        return new { id = s.Id, accessToken = s.AccessToken, accessTokenExpiresAt = s.AccessExpiresAt, refreshToken = s.RefreshToken, refreshTokenExpiresAt = s.RefreshExpiresAt, username = s.Username };
    }

    public static string Str(JsonObject body, string name) =>
        body.FirstOrDefault(x => string.Equals(x.Key, name, StringComparison.OrdinalIgnoreCase)).Value is JsonValue v ? v.ToString().Trim() : "";

    public static IResult Errors(params (string Field, string Message)[] errors) =>
        Results.Json(errors.Select(x => new { propertyName = x.Field, errorMessage = x.Message }), statusCode: 400);

    static string Hash(string password) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("site|" + password)));

    static IResult WithRetryAfter(this IResult result, DateTimeOffset until) => new RetryAfterResult(result, until - DateTimeOffset.UtcNow);

    sealed class RetryAfterResult(IResult inner, TimeSpan wait) : IResult
    {
        public Task ExecuteAsync(HttpContext context)
        {
            context.Response.Headers.RetryAfter = Math.Max(1, (int)Math.Ceiling(wait.TotalSeconds)).ToString(CultureInfo.InvariantCulture);
            return inner.ExecuteAsync(context);
        }
    }

    // App releases: one every three weeks, assets with the digest of their (made) bytes; 60 full answers an hour per caller.
    static readonly string[] Suffixes = ["-linux-x64.tar.gz", "-x86_64.AppImage", "-win-x64-setup.exe", "-win-x64.zip"];
    static readonly Dictionary<string, List<DateTimeOffset>> Calls = [];

    static List<(string Tag, DateTimeOffset At)> Releases()
    {
        var list = new List<(string, DateTimeOffset)>();
        var at = new DateTimeOffset(2025, 1, 6, 15, 0, 0, TimeSpan.Zero);
        for (var n = 0; at <= DateTimeOffset.UtcNow; n++, at = at.AddDays(21)) list.Add(($"v1.{n}.0", at));
        list.Reverse();
        return list;
    }

    static byte[] Asset(string name) => [.. Enumerable.Range(0, 2048).SelectMany(i => SHA256.HashData(Encoding.UTF8.GetBytes(name + i)))];

    static object Release(string host, (string Tag, DateTimeOffset At) r) => new
    {
        tag_name = r.Tag, name = r.Tag, draft = false, prerelease = false, html_url = $"https://{host}/releases/tag/{r.Tag}", published_at = r.At,
        body = $"## What's new in {r.Tag}\n- {new[] { "Faster chart loading", "Calendar filters", "Watchlist columns", "Order ticket shortcuts" }[Seed.Hash(r.Tag) % 4]}\n- Fixes",
        assets = Suffixes.Select(s => $"app-{r.Tag[1..]}{s}").Select(n => new
        {
            name = n, size = 2048 * 32, browser_download_url = $"https://{host}/releases/download/{r.Tag}/{n}", digest = "sha256:" + Convert.ToHexStringLower(SHA256.HashData(Asset(n))),
        }),
    };

    static void MapReleases(WebApplication app)
    {
        app.MapGet("/{host}/releases/latest.json", (string host, HttpContext c) =>
        {
            var latest = Releases()[0];
            var etag = $"\"{Seed.Hex(latest.Tag, 16)}\"";
            if (c.Request.Headers.IfNoneMatch.ToString().Contains(etag, StringComparison.Ordinal)) return Results.StatusCode(304);
            if (Limited(c)) return Results.Json(new { message = "API rate limit exceeded" }, statusCode: 403);
            c.Response.Headers.ETag = etag;
            return Results.Json(Release(host, latest));
        });
        app.MapGet("/{host}/releases/releases.json", (string host, HttpContext c) => Limited(c)
            ? Results.Json(new { message = "API rate limit exceeded" }, statusCode: 403)
            : Results.Json(Releases().Select(r => Release(host, r))));
        app.MapGet("/{host}/releases/download/{tag}/{name}", (string tag, string name) =>
            Releases().Any(x => x.Tag == tag) && Suffixes.Any(s => name == $"app-{tag[1..]}{s}") ? Results.Bytes(Asset(name), "application/octet-stream") : Results.NotFound());
    }

    static bool Limited(HttpContext c)
    {
        var key = c.Connection.RemoteIpAddress?.ToString() ?? "";
        lock (Calls)
        {
            var calls = Calls.TryGetValue(key, out var l) ? l : Calls[key] = [];
            calls.RemoveAll(x => x < DateTimeOffset.UtcNow.AddHours(-1));
            var reset = (calls.Count > 0 ? calls[0] : DateTimeOffset.UtcNow).AddHours(1).ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
            c.Response.Headers["x-ratelimit-limit"] = "60";
            c.Response.Headers["x-ratelimit-reset"] = reset;
            if (calls.Count >= 60) { c.Response.Headers["x-ratelimit-remaining"] = "0"; return true; }
            calls.Add(DateTimeOffset.UtcNow);
            c.Response.Headers["x-ratelimit-remaining"] = (60 - calls.Count).ToString(CultureInfo.InvariantCulture);
            return false;
        }
    }

    // cTrader: consent page that hands out a code, and the token endpoint; apps come from ctrader-apps.json.
    static void MapCtrader(WebApplication app, Site site)
    {
        var path = app.Configuration["CtraderApps"] ?? Path.Combine(app.Environment.ContentRootPath, "..", "ctrader-apps.json");
        JsonObject? App(string? clientId) => File.Exists(path) && JsonNode.Parse(File.ReadAllText(path)) is JsonArray apps
            ? apps.OfType<JsonObject>().FirstOrDefault(x => Str(x, "clientId") == clientId && clientId is { Length: > 0 }) : null;
        static IResult Refuse(string code, string text) => Results.Json(new { errorCode = code, description = text });

        // This consent step grants at once. It checks only that the client id is in the apps file
        // and that the redirect is an absolute URI, then redirects with a code. A real OAuth
        // consent page first has the user sign in and approve the requested scope.
        app.MapGet("/id.ctrader.com/my/settings/openapi/grantingaccess/", (string? client_id, string? redirect_uri, string? scope) =>
        {
            if (App(client_id) is null || !Uri.TryCreate(redirect_uri, UriKind.Absolute, out var back)) return Results.BadRequest("Unknown application or redirect.");
            var code = Site.Token(24);
            using (site.Gate.EnterScope()) site.CtraderCodes[code] = new(client_id!, redirect_uri!, scope ?? "accounts", DateTimeOffset.UtcNow.AddMinutes(5));
            return Results.Redirect(back + (back.Query.Length > 0 ? "&" : "?") + "code=" + Uri.EscapeDataString(code));
        });
        app.MapGet("/openapi.ctrader.com/apps/token", (HttpRequest r) =>
        {
            var q = r.Query;
            if (App(q["client_id"]) is not { } a || Str(a, "clientSecret") != q["client_secret"]) return Refuse("ACCESS_DENIED", "Invalid client credentials.");
            switch (q["grant_type"].ToString())
            {
                case "authorization_code":
                    using (site.Gate.EnterScope())
                    {
                        if (!site.CtraderCodes.Remove(q["code"].ToString(), out var grant) || grant.ClientId != q["client_id"] || grant.ExpiresAt < DateTimeOffset.UtcNow || grant.RedirectUri != q["redirect_uri"])
                            return Refuse("INVALID_REQUEST", "The authorization code is invalid or expired.");
                    }
                    break;
                case "refresh_token":
                    if (Str(a, "refreshToken") != q["refresh_token"]) return Refuse("INVALID_REQUEST", "The refresh token is invalid.");
                    break;
                default:
                    return Refuse("INVALID_REQUEST", "Unsupported grant_type.");
            }
            // The access and refresh tokens are read unchanged from the apps file, and expiresIn
            // is a constant. So every successful exchange returns the same pair, whereas a real
            // OAuth token endpoint issues new tokens for each grant.
            return Results.Json(new { accessToken = Str(a, "accessToken"), tokenType = "bearer", expiresIn = 2628000, refreshToken = Str(a, "refreshToken"), errorCode = (string?)null, description = (string?)null });
        });
    }
}
