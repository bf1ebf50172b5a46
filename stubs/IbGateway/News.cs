// Stand-in for the IB Gateway: news providers, headlines and articles written from the symbols and
// their simulated moves, and Wall Street Horizon metadata and events for the asked dates.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace IbGateway;

/// <summary>
/// Answers news and Wall Street Horizon requests with text made from the simulated market rather
/// than from real providers. Historical headlines come from finished hourly bars. A bar yields a
/// headline for a provider when a hash of provider, contract and bar time passes, or when the move
/// exceeds one percent. Each article id packs provider, contract id, time, change and price, so
/// SendArticle can rebuild the article instead of storing it. WSH events land on weekdays picked by
/// hashing the day with the symbol, so the same dates give the same events.
/// </summary>
internal sealed class News(Market market)
{
    private static readonly (string Code, string Name)[] Providers =
        [("BZ", "Benzinga Pro"), ("FLY", "Fly on the Wall"), ("DJ-N", "Dow Jones Newsletters")];

    private static readonly (string Tag, string Name)[] WshTypes =
        [("wshe_ed", "Earnings Date"), ("wshe_bod", "Board of Directors Meeting"), ("wshe_div", "Dividend"), ("wshe_ss", "Stock Split"), ("wshe_conf", "Conference")];

    public void SendProviders(Session s) => s.Send([85, Providers.Length, .. Providers.SelectMany(p => new object?[] { p.Code, p.Name })]);

    public void SendBroadTapeContracts(Session s, int reqId, string provider)
    {
        var known = Providers.Where(p => provider == "" || p.Code == provider).ToList();
        if (known.Count == 0)
        {
            s.Error(reqId, 200, "No security definition has been found for the request");
            return;
        }
        foreach (var (code, name) in known)
        {
            var symbol = $"{code}:{code}_ALL";
            s.Send(10, reqId, symbol, "NEWS", "", 0, "", code, "", symbol, code, code, 0x20000000 | Market.Hash(symbol) & 0xfffffff, 0, "", "", code, 1, 0,
                name + " broad tape", code, "", "", "", "", "US/Eastern", "", "", "", "", 0, 1, "", "", "", "", "", 1, 1, 1);
        }
        s.Send(52, 1, reqId);
    }

    /// <summary>A headline about a symbol's move; the article id carries what the article is written from.</summary>
    private static (string Id, string Headline) Write(string provider, Instrument i, DateTime time, double changePct, double price)
    {
        var verb = changePct >= 0 ? (changePct > 2 ? "surges" : "rises") : (changePct < -2 ? "slides" : "slips");
        var headline = provider switch
        {
            "FLY" => $"{i.Symbol} {verb} {Math.Abs(changePct):0.0}% to {price:0.##}",
            "DJ-N" => $"{i.LongName} shares {verb} {Math.Abs(changePct):0.0}% in {(time.Hour < 14 ? "early" : "late")} trade",
            _ => $"{i.LongName} ({i.Symbol}) {verb} {Math.Abs(changePct):0.00}%, trading at {price:0.##}",
        };
        var id = string.Join('$', provider, i.ConId, new DateTimeOffset(time).ToUnixTimeSeconds(),
            changePct.ToString("0.00", CultureInfo.InvariantCulture), price.ToString(CultureInfo.InvariantCulture));
        return (id, headline);
    }

    private static string Extra(double changePct) => $"{{L:en:K:{Math.Clamp(changePct / 5, -1, 1):0.00}:C:0.9}}";

    /// <summary>Hourly headlines between start and end (newest first), from the finished hourly bars' moves.</summary>
    public void SendHeadlines(Session s, int reqId, int conId, string providers, string start, string end, int max)
    {
        var i = market.ByConId(conId);
        var from = ParseNewsTime(start) ?? DateTime.UtcNow.AddDays(-30);
        var to = ParseNewsTime(end) ?? DateTime.UtcNow;
        if (i is null)
        {
            s.Error(reqId, 10172, "Failed to request historical news: unknown contract id " + conId);
            return;
        }
        var codes = providers.Split('+', StringSplitOptions.RemoveEmptyEntries).Where(c => Providers.Any(p => p.Code == c)).ToList();
        var bars = market.Bars(i, to, Math.Max(3600, (to - from).TotalSeconds), 3600, false);
        var count = 0;
        for (var n = bars.Count - 1; n >= 0; n--)
        {
            var bar = bars[n];
            if (bar.Time.AddHours(1) > DateTime.UtcNow) continue;
            var change = (bar.Close - bar.Open) / bar.Open * 100;
            foreach (var code in codes.Where(c => Market.Hash($"{c}{conId}{bar.Time.Ticks}") % 4 == 0 || Math.Abs(change) > 1))
            {
                if (count++ >= Math.Max(1, max))
                {
                    s.Send(87, reqId, true);
                    return;
                }
                var time = bar.Time.AddMinutes(Market.Hash(code + bar.Time) % 59);
                var (id, headline) = Write(code, i, time, change, bar.Close);
                s.Send(86, reqId, time.ToString("yyyy-MM-dd HH:mm:ss.0", CultureInfo.InvariantCulture), code, id, Extra(change) + headline);
            }
        }
        s.Send(87, reqId, false);
    }

    private static DateTime? ParseNewsTime(string text) =>
        DateTime.TryParseExact(text, ["yyyy-MM-dd HH:mm:ss.0", "yyyy-MM-dd HH:mm:ss", "yyyyMMdd HH:mm:ss"], CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var t) ? t : null;

