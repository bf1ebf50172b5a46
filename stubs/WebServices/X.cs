// Stand-in for X: home page, script bundle, GraphQL profile/timeline/viewer and account settings (part of stubs/WebServices).
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace WebServices;

/// <summary>X: the home page with its script bundle, the GraphQL profile/timeline/viewer operations and account settings.</summary>
public static class X
{
    static readonly string[] Operations = ["UserByScreenName", "UserTweets", "Viewer"];
    static readonly Dictionary<string, List<DateTimeOffset>> Calls = [];
    static readonly string[] Phrases =
    [
        "breaking out above resistance on heavy volume", "guidance looks conservative, watching the open", "options flow skewed to calls today",
        "gap fill done, adding on the pullback", "earnings next week, implied move looks cheap", "closing the swing here, nice run",
        "relative weakness vs the index again", "new highs, trailing my stop up", "watching the 50-day for support",
    ];

    // The bundle is rebuilt weekly, so query ids change as on the real site.
    static string Deploy => Seed.Hex("deploy" + ISOWeek.GetWeekOfYear(DateTime.UtcNow) + DateTime.UtcNow.Year, 8);
    static string QueryId(string name) => Convert.ToBase64String(Encoding.UTF8.GetBytes(Seed.Hex(Deploy + name, 16))).TrimEnd('=').Replace('+', '-').Replace('/', '_')[..22];

    public static void Map(WebApplication app)
    {
        foreach (var page in new[] { "/x.com", "/x.com/home", "/x.com/i/flow/login" })
            app.MapGet(page, Home);
        app.MapGet("/abs.twimg.com/responsive-web/client-web/{file}", (string file) =>
            file == $"main.{Deploy}.js" ? Results.Content(Bundle(), "application/javascript")
            : file == $"vendor.{Deploy}.js" ? Results.Content("window.__vendor=1;", "application/javascript") : Results.NotFound());
        foreach (var host in new[] { "x.com", "api.x.com", "twitter.com" })
        {
            app.MapGet($"/{host}/i/api/graphql/{{id}}/{{name}}", GraphQl);
            app.MapGet($"/{host}/graphql/{{id}}/{{name}}", GraphQl);
            app.MapGet($"/{host}/i/api/1.1/account/settings.json", Settings);
            app.MapGet($"/{host}/1.1/account/settings.json", Settings);
        }
    }

    static IResult Home(HttpContext c)
    {
        if (c.Request.Cookies["auth_token"] is { } token && IsToken(token) && c.Request.Cookies["ct0"] != Csrf(token))
            c.Response.Cookies.Append("ct0", Csrf(token), new CookieOptions { Path = "/", Secure = true, SameSite = SameSiteMode.Lax, Expires = DateTimeOffset.UtcNow.AddDays(5) });
        return Results.Content($"""
            <!DOCTYPE html><html dir="ltr" lang="en"><head><meta charset="utf-8"><title>X</title>
            <link rel="preload" as="script" crossorigin="anonymous" href="https://abs.twimg.com/responsive-web/client-web/vendor.{Deploy}.js">
            </head><body><div id="react-root"></div>
            <script type="text/javascript" charset="utf-8" nonce="{Seed.Hex(DateTime.UtcNow.Ticks.ToString(), 12)}" crossorigin="anonymous" src="https://abs.twimg.com/responsive-web/client-web/main.{Deploy}.js"></script>
            </body></html>
            """, "text/html; charset=utf-8");
    }

    static string Bundle() => "(self.webpackChunk_twitter_responsive_web=self.webpackChunk_twitter_responsive_web||[]).push([[\"main\"],{" + string.Join(",", Operations.Select((name, i) =>
        $"{1000 + i}:e=>{{e.exports={{params:{{id:\"{QueryId(name)}\",metadata:{{}},name:\"{name}\",operationKind:\"query\",text:null,providedVariables:{{__relay_internal__pv__IsLoggedInrelayprovider:n(6011),__relay_internal__pv__ShowSensitivePostsrelayprovider:n(6012)}}}}}}}}")) + "}]);";

