namespace CYRINO.Contracts.Constants;

public static class NewsConstants
{
    public static readonly TimeSpan RecentWindow = TimeSpan.FromMinutes(15);
    public static readonly TimeSpan StoryWindow = TimeSpan.FromHours(1);
    public static readonly TimeSpan ProviderChangeDelay = TimeSpan.FromMilliseconds(500);
    public static readonly TimeSpan SearchDelay = TimeSpan.FromMilliseconds(300);
    public static readonly TimeSpan TickerMissTtl = TimeSpan.FromDays(1);
    public static readonly TimeSpan AlertMaxAge = TimeSpan.FromMinutes(5);
    public static readonly TimeSpan ArticleCacheTtl = TimeSpan.FromMinutes(30);

    /// <summary>
    /// The marker a saved provider selection holds for a source once that source was saved; it is the
    /// prefix of the source's provider keys ("sourceId:code").
    /// </summary>
    public static string GetSourceMarker(string sourceId) => sourceId + ":";

    /// <summary>The free IB API news providers every account shares, with IB's fixed broad tape contract (symbol, exchange).</summary>
    public static readonly IReadOnlyDictionary<string, (string Symbol, string Exchange)> SharedBroadTapes =
        new Dictionary<string, (string Symbol, string Exchange)>
        {
            ["BRFG"] = ("BRFG:BRFG_ALL", "BRFG"),
            ["BRFUPDN"] = ("BRFUPDN:BRF_ALL", "BRFUPDN"),
            ["DJNL"] = ("DJNL:DJNL_ALL", "DJNL"),
        };

    /// <summary>Upper-case words in parentheses that are not tickers.</summary>
    public static readonly IReadOnlySet<string> NotTickers = new HashSet<string>(StringComparer.Ordinal)
    {
        "AI", "AM", "PM", "ET", "EST", "EDT", "UTC", "GMT", "US", "USA", "UK", "EU", "UAE", "UN", "CEO", "CFO", "COO", "CTO",
        "IPO", "ETF", "ETFS", "ADR", "ADS", "REIT", "SPAC", "LLC", "LP", "INC", "LTD", "PLC", "NV", "AG", "SE", "SA", "GMBH",
        "EPS", "GAAP", "EBITDA", "YOY", "QOQ", "YTD", "TTM", "FY", "AUM", "NAV", "ESG", "RD", "IP", "API", "SAAS",
        "GDP", "CPI", "PPI", "PCE", "PMI", "FOMC", "FED", "ECB", "BOE", "BOJ", "SEC", "FDA", "FTC", "DOJ", "IRS", "EPA",
        "FDIC", "OPEC", "NATO", "WHO", "NASA", "NYSE", "NASDAQ", "OTC", "OTCQX", "OTCQB", "TSX", "TSXV", "LSE", "ASX", "CSE",
        "USD", "EUR", "GBP", "JPY", "CAD", "AUD", "CHF", "CNY", "HKD", "BTC", "ETH", "NEW", "THE", "AND", "FOR", "PR"
    };
}