    public void SendArticle(Session s, int reqId, string provider, string articleId)
    {
        var parts = articleId.Split('$');
        // Nothing is looked up here: any five-part id whose provider matches and whose contract id
        // is known gets an article, written fresh from the id's own fields.
        if (parts.Length != 5 || parts[0] != provider || market.ByConId(int.Parse(parts[1], CultureInfo.InvariantCulture)) is not { } i)
        {
            s.Error(reqId, 10172, $"Failed to request news article: unknown article {articleId}");
            return;
        }
        var time = DateTimeOffset.FromUnixTimeSeconds(long.Parse(parts[2], CultureInfo.InvariantCulture)).UtcDateTime;
        var change = double.Parse(parts[3], CultureInfo.InvariantCulture);
        var price = double.Parse(parts[4], CultureInfo.InvariantCulture);
        var (_, headline) = Write(provider, i, time, change, price);
        var text = $"{headline}\n\n{time:yyyy-MM-dd HH:mm} UTC - Shares of {i.LongName} ({i.Symbol}, {i.PrimaryExchange}) moved " +
                   $"{change:+0.00;-0.00}% over the hour to {price:0.####} {i.Currency}. {i.Industry} names traded " +
                   $"{(change >= 0 ? "higher" : "lower")} alongside the stock; volume was {(Math.Abs(change) > 1 ? "above" : "near")} its average.";
        s.Send(83, reqId, 0, text);
    }

    /// <summary>Live headlines: for a stock, about its moves; for a broad-tape contract, about any listed symbol.</summary>
    public void StreamNews(Session s, int reqId, Query q, string genericTicks)
    {
        var colon = genericTicks.IndexOf(':');
        var codes = colon < 0 ? [q.SecType == "NEWS" ? q.Exchange : "BZ"] : genericTicks[(colon + 1)..].Split('+', StringSplitOptions.RemoveEmptyEntries);
        var stock = q.SecType == "NEWS" ? null : market.Find(q).FirstOrDefault();
        if (q.SecType != "NEWS" && stock is null)
        {
            s.Error(reqId, 200, "No security definition has been found for the request");
            return;
        }
        var rng = new Random(reqId);
        s.Stream(reqId, 5000, id =>
        {
            var i = stock ?? market.Listed[rng.Next(market.Listed.Count)];
            if (rng.NextDouble() > 0.5) return;
            var look = market.Look(i);
            var change = look.Close == 0 ? 0 : (look.Last - look.Close) / look.Close * 100;
            var code = codes[rng.Next(codes.Length)];
            var (articleId, headline) = Write(code, i, DateTime.UtcNow, change, look.Last);
            s.Send(84, id, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), code, articleId, headline, Extra(change));
        }, now: false);
    }

    public void SendWshMeta(Session s, int reqId)
    {
        var meta = new JsonObject { ["meta_data"] = new JsonArray([.. WshTypes.Select(t => (JsonNode)new JsonObject { ["tag"] = t.Tag, ["display_name"] = t.Name })]) };
        s.Send(104, reqId, meta.ToJsonString());
    }

    /// <summary>Events of the listed stocks on each day between the dates, each stock's dates fixed by its id.</summary>
    public void SendWshEvents(Session s, int reqId, int conId, string filter, string start, string end, int limit)
    {
        var tags = new HashSet<string>();
        if (filter != "")
        {
            try
            {
                foreach (var (key, value) in JsonNode.Parse(filter)!.AsObject())
                {
                    if (key.StartsWith("wshe_", StringComparison.Ordinal) && value?.ToString() == "true") tags.Add(key);
                    if (key == "limit" && value is JsonValue v && v.TryGetValue<int>(out var l)) limit = Math.Min(limit, l);
                }
            }
            catch (JsonException)
            {
                s.Error(reqId, 10278, "Invalid WSH event filter: " + filter);
                return;
            }
        }
        var today = DateOnly.FromDateTime(DateTime.UtcNow);
        var from = DateOnly.TryParseExact(start, "yyyyMMdd", out var a) ? a : today;
        var to = DateOnly.TryParseExact(end, "yyyyMMdd", out var b) ? b : from.AddDays(30);
        var events = new JsonArray();
        foreach (var i in market.Listed.Where(i => i.SecType == "STK" && (conId is 0 or int.MaxValue || i.ConId == conId)))
        {
            for (var day = from; day <= to && events.Count < limit; day = day.AddDays(1))
            {
                if (day.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday) continue;
                // Event days come from the day number plus the symbol's hash, not from a corporate
                // calendar. A given stock and day always yield the same event or none.
                var (tag, name) = (day.DayNumber + Market.Hash(i.Symbol)) switch
                {
                    var n when n % 63 == 0 => WshTypes[0],
                    var n when n % 91 == 7 => WshTypes[2],
                    var n when n % 89 == 11 => WshTypes[1],
                    var n when n % 97 == 13 => WshTypes[4],
                    var n when n % 401 == 17 => WshTypes[3],
                    _ => default,
                };
                if (tag is null || tags.Count > 0 && !tags.Contains(tag)) continue;
                events.Add(new JsonObject
                {
                    ["event_type"] = tag, ["display_name"] = name, ["ticker"] = i.Symbol, ["company"] = i.LongName, ["conid"] = i.ConId,
                    ["index_date"] = day.ToString("yyyyMMdd", CultureInfo.InvariantCulture), ["event_date"] = day.ToString("yyyyMMdd", CultureInfo.InvariantCulture),
                    ["time_of_day"] = tag == "wshe_ed" ? (Market.Hash(i.Symbol + day) % 2 == 0 ? "BMO" : "AMC") : "",
                });
            }
        }
        s.Send(105, reqId, events.ToJsonString());
    }
}