    static bool IsToken(string token) => token.Length == 40 && token.All(char.IsAsciiHexDigit);
    static string Csrf(string token) => Seed.Hex("ct0" + token, 32) + Seed.Hex("ct0b" + token, 32);
    static string Viewer(string token) => "desk_" + Seed.Hex(token, 6);
    static IResult Error(int status, int code, string message) => Results.Json(new { errors = new[] { new { code, message } } }, statusCode: status);

    /// <summary>Session check: a valid auth_token with its ct0 cookie mirrored in x-csrf-token; null when fine.</summary>
    static IResult? Check(HttpContext c, bool needsSession, string operation)
    {
        var token = c.Request.Cookies["auth_token"];
        if (token is null && !needsSession) return Limit(c, c.Connection.RemoteIpAddress + operation);
        if (token is null || !IsToken(token)) return Error(401, 32, "Could not authenticate you.");
        if (c.Request.Cookies["ct0"] != Csrf(token) || c.Request.Headers["x-csrf-token"] != Csrf(token)) return Error(403, 353, "This request requires a matching csrf cookie and header.");
        return Limit(c, token + operation);
    }

    static IResult? Limit(HttpContext c, string key)
    {
        lock (Calls)
        {
            var calls = Calls.TryGetValue(key, out var l) ? l : Calls[key] = [];
            calls.RemoveAll(x => x < DateTimeOffset.UtcNow.AddMinutes(-15));
            c.Response.Headers["x-rate-limit-limit"] = "50";
            c.Response.Headers["x-rate-limit-reset"] = (calls.Count > 0 ? calls[0] : DateTimeOffset.UtcNow).AddMinutes(15).ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
            c.Response.Headers["x-rate-limit-remaining"] = Math.Max(0, 49 - calls.Count).ToString(CultureInfo.InvariantCulture);
            if (calls.Count >= 50) return Error(429, 88, "Rate limit exceeded");
            calls.Add(DateTimeOffset.UtcNow);
            return null;
        }
    }

    static IResult Settings(HttpContext c) => Check(c, true, "settings") ?? Results.Json(new { screen_name = Viewer(c.Request.Cookies["auth_token"]!), language = "en", @protected = false });

    static long UserId(string handle) => 100_000_000L + Seed.Hash(handle.ToLowerInvariant()) % 900_000_000L;

    static object User(string handle) => handle.StartsWith("suspended", StringComparison.OrdinalIgnoreCase)
        ? new { __typename = "UserUnavailable", reason = "Suspended" }
        : new
        {
            __typename = "User", id = Convert.ToBase64String(Encoding.UTF8.GetBytes("User:" + UserId(handle))), rest_id = UserId(handle).ToString(CultureInfo.InvariantCulture),
            core = new { screen_name = handle, name = char.ToUpperInvariant(handle[0]) + handle[1..].Replace('_', ' '), created_at = "Mon Mar 02 14:00:00 +0000 2015" },
            avatar = new { image_url = $"https://pbs.twimg.com/profile_images/{UserId(handle)}/avatar_normal.jpg" },
            privacy = new { @protected = handle.StartsWith("private", StringComparison.OrdinalIgnoreCase) },
            legacy = new { followers_count = Seed.Hash(handle) % 50000, description = "Markets, charts, trades." },
        };

