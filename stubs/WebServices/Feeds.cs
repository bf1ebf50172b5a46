// Stand-in for the RSS/Atom news feeds (part of stubs/WebServices).
using System.Globalization;
using System.Net;
using System.Xml.Linq;

namespace WebServices;

/// <summary>Any other GET: an RSS 2.0 (or Atom, when the path says so) news feed made for that host, path and asked
/// symbol, new items appearing over time, with ETag/Last-Modified and 304 answers; <c>/{host}/news/{id}</c> is the article page.</summary>
public static class Feeds
{
    static readonly XNamespace Atom = "http://www.w3.org/2005/Atom", SeekingAlpha = "https://seekingalpha.com/api/1.0";
    static readonly string[] Headlines =
    [
        "{0} ({1}) shares rise {2}% after analyst upgrade", "{0} ({1}) falls {2}% as guidance disappoints", "{0} ({1}) announces ${3} billion buyback",
        "{0} ({1}) beats quarterly estimates, stock up {2}%", "{0} ({1}) to present at investor conference", "Options traders bet on big move in {0} ({1})",
        "{0} ({1}) names new chief financial officer", "{0} ({1}) wins large government contract",
    ];

    sealed record Item(string Id, DateTimeOffset At, Company Company, string Title, string Summary);

    public static void Map(WebApplication app)
    {
        app.MapGet("/{host}/news/{key}-{slot:long}", (string host, string key, long slot) => Find(host, $"{key}-{slot}") is { } item
            ? Results.Content($"<html><head><title>{WebUtility.HtmlEncode(item.Title)}</title></head><body><article><h1>{WebUtility.HtmlEncode(item.Title)}</h1><p>{WebUtility.HtmlEncode(item.Summary)}</p></article></body></html>", "text/html; charset=utf-8")
            : Results.NotFound());
        app.MapGet("/{host}/{**path}", Feed);
    }

    static Company? Symbol(HttpRequest r, string path) =>
        new[] { "symbol", "symbols", "s", "ticker", "q" }.Select(x => r.Query[x].ToString()).FirstOrDefault(x => x.Length > 0) is { } asked
            ? Company.Of(asked.Split(',')[0])
            : path.Split('/', '.', '-', '_', '=').Select(Company.ByTicker).FirstOrDefault(x => x is not null);

    /// <summary>Items in a quarter-hour slot about a third of the time over the last two days, newest first.</summary>
    static IEnumerable<Item> Items(string host, string key, Company? symbol)
    {
        var now = DateTimeOffset.UtcNow;
        for (var slot = now.ToUnixTimeSeconds() / 900; slot > now.ToUnixTimeSeconds() / 900 - 192; slot--)
        {
            var r = Seed.For(host, key, symbol?.Ticker ?? "", slot);
            if (r.Next(symbol is null ? 2 : 6) != 0) continue;
            var at = DateTimeOffset.FromUnixTimeSeconds(slot * 900 + r.Next(900));
            if (at > now) continue;
            var c = symbol ?? Company.All[r.Next(Company.All.Count)];
            var title = string.Format(CultureInfo.InvariantCulture, Headlines[r.Next(Headlines.Length)], c.Name, $"{c.Exchange}:{c.Ticker}", r.Between(1, 9).Inv("0.0"), r.Next(1, 20));
            yield return new($"{Seed.Hex(host + key + slot, 6)}-{slot}", at, c, title, $"{title}. {c.Name} traded near ${c.Price.Inv("0.00")} as investors weighed the news.");
        }
    }

    static readonly Dictionary<string, (string Host, Item Item)> Served = [];

    static Item? Find(string host, string id) { lock (Served) return Served.TryGetValue(id, out var x) && x.Host == host ? x.Item : null; }

    static IResult Feed(HttpContext c, string host, string? path)
    {
        path ??= "";
        var symbol = Symbol(c.Request, path);
        var items = Items(host, path, symbol).Take(50).ToList();
        lock (Served) foreach (var i in items) Served[i.Id] = (host, i);
        var newest = items.Count > 0 ? items[0].At : DateTimeOffset.UnixEpoch;
        var etag = $"\"{Seed.Hex(host + path + symbol?.Ticker + (items.Count > 0 ? items[0].Id : ""), 16)}\"";
        var headers = c.Request.GetTypedHeaders();
        // An If-None-Match of * never matches here, since only the exact quoted tag is searched
        // for, so it gets a full 200. HTTP treats * as matching any current representation and
        // would answer 304.
        if (c.Request.Headers.IfNoneMatch.Count > 0 ? c.Request.Headers.IfNoneMatch.ToString().Contains(etag, StringComparison.Ordinal)
            : headers.IfModifiedSince is { } since && newest <= since.AddSeconds(1))
        {
            c.Response.Headers.ETag = etag;
            return Results.StatusCode(304);
        }
        c.Response.Headers.ETag = etag;
        c.Response.Headers.LastModified = newest.ToString("r", CultureInfo.InvariantCulture);
        string Link(Item i) => $"https://{host}/news/{i.Id}";
        var atom = path.Contains("atom", StringComparison.OrdinalIgnoreCase) || c.Request.QueryString.Value?.Contains("atom", StringComparison.OrdinalIgnoreCase) == true;
        var title = (symbol is null ? host : $"{symbol.Ticker} - {host}") + " news";
        XElement root = atom
            ? new XElement(Atom + "feed", new XElement(Atom + "title", title), new XElement(Atom + "id", $"https://{host}/{path}"), new XElement(Atom + "updated", newest.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)),
                items.Select(i => new XElement(Atom + "entry", new XElement(Atom + "title", i.Title), new XElement(Atom + "link", new XAttribute("rel", "alternate"), new XAttribute("href", Link(i))),
                    new XElement(Atom + "id", Link(i)), new XElement(Atom + "published", i.At.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)),
                    new XElement(Atom + "updated", i.At.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)), new XElement(Atom + "summary", i.Summary),
                    new XElement(Atom + "category", new XAttribute("term", i.Company.Ticker)))))
            : new XElement("rss", new XAttribute("version", "2.0"), new XAttribute(XNamespace.Xmlns + "sa", SeekingAlpha), new XElement("channel",
                new XElement("title", title), new XElement("link", $"https://{host}/"), new XElement("description", title), new XElement("lastBuildDate", newest.ToString("r", CultureInfo.InvariantCulture)),
                items.Select(i => new XElement("item", new XElement("title", i.Title), new XElement("link", Link(i)), new XElement("guid", new XAttribute("isPermaLink", "false"), i.Id),
                    new XElement("description", i.Summary), new XElement("pubDate", i.At.ToString("ddd, dd MMM yyyy HH:mm:ss '+0000'", CultureInfo.InvariantCulture)),
                    new XElement("category", "Stocks"), new XElement(SeekingAlpha + "stock", new XElement(SeekingAlpha + "symbol", i.Company.Ticker), new XElement(SeekingAlpha + "company_name", i.Company.Name))))));
        return Results.Content("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + root, atom ? "application/atom+xml; charset=utf-8" : "application/rss+xml; charset=utf-8");
    }
}
