// Stand-in for the Yahoo earnings, Nasdaq, ForexFactory calendar and CNN fear & greed endpoints (part of stubs/WebServices).
using System.Globalization;
using System.Net;
using System.Text;

namespace WebServices;

/// <summary>Quarterly reports of a company: report day and time, estimate and (once out) the actual EPS.</summary>
public sealed record Report(Company Company, DateOnly QuarterEnd, DateOnly Day, bool BeforeOpen, double Estimate, double Actual, double Move)
{
    public DateTimeOffset At => Seed.At(Day, BeforeOpen ? 7 : 16, BeforeOpen ? 0 : 5);
    public bool IsOut => At <= DateTimeOffset.UtcNow;
    public double Surprise => Estimate == 0 ? 0 : (Actual - Estimate) / Math.Abs(Estimate) * 100;

    /// <summary>
    /// Report days, estimates, actuals and moves here are pseudo-random values seeded by ticker and
    /// quarter end, not figures from an earnings feed.
    /// </summary>
    public static IEnumerable<Report> Of(Company company)
    {
        var today = Seed.Today;
        var quarter = new DateOnly(today.Year, (today.Month - 1) / 3 * 3 + 1, 1);
        for (var i = -11; i <= 1; i++)
        {
            var q = quarter.AddMonths(3 * i).AddDays(-1);
            var r = Seed.For(company.Ticker, q);
            var day = q.AddDays(r.Next(18, 42));
            while (!day.IsWeekday()) day = day.AddDays(1);
            var estimate = Math.Round(Seed.For(company.Ticker, "eps").Between(0.2, 4) * r.Between(0.85, 1.2), 2);
            yield return new(company, q, day, r.Next(2) == 0, estimate, Math.Round(estimate + r.Between(-0.25, 0.35) * Math.Max(0.2, Math.Abs(estimate)), 2), Math.Round(r.Between(-9, 9), 2));
        }
    }

    public static IEnumerable<Report> On(DateOnly day) => Company.All.SelectMany(Of).Where(x => x.Day == day);
}

/// <summary>Economic releases: a fixed set of indicators on their schedules, figures seeded by indicator and day.</summary>
public sealed record Indicator(string Name, string Country, string Currency, int Hour, int Minute, string Impact, string Unit, double Base, double Spread, Func<DateOnly, bool> On)
{
    static bool Nth(DateOnly d, DayOfWeek w, int n) => d.DayOfWeek == w && (d.Day - 1) / 7 == n - 1;
    static bool Around(DateOnly d, int dayOfMonth) { var t = new DateOnly(d.Year, d.Month, dayOfMonth); while (!t.IsWeekday()) t = t.AddDays(1); return d == t; }

    public static readonly IReadOnlyList<Indicator> All =
    [
        new("Nonfarm Payrolls", "United States", "USD", 8, 30, "High", "K", 180, 120, d => Nth(d, DayOfWeek.Friday, 1)),
        new("Unemployment Rate", "United States", "USD", 8, 30, "High", "%", 4.0, 0.3, d => Nth(d, DayOfWeek.Friday, 1)),
        new("CPI m/m", "United States", "USD", 8, 30, "High", "%", 0.2, 0.3, d => Around(d, 12)),
        new("Retail Sales m/m", "United States", "USD", 8, 30, "High", "%", 0.3, 0.6, d => Around(d, 16)),
        new("Initial Jobless Claims", "United States", "USD", 8, 30, "Medium", "K", 225, 25, d => d.DayOfWeek == DayOfWeek.Thursday),
        new("ISM Manufacturing PMI", "United States", "USD", 10, 0, "High", "", 49, 3, d => Around(d, 1)),
        new("Crude Oil Inventories", "United States", "USD", 10, 30, "Medium", "M", -1, 4, d => d.DayOfWeek == DayOfWeek.Wednesday),
        new("FOMC Rate Decision", "United States", "USD", 14, 0, "High", "%", 4.5, 0.25, d => d.Month % 2 == 1 && Nth(d, DayOfWeek.Wednesday, 3)),
        new("Philly Fed Manufacturing Index", "United States", "USD", 8, 30, "Medium", "", 5, 12, d => Nth(d, DayOfWeek.Thursday, 3)),
        new("German ZEW Economic Sentiment", "Germany", "EUR", 5, 0, "Medium", "", 10, 12, d => Nth(d, DayOfWeek.Tuesday, 3)),
        new("ECB Main Refinancing Rate", "Euro Zone", "EUR", 8, 15, "High", "%", 3.0, 0.25, d => d.Month % 2 == 0 && Nth(d, DayOfWeek.Thursday, 2)),
        new("UK CPI y/y", "United Kingdom", "GBP", 2, 0, "High", "%", 2.5, 0.6, d => Nth(d, DayOfWeek.Wednesday, 3)),
        new("Japan Trade Balance", "Japan", "JPY", 19, 50, "Low", "B", -400, 300, d => Around(d, 19)),
        new("Canada Employment Change", "Canada", "CAD", 8, 30, "High", "K", 20, 30, d => Nth(d, DayOfWeek.Friday, 1)),
        new("Australia Retail Sales m/m", "Australia", "AUD", 21, 30, "Medium", "%", 0.3, 0.5, d => Around(d, 28)),
    ];