    static IResult GraphQl(HttpContext c, string id, string name)
    {
        if (!Operations.Contains(name) || id != QueryId(name)) return Error(404, 0, "Query not found");
        if (Check(c, name == "Viewer", name) is { } refused) return refused;
        if (name == "Viewer")
        {
            var me = Viewer(c.Request.Cookies["auth_token"]!);
            return Results.Json(new { data = new { viewer = new { user_results = new { result = User(me) } } } });
        }
        JsonElement variables;
        try { variables = JsonDocument.Parse(c.Request.Query["variables"].ToString()).RootElement; }
        catch (JsonException) { return Error(400, 214, "Invalid variables"); }
        var handle = variables.TryGetProperty("screenName", out var s) ? s.GetString() ?? "" : "";
        if (handle.Length is 0 or > 15 || !handle.All(x => char.IsAsciiLetterOrDigit(x) || x == '_'))
            return Results.Json(new { data = new { } });
        if (name == "UserByScreenName")
            return Results.Json(new { data = new { user = new { result = User(handle) } } });
        var count = variables.TryGetProperty("count", out var n) && n.TryGetInt32(out var k) ? Math.Clamp(k, 1, 100) : 20;
        var before = variables.TryGetProperty("cursor", out var cur) && long.TryParse(Encoding.UTF8.GetString(Convert.FromBase64String(cur.GetString() ?? "")), out var b) ? b : long.MaxValue;
        var isPrivate = handle.StartsWith("private", StringComparison.OrdinalIgnoreCase);
        var tweets = isPrivate || handle.StartsWith("suspended", StringComparison.OrdinalIgnoreCase) ? [] : Tweets(handle, before).Take(count).ToList();
        var entries = tweets.Select(t => (object)new { entryId = "tweet-" + t.Id, sortIndex = t.Id.ToString(CultureInfo.InvariantCulture), content = new
        {
            entryType = "TimelineTimelineItem", __typename = "TimelineTimelineItem",
            itemContent = new { itemType = "TimelineTweet", __typename = "TimelineTweet", tweet_results = new { result = Tweet(handle, t) } },
        } }).ToList();
        if (tweets.Count > 0)
            entries.Add(new { entryId = "cursor-bottom-" + tweets[^1].Id, sortIndex = (tweets[^1].Id - 1).ToString(CultureInfo.InvariantCulture), content = new
            {
                entryType = "TimelineTimelineCursor", __typename = "TimelineTimelineCursor", value = Convert.ToBase64String(Encoding.UTF8.GetBytes(tweets[^1].Slot.ToString(CultureInfo.InvariantCulture))), cursorType = "Bottom",
            } });
        return Results.Json(new { data = new { user = new { result = new { __typename = "User", timeline = new { timeline = new { instructions = new object[]
        {
            new { type = "TimelineClearCache" }, new { type = "TimelineAddEntries", entries },
        } } } } } } });
    }

    sealed record Post(long Id, long Slot, DateTimeOffset At, string Ticker, string Text);

    /// <summary>One post in about half of the hourly slots, newest first, from the slot before <paramref name="before"/>.</summary>
    static IEnumerable<Post> Tweets(string handle, long before)
    {
        var slot = Math.Min(before - 1, DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 3600);
        for (var end = slot - 24 * 60; slot > end; slot--)
        {
            var r = Seed.For(handle.ToLowerInvariant(), slot);
            if (r.Next(2) == 0) continue;
            var at = DateTimeOffset.FromUnixTimeSeconds(slot * 3600 + r.Next(3600));
            if (at > DateTimeOffset.UtcNow) continue;
            var c = Company.All[r.Next(Company.All.Count)];
            yield return new((at.ToUnixTimeMilliseconds() - 1288834974657L) << 22 | (uint)r.Next(1 << 22), slot, at, c.Ticker, $"${c.Ticker} {Phrases[r.Next(Phrases.Length)]}");
        }
    }

    static object Tweet(string handle, Post t) => new
    {
        __typename = "Tweet", rest_id = t.Id.ToString(CultureInfo.InvariantCulture),
        core = new { user_results = new { result = User(handle) } },
        legacy = new
        {
            id_str = t.Id.ToString(CultureInfo.InvariantCulture), created_at = t.At.UtcDateTime.ToString("ddd MMM dd HH:mm:ss '+0000' yyyy", CultureInfo.InvariantCulture),
            full_text = t.Text, lang = "en", favorite_count = Seed.Hash(t.Text) % 300,
            entities = new { symbols = new[] { new { text = t.Ticker, indices = new[] { 0, t.Ticker.Length + 1 } } }, urls = Array.Empty<object>(), hashtags = Array.Empty<object>() },
        },
    };
}
