// Stand-in for the IBKR Flex Web Service (part of stubs/WebServices).
using System.Globalization;
using System.Xml.Linq;

namespace WebServices;

/// <summary>IBKR Flex Web Service v3: SendRequest hands out a reference code, GetStatement answers with the statement once "generated".</summary>
public static class Flex
{
    sealed record Pending(string Token, string Query, DateOnly? From, DateOnly? To, DateTimeOffset At);
    static readonly Dictionary<string, Pending> Requests = [];
    static readonly Dictionary<string, List<DateTimeOffset>> Calls = [];

    public static void Map(WebApplication app)
    {
        foreach (var (send, get) in new[] { ("AccountManagement/FlexWebService/SendRequest", "AccountManagement/FlexWebService/GetStatement"),
                                             ("Universal/servlet/FlexStatementService.SendRequest", "Universal/servlet/FlexStatementService.GetStatement") })
        {
            app.MapGet("/{host}/" + send, (string host, HttpRequest r) => Send(r, $"https://{host}/{get}"));
            app.MapGet("/{host}/" + get, (HttpRequest r) => Get(r));
        }
    }

    static IResult Xml(XElement root) => Results.Content(new XDocument(new XDeclaration("1.0", "UTF-8", null), root).Declaration + "\n" + root, "text/xml; charset=utf-8");

    static IResult Fail(int code, string message) => Xml(new XElement("FlexStatementResponse", new XAttribute("timestamp", Stamp(DateTimeOffset.UtcNow)),
        new XElement("Status", "Fail"), new XElement("ErrorCode", code), new XElement("ErrorMessage", message)));

    static string Stamp(DateTimeOffset t) => TimeZoneInfo.ConvertTime(t, Seed.NewYork).ToString("dd MMMM, yyyy hh:mm tt ", CultureInfo.InvariantCulture) + (Seed.NewYork.IsDaylightSavingTime(t) ? "EDT" : "EST");

    static IResult? Refuse(string token)
    {
        if (token.Length < 10 || !token.All(char.IsAsciiDigit)) return Fail(1015, "Token is invalid.");
        lock (Calls)
        {
            var calls = Calls.TryGetValue(token, out var l) ? l : Calls[token] = [];
            calls.RemoveAll(x => x < DateTimeOffset.UtcNow.AddMinutes(-1));
            if (calls.Count >= 10 || (calls.Count > 0 && calls[^1] > DateTimeOffset.UtcNow.AddSeconds(-1)))
                return Fail(1018, "Too many requests have been made from this token. Please try again shortly.");
            calls.Add(DateTimeOffset.UtcNow);
            return null;
        }
    }

    static IResult Send(HttpRequest r, string getUrl)
    {
        string token = r.Query["t"], query = r.Query["q"], fd = r.Query["fd"], td = r.Query["td"];
        if (Refuse(token ?? "") is { } refused) return refused;
        if (query is not { Length: > 0 } || !query.All(char.IsAsciiDigit)) return Fail(1014, "Query is invalid.");
        if (r.Query["v"] != "3") return Fail(1010, "Legacy Flex Queries are no longer supported. Please convert over to Activity Flex.");
        DateOnly? from = null, to = null;
        if (fd is { Length: > 0 } || td is { Length: > 0 })
        {
            if (!Seed.TryDate(fd, out var f) || !Seed.TryDate(td, out var t) || f > t || t.DayNumber - f.DayNumber > 365)
                return Fail(1020, "Invalid request or unable to validate request.");
            if (f > Seed.Today) return Fail(1003, "Statement is not available.");
            (from, to) = (f, t > Seed.Today ? Seed.Today : t);
        }
        var reference = Seed.For(token!, query, DateTime.UtcNow.Ticks).NextInt64(1_000_000_000L, 9_999_999_999L).ToString(CultureInfo.InvariantCulture);
        lock (Requests) Requests[reference] = new(token!, query, from, to, DateTimeOffset.UtcNow);
        return Xml(new XElement("FlexStatementResponse", new XAttribute("timestamp", Stamp(DateTimeOffset.UtcNow)),
            new XElement("Status", "Success"), new XElement("ReferenceCode", reference), new XElement("Url", getUrl)));
    }

    static IResult Get(HttpRequest r)
    {
        string token = r.Query["t"], reference = r.Query["q"];
        if (Refuse(token ?? "") is { } refused) return refused;
        Pending? p;
        lock (Requests) Requests.TryGetValue(reference ?? "", out p);
        if (p is null || p.Token != token) return Fail(1017, "Reference code is invalid.");
        if (DateTimeOffset.UtcNow - p.At < TimeSpan.FromSeconds(2)) return Fail(1019, "Statement generation in progress. Please try again shortly.");
        return Xml(Statement(p));
    }

    static string D(DateOnly d) => d.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

    static double Nav(string account, DateOnly d) => Math.Round(100_000 + 2_000 * Math.Max(0, d.DayNumber - Opened(account).DayNumber) / 30 + 9_000 * Math.Sin(d.DayNumber / 37.0) + Seed.For(account, d).Between(-800, 800), 2);

