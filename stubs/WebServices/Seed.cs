// Stand-in for the data behind the web services: randomness seeded by what was asked, and the listed companies (part of stubs/WebServices).
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace WebServices;

/// <summary>Deterministic randomness from what was asked, and the listed companies.</summary>
public static class Seed
{
    public static readonly TimeZoneInfo NewYork = TimeZoneInfo.FindSystemTimeZoneById("America/New_York");

    public static Random For(params object[] parts) => new(Hash(string.Join('|', parts.Select(x => Convert.ToString(x, CultureInfo.InvariantCulture)))));

    public static int Hash(string text) => BitConverter.ToInt32(SHA256.HashData(Encoding.UTF8.GetBytes(text))) & int.MaxValue;

    public static string Hex(string text, int length) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)))[..length];

    public static double Between(this Random random, double low, double high) => low + random.NextDouble() * (high - low);

    public static string Inv(this double value, string format = "0.##") => value.ToString(format, CultureInfo.InvariantCulture);

    public static string Iso(this DateOnly day) => day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    public static DateOnly Today => DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(DateTimeOffset.UtcNow, NewYork).DateTime);

    public static bool IsWeekday(this DateOnly day) => day.DayOfWeek is not (DayOfWeek.Saturday or DayOfWeek.Sunday);

    public static DateTimeOffset At(DateOnly day, int hour, int minute)
    {
        var local = day.ToDateTime(new TimeOnly(hour, minute));
        return new DateTimeOffset(local, NewYork.GetUtcOffset(local));
    }

    public static bool TryDate(string? text, out DateOnly day) =>
        DateOnly.TryParseExact(text, ["yyyy-MM-dd", "yyyyMMdd"], CultureInfo.InvariantCulture, DateTimeStyles.None, out day);
}

public sealed record Company(string Ticker, int Cik, string Name, string Exchange)
{
    public static readonly IReadOnlyList<Company> All =
    [
        new("AAPL", 320193, "Apple Inc.", "NASDAQ"), new("MSFT", 789019, "Microsoft Corp", "NASDAQ"),
        new("AMZN", 1018724, "Amazon.com, Inc.", "NASDAQ"), new("GOOGL", 1652044, "Alphabet Inc.", "NASDAQ"),
        new("META", 1326801, "Meta Platforms, Inc.", "NASDAQ"), new("TSLA", 1318605, "Tesla, Inc.", "NASDAQ"),
        new("NVDA", 1045810, "NVIDIA Corp", "NASDAQ"), new("JPM", 19617, "JPMorgan Chase & Co", "NYSE"),
        new("JNJ", 200406, "Johnson & Johnson", "NYSE"), new("V", 1403161, "Visa Inc.", "NYSE"),
        new("WMT", 104169, "Walmart Inc.", "NYSE"), new("XOM", 34088, "Exxon Mobil Corp", "NYSE"),
        new("PG", 80424, "Procter & Gamble Co", "NYSE"), new("KO", 21344, "Coca-Cola Co", "NYSE"),
        new("INTC", 50863, "Intel Corp", "NASDAQ"), new("AMD", 2488, "Advanced Micro Devices Inc", "NASDAQ"),
        new("NFLX", 1065280, "Netflix Inc", "NASDAQ"), new("DIS", 1744489, "Walt Disney Co", "NYSE"),
        new("BAC", 70858, "Bank of America Corp", "NYSE"), new("CSCO", 858877, "Cisco Systems, Inc.", "NASDAQ"),
        new("ORCL", 1341439, "Oracle Corp", "NYSE"), new("IBM", 51143, "International Business Machines Corp", "NYSE"),
        new("PEP", 77476, "PepsiCo, Inc.", "NASDAQ"), new("MA", 1141391, "Mastercard Inc", "NYSE"),
        new("CVX", 93410, "Chevron Corp", "NYSE"), new("HD", 354950, "Home Depot, Inc.", "NYSE"),
        new("PFE", 78003, "Pfizer Inc.", "NYSE"), new("T", 732717, "AT&T Inc.", "NYSE"),
        new("BA", 12927, "Boeing Co", "NYSE"), new("GS", 886982, "Goldman Sachs Group Inc", "NYSE"),
        new("ADBE", 796343, "Adobe Inc.", "NASDAQ"), new("CRM", 1108524, "Salesforce, Inc.", "NYSE"),
        new("QCOM", 804328, "Qualcomm Inc", "NASDAQ"), new("MCD", 63908, "McDonald's Corp", "NYSE"),
        new("NKE", 320187, "Nike, Inc.", "NYSE"), new("COST", 909832, "Costco Wholesale Corp", "NASDAQ"),
        new("UBER", 1543151, "Uber Technologies, Inc", "NYSE"), new("PYPL", 1633917, "PayPal Holdings, Inc.", "NASDAQ"),
        new("SBUX", 829224, "Starbucks Corp", "NASDAQ"), new("GE", 40545, "General Electric Co", "NYSE"),
    ];

    public static Company? ByTicker(string? ticker) => All.FirstOrDefault(x => string.Equals(x.Ticker, ticker?.Trim(), StringComparison.OrdinalIgnoreCase));

    public static Company? ByCik(int cik) => All.FirstOrDefault(x => x.Cik == cik);

    /// <summary>A listed company, or one made up from the asked ticker.</summary>
    public static Company Of(string ticker) => ByTicker(ticker) ?? new(ticker.ToUpperInvariant(), 2_000_000 + Seed.Hash(ticker.ToUpperInvariant()) % 1_000_000, ticker.ToUpperInvariant() + " Holdings Inc.", "NYSE");

    public double Shares => Seed.For(Ticker, "shares").Between(0.3e9, 16e9);

    /// <summary>
    /// Price is fixed for each ticker, because the same seed gives the same value between 20 and
    /// 600 on every call and every day, whereas a real quote moves while the market trades.
    /// </summary>
    public double Price => Seed.For(Ticker, "price").Between(20, 600);
}