    public DateTimeOffset At(DateOnly day) => Seed.At(day, Hour, Minute);

    /// <summary>
    /// Consensus, actual and previous figures are seeded by indicator name, day and kind, so they
    /// repeat for the same inputs but are not published economic data.
    /// </summary>
    public string Figure(DateOnly day, string kind)
    {
        var r = Seed.For(Name, day, kind);
        var v = Base + r.Between(-Spread, Spread);
        return (Unit is "K" or "B" ? v.Inv("0") : Unit == "M" ? v.Inv("0.0") : v.Inv("0.0#")) + Unit;
    }

    public string? Actual(DateOnly day) => At(day) <= DateTimeOffset.UtcNow ? Figure(day, "actual") : null;

    public string Previous(DateOnly day)
    {
        for (var d = day.AddDays(-1); d > day.AddDays(-100); d = d.AddDays(-1))
            if (On(d)) return Figure(d, "actual");
        return Figure(day, "previous");
    }

    public static IEnumerable<(Indicator Indicator, DateOnly Day)> Between(DateOnly first, DateOnly last)
    {
        for (var d = first; d <= last; d = d.AddDays(1))
            foreach (var i in All.Where(x => d.IsWeekday() && x.On(d))) yield return (i, d);
    }
}

public static class Calendars
{
    public static void Map(WebApplication app)
    {
        app.MapGet("/finance.yahoo.com/calendar/earnings", (HttpRequest r) => Results.Content(Yahoo(r), "text/html; charset=utf-8"));
        app.MapGet("/api.nasdaq.com/api/calendar/{name}", (string name, string? date) =>
            Seed.TryDate(date, out var day) ? Nasdaq(name, day) : Results.Json(new { data = (object?)null, message = "Invalid date", status = new { rCode = 400 } }, statusCode: 400));
        app.MapGet("/nfs.faireconomy.media/ff_calendar_thisweek.json", () => ForexFactory(Seed.Today));
        app.MapGet("/nfs.faireconomy.media/ff_calendar_week.json", (string? start) => Seed.TryDate(start, out var d) ? ForexFactory(d) : Results.BadRequest("start=yyyy-MM-dd required"));
        app.MapGet("/production.dataviz.cnn.io/index/fearandgreed/graphdata/{from?}", (string? from) =>
            from is null || Seed.TryDate(from, out _) ? Results.Json(Cnn(Seed.TryDate(from, out var d) ? d : Seed.Today.AddYears(-1))) : Results.NotFound());
    }