    static DateOnly Opened(string account) => Seed.Today.AddDays(-400 - Seed.Hash(account) % 300);

    static IEnumerable<XElement> Trades(string account, DateOnly day, string element)
    {
        var r = Seed.For(account, day, "trades");
        for (int i = 0, n = r.Next(0, 4); i < n; i++)
        {
            var c = Company.All[r.Next(Company.All.Count)];
            var at = Seed.At(day, 9 + r.Next(0, 6), r.Next(60)).AddSeconds(r.Next(60));
            var qty = r.Next(1, 20) * 10 * (r.Next(2) == 0 ? 1 : -1);
            var price = Math.Round(c.Price * (1 + r.Between(-0.02, 0.02)), 2).Inv("0.00");
            var pnl = qty < 0 ? r.Between(-300, 500).Inv("0.00") : "0";
            if (at > DateTimeOffset.UtcNow) continue;
            var id = Seed.Hash(account + day.Iso() + i).ToString(CultureInfo.InvariantCulture);
            yield return new XElement(element, new XAttribute("accountId", account), new XAttribute("currency", "USD"), new XAttribute("assetCategory", "STK"),
                new XAttribute("symbol", c.Ticker), new XAttribute("description", c.Name.ToUpperInvariant()), new XAttribute("conid", 200_000 + Seed.Hash(c.Ticker) % 700_000),
                new XAttribute("underlyingSymbol", ""), new XAttribute("multiplier", "1"), new XAttribute("exchange", c.Exchange == "NASDAQ" ? "NASDAQ" : "NYSE"),
                new XAttribute("tradeID", id), new XAttribute("ibExecID", $"0000e0d5.{Seed.Hex(id, 8)}.01.01"), new XAttribute("dateTime", TimeZoneInfo.ConvertTime(at, Seed.NewYork).ToString("yyyyMMdd;HHmmss", CultureInfo.InvariantCulture)),
                new XAttribute("tradeDate", D(day)), new XAttribute("buySell", qty > 0 ? "BUY" : "SELL"), new XAttribute("quantity", qty),
                new XAttribute("tradePrice", price), new XAttribute("ibCommission", (-Math.Max(1, Math.Abs(qty) * 0.005)).Inv("0.00")),
                new XAttribute("ibCommissionCurrency", "USD"), new XAttribute("fifoPnlRealized", pnl), new XAttribute("levelOfDetail", "EXECUTION"));
        }
    }

    static XElement Statement(Pending p)
    {
        var account = "DU1234567"; // the paper account the IB Gateway stand-in simulates
        var isActivity = p.From is not null;
        var from = p.From ?? Seed.Today;
        var to = p.To ?? Seed.Today;
        var days = Enumerable.Range(0, to.DayNumber - from.DayNumber + 1).Select(from.AddDays).Where(d => d.IsWeekday() && d >= Opened(account)).ToList();
        var statement = new XElement("FlexStatement", new XAttribute("accountId", account), new XAttribute("fromDate", D(from)), new XAttribute("toDate", D(to)),
            new XAttribute("period", isActivity ? "Custom" : "Today"), new XAttribute("whenGenerated", DateTime.UtcNow.ToString("yyyyMMdd;HHmmss", CultureInfo.InvariantCulture)),
            new XElement("AccountInformation", new XAttribute("accountId", account), new XAttribute("currency", "USD"), new XAttribute("dateOpened", D(Opened(account)))));
        if (isActivity)
        {
            statement.Add(new XElement("EquitySummaryInBase", days.Select(d => new XElement("EquitySummaryByReportDateInBase",
                new XAttribute("accountId", account), new XAttribute("currency", "USD"), new XAttribute("reportDate", D(d)), new XAttribute("total", Nav(account, d).Inv("0.00"))))));
            statement.Add(new XElement("CashTransactions", days.Where(d => Seed.For(account, d, "cash").Next(30) == 0).Select(d => new XElement("CashTransaction",
                new XAttribute("accountId", account), new XAttribute("currency", "USD"), new XAttribute("fxRateToBase", "1"), new XAttribute("levelOfDetail", "DETAIL"),
                new XAttribute("type", "Deposits/Withdrawals"), new XAttribute("amount", (Seed.For(account, d).Next(4) == 0 ? -1000 : 2000).ToString(CultureInfo.InvariantCulture)),
                new XAttribute("reportDate", D(d)), new XAttribute("description", "CASH RECEIPTS / ELECTRONIC FUND TRANSFERS"), new XAttribute("transactionID", Seed.Hash(account + d.Iso() + "cash"))))));
            statement.Add(new XElement("Transfers"));
            statement.Add(new XElement("Trades", days.SelectMany(d => Trades(account, d, "Trade"))));
        }
        else
            statement.Add(new XElement("TradeConfirms", days.SelectMany(d => Trades(account, d, "TradeConfirm"))));
        return new XElement("FlexQueryResponse", new XAttribute("queryName", "Query " + p.Query), new XAttribute("type", isActivity ? "AF" : "TCF"),
            new XElement("FlexStatements", new XAttribute("count", 1), statement));
    }
}