    static string Yahoo(HttpRequest request)
    {
        var offset = int.TryParse(request.Query["offset"], out var o) ? o : 0;
        var size = int.TryParse(request.Query["size"], out var s) && s > 0 ? s : 100;
        string? symbol = request.Query["symbol"];
        var reports = symbol is { Length: > 0 }
            ? Report.Of(Company.Of(symbol)).OrderByDescending(x => x.Day).ToList()
            : Seed.TryDate(request.Query["day"], out var day) ? Report.On(day).OrderBy(x => x.Company.Ticker).ToList() : [];
        var page = reports.Skip(offset).Take(size).ToList();
        // The page carries only a result-count span and one table of rows, far less markup than
        // the real earnings page serves.
        var html = new StringBuilder("<!DOCTYPE html><html><head><title>Earnings Calendar</title></head><body>");
        if (page.Count == 0)
            return html.Append("<p>We couldn't find any results.</p></body></html>").ToString();
        html.Append(CultureInfo.InvariantCulture, $"<div><span class=\"total yf-1tdhqb1\">{offset + 1}-{offset + page.Count} of {reports.Count}</span></div><table><tbody>");
        foreach (var x in page)
        {
            string Cell(string name, string value) => $"<td data-testid-cell=\"{name}\" class=\"yf-2twxe2\"><span>{WebUtility.HtmlEncode(value)}</span></td>";
            html.Append("<tr data-testid=\"data-table-v2-row\" class=\"row yf-2twxe2\">")
                .Append(Cell("ticker", x.Company.Ticker)).Append(Cell("companyshortname", x.Company.Name))
                .Append(Cell("startdatetime", x.At.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)))
                .Append(Cell("startdatetimetype", x.BeforeOpen ? "BMO" : "AMC"))
                .Append(Cell("epsestimate", x.Estimate.Inv("0.00")))
                .Append(Cell("epsactual", x.IsOut ? x.Actual.Inv("0.00") : "-"))
                .Append(Cell("epssurprisepct", x.IsOut ? (x.Surprise >= 0 ? "+" : "") + x.Surprise.Inv("0.00") : "-"))
                .Append("</tr>");
        }
        return html.Append("</tbody></table></body></html>").ToString();
    }

    static IResult Nasdaq(string name, DateOnly day)
    {
        static string Money(double v) => (v < 0 ? "($" : "$") + Math.Abs(v).Inv("0.00") + (v < 0 ? ")" : "");
        static string Us(DateOnly d) => d.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
        object data = name switch
        {
            "earnings" => new
            {
                asOf = day.ToString("ddd, MMM d, yyyy", CultureInfo.InvariantCulture),
                rows = day.IsWeekday() ? Report.On(day).Select(x => new Dictionary<string, object?>
                {
                    ["lastYearRptDt"] = Us(x.Day.AddYears(-1)), ["lastYearEPS"] = Money(x.Estimate * 0.9),
                    ["time"] = x.BeforeOpen ? "time-pre-market" : "time-after-hours", ["symbol"] = x.Company.Ticker, ["name"] = x.Company.Name,
                    ["marketCap"] = "$" + (x.Company.Shares * x.Company.Price).ToString("#,0", CultureInfo.InvariantCulture),
                    ["fiscalQuarterEnding"] = x.QuarterEnd.ToString("MMM/yyyy", CultureInfo.InvariantCulture),
                    ["epsForecast"] = Money(x.Estimate), ["noOfEsts"] = (Seed.Hash(x.Company.Ticker) % 20 + 3).ToString(CultureInfo.InvariantCulture),
                    ["eps"] = x.IsOut ? Money(x.Actual) : null, ["surprise"] = x.IsOut ? x.Surprise.Inv("0.00") : null,
                    ["priceChangePercent"] = x.IsOut ? (x.Move >= 0 ? "+" : "") + x.Move.Inv("0.00") + "%" : null,
                }).ToList() : [],
            },
            "economicevents" => new
            {
                rows = Indicator.Between(day.AddDays(-1), day.AddDays(-1)).OrderBy(x => x.Indicator.At(x.Day)).Select(x => new
                {
                    gmt = x.Indicator.At(x.Day).UtcDateTime.ToString("HH:mm", CultureInfo.InvariantCulture), country = x.Indicator.Country,
                    eventName = x.Indicator.Name, actual = x.Indicator.Actual(x.Day) ?? "", consensus = x.Indicator.Figure(x.Day, "consensus"),
                    previous = x.Indicator.Previous(x.Day), impact = x.Indicator.Impact,
                    description = $"{x.Indicator.Name} for {x.Indicator.Country}.",
                }).ToList(),
            },
            "dividends" => new
            {
                calendar = new
                {
                    rows = Company.All.Where(c => day.IsWeekday() && Seed.For(c.Ticker, day, "div").Next(40) == 0).Select(c =>
                    {
                        var rate = Math.Round(Seed.For(c.Ticker, "div").Between(0.1, 1.5), 2);
                        return new { companyName = c.Name, symbol = c.Ticker, dividend_Ex_Date = Us(day), payment_Date = Us(day.AddDays(21)), record_Date = Us(day.AddDays(1)), dividend_Rate = rate, indicated_Annual_Dividend = rate * 4, announcement_Date = Us(day.AddDays(-20)) };
                    }).ToList(),
                },
            },
            "splits" => new
            {
                rows = Company.All.Where(c => day.IsWeekday() && Seed.For(c.Ticker, day, "split").Next(1500) == 0).Select(c => new
                {
                    symbol = c.Ticker, name = c.Name, ratio = $"{Seed.For(c.Ticker, day).Next(2, 5)} : 1", payableDate = Us(day.AddDays(-1)), executionDate = Us(day), announcedDate = Us(day.AddDays(-30)),
                }).ToList(),
            },
            _ => null!,
        };
        return data is null
            ? Results.Json(new { data = (object?)null, message = "Not Found", status = new { rCode = 404 } }, statusCode: 404)
            : Results.Json(new { data, message = (string?)null, status = new { rCode = 200, bCodeMessage = (string?)null, developerMessage = (string?)null } });
    }

    static IResult ForexFactory(DateOnly any)
    {
        var sunday = any.AddDays(-(int)any.DayOfWeek);
        return Results.Json(Indicator.Between(sunday, sunday.AddDays(6)).OrderBy(x => x.Indicator.At(x.Day)).Select(x => new Dictionary<string, string?>
        {
            ["title"] = x.Indicator.Name, ["country"] = x.Indicator.Currency,
            ["date"] = x.Indicator.At(x.Day).ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture),
            ["impact"] = x.Indicator.Impact, ["forecast"] = x.Indicator.Figure(x.Day, "consensus"), ["previous"] = x.Indicator.Previous(x.Day),
            ["actual"] = x.Indicator.Actual(x.Day),
        }).ToList());
    }

    static readonly (string Key, double Phase, double Base, double Spread)[] CnnParts =
    [
        ("market_momentum_sp500", 1, 5000, 400), ("market_momentum_sp125", 1.3, 4900, 300), ("stock_price_strength", 2, 0, 4),
        ("stock_price_breadth", 3, 800, 500), ("put_call_options", 4, 0.85, 0.2), ("market_volatility_vix", 5, 17, 6),
        ("market_volatility_vix_50", 5.4, 17, 3), ("safe_haven_demand", 6, 0, 4), ("junk_bond_demand", 7, 1.8, 0.6),
    ];

    /// <summary>
    /// The index here is synthetic: two sine waves over the day number plus seeded noise, clamped
    /// to 0 to 100. CNN computes its index from market data.
    /// </summary>
    static double Score(DateOnly d, double phase = 0)
    {
        var n = d.DayNumber;
        return Math.Round(Math.Clamp(50 + 28 * Math.Sin(n / 23.0 + phase) + 12 * Math.Sin(n / 7.3 + 2 * phase) + Seed.For("fg", d, phase).Between(-4, 4), 0, 100), 4);
    }

    static string Rating(double s) => s < 25 ? "extreme fear" : s < 45 ? "fear" : s <= 55 ? "neutral" : s < 75 ? "greed" : "extreme greed";

    static DateOnly Last(DateOnly d) { while (!d.IsWeekday()) d = d.AddDays(-1); return d; }

    static Dictionary<string, object> Cnn(DateOnly from)
    {
        var today = Last(Seed.Today);
        var now = DateTimeOffset.UtcNow;
        var days = Enumerable.Range(0, Math.Max(0, today.DayNumber - from.DayNumber + 1)).Select(from.AddDays).Where(x => x.IsWeekday()).ToList();
        static double Ms(DateOnly d) => new DateTimeOffset(d.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero).ToUnixTimeMilliseconds();
        var score = Score(today);
        var result = new Dictionary<string, object>
        {
            ["fear_and_greed"] = new
            {
                score, rating = Rating(score), timestamp = now.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture),
                previous_close = Score(Last(today.AddDays(-1))), previous_1_week = Score(Last(today.AddDays(-7))),
                previous_1_month = Score(Last(today.AddMonths(-1))), previous_1_year = Score(Last(today.AddYears(-1))),
            },
            ["fear_and_greed_historical"] = new { timestamp = Ms(today), score, rating = Rating(score), data = days.Select(d => new { x = Ms(d), y = Score(d), rating = Rating(Score(d)) }) },
        };
        foreach (var (key, phase, value, spread) in CnnParts)
        {
            double Value(DateOnly d) => Math.Round(value + spread * (Score(d, phase) - 50) / 50, 4);
            var partScore = Score(today, phase);
            result[key] = new { timestamp = Ms(today), score = partScore, rating = Rating(partScore), data = days.Select(d => new { x = Ms(d), y = Value(d), rating = Rating(Score(d, phase)) }) };
        }
        return result;
    }
}
