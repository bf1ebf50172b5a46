/*
 * Describes the news feed definitions and lookup tables for SEC forms, 8-K items and press-release
 * exhibit types, all built once when the type initializes. Feeds holds ten definitions: one of
 * kind Sec and nine of kind Rss, polling every one, two or five minutes. The two string sets
 * compare case-insensitively, so a form written "sc 13g" still matches "SC 13G". The 8-K item
 * dictionary uses the default case-sensitive comparer, so its keys must be written exactly as
 * "2.02". UserAgent is the only member computed on each call; it interpolates the given version
 * into an otherwise fixed string.
 */
using CYRINO.Contracts.Dtos.News;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Constants;

/// <summary>
/// SymbolUrl templates carry composite-format placeholders. Each has {0}, and only the SEC one also
/// has {1}, so filling that one through string.Format with a single argument would throw a
/// FormatException. Feeds without a SymbolUrl (PRN, GNW, BW, CNBC, MW, FED) offer only their
/// BroadUrls. Five feeds set SelectedByDefault and three set TagsSymbols; the others leave those
/// properties at their defaults.
/// </summary>
public static class FeedNewsConstants
{
    /// <summary>
    /// Twenty seconds per request, eighty times HostRequestSpacing, so a slow request to one host
    /// spans many spacing gaps.
    /// </summary>
    public static readonly TimeSpan HttpTimeout = TimeSpan.FromSeconds(20);

    /// <summary>Minimum gap between two requests to one host (SEC asks for no more than 10 a second).</summary>
    public static readonly TimeSpan HostRequestSpacing = TimeSpan.FromMilliseconds(250);

    /// <summary>
    /// Five minutes, equal to the slowest PollInterval in Feeds and longer than the one- and
    /// two-minute ones, so a faster feed polls several times within one such span.
    /// </summary>
    public static readonly TimeSpan SymbolFetchTtl = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Fifteen minutes, three times SymbolFetchTtl.
    /// </summary>
    public static readonly TimeSpan TickerMapRetry = TimeSpan.FromMinutes(15);

    /// <summary>The User-Agent of feed requests; SEC EDGAR requires a name and a contact address.</summary>
    public static string UserAgent(string version) => $"EdgarWorkstation/{version} office@workstation.example";

    /// <summary>The news feeds the app reads itself (provider codes are the feeds' ids).</summary>
    public static readonly IReadOnlyList<NewsFeedDefinitionDto> Feeds =
    [
        new()
        {
            // The only feed of kind Sec, and the only one whose SymbolUrl takes a second format
            // argument {1} after {0}. Its broad URL asks for the current 8-K list (type=8-K), the
            // form whose item numbers SecItemNames maps to titles; 8-K is absent from
            // SecExcludedForms. It polls every minute, the fastest interval here. The 250 ms
            // HostRequestSpacing caps requests to one host at four a second.
            Kind = NewsFeedKind.Sec,
            Code = "SEC",
            Name = "SEC EDGAR filings",
            SymbolUrl = "https://www.sec.gov/cgi-bin/browse-edgar?action=getcompany&CIK={0}&type=&dateb={1}&owner=include&count=40&output=atom",
            BroadUrls = ["https://www.sec.gov/cgi-bin/browse-edgar?action=getcurrent&type=8-K&company=&dateb=&owner=include&start=0&count=40&output=atom"],
            PollInterval = TimeSpan.FromMinutes(1),
            SelectedByDefault = true,
        },
        new()
        {
            Kind = NewsFeedKind.Rss,
            Code = "PRN",
            Name = "PR Newswire",
            BroadUrls = ["https://www.prnewswire.com/rss/news-releases-list.rss"],
            TagsSymbols = true,
            PollInterval = TimeSpan.FromMinutes(1),
            SelectedByDefault = true,
        },
        new()
        {
            Kind = NewsFeedKind.Rss,
            Code = "GNW",
            Name = "GlobeNewswire",
            BroadUrls = ["https://www.globenewswire.com/RssFeed/orgclass/1/feedTitle/GlobeNewswire%20-%20News%20about%20Public%20Companies"],
            TagsSymbols = true,
            PollInterval = TimeSpan.FromMinutes(1),
            SelectedByDefault = true,
        },
        new()
        {
            Kind = NewsFeedKind.Rss,
            Code = "BW",
            Name = "Business Wire",
            BroadUrls = ["https://feed.businesswire.com/rss/home/?rss=G1QFDERJXkJeGVtRWA=="],
            TagsSymbols = true,
            PollInterval = TimeSpan.FromMinutes(1),
            SelectedByDefault = true,
        },
        new()
        {
            Kind = NewsFeedKind.Rss,
            Code = "YF",
            Name = "Yahoo Finance",
            SymbolUrl = "https://feeds.finance.yahoo.com/rss/2.0/headline?s={0}&region=US&lang=en-US",
            BroadUrls = ["https://finance.yahoo.com/news/rssindex"],
            PollInterval = TimeSpan.FromMinutes(2),
            SelectedByDefault = true,
        },
        new()
        {
            Kind = NewsFeedKind.Rss,
            Code = "SA",
            Name = "Seeking Alpha",
            SymbolUrl = "https://seekingalpha.com/api/sa/combined/{0}.xml",
            BroadUrls = ["https://seekingalpha.com/market_currents.xml"],
            PollInterval = TimeSpan.FromMinutes(2),
        },
        new()
        {
            Kind = NewsFeedKind.Rss,
            Code = "NASDAQ",
            Name = "Nasdaq",
            SymbolUrl = "https://www.nasdaq.com/feed/rssoutbound?symbol={0}",
            BroadUrls = ["https://www.nasdaq.com/feed/rssoutbound?category=Markets"],
            PollInterval = TimeSpan.FromMinutes(5),
        },
        new()
        {
            Kind = NewsFeedKind.Rss,
            Code = "CNBC",
            Name = "CNBC",
            BroadUrls = ["https://search.cnbc.com/rs/search/combinedcms/view.xml?partnerId=wrss01&id=100003114"],
            PollInterval = TimeSpan.FromMinutes(2),
        },
        new()
        {
            Kind = NewsFeedKind.Rss,
            Code = "MW",
            Name = "MarketWatch",
            BroadUrls = ["https://feeds.content.dowjones.io/public/rss/mw_topstories"],
            PollInterval = TimeSpan.FromMinutes(2),
        },
        new()
        {
            Kind = NewsFeedKind.Rss,
            Code = "FED",
            Name = "Federal Reserve",
            BroadUrls = ["https://www.federalreserve.gov/feeds/press_all.xml"],
            PollInterval = TimeSpan.FromMinutes(5),
        },
    ];

    /// <summary>SEC forms left out of the SEC feed: ownership reports, prospectus pieces and other routine filings.</summary>
    public static readonly IReadOnlySet<string> SecExcludedForms = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "3", "4", "5", "144", "13F-HR", "13F-NT", "SC 13G", "SC 13D", "SCHEDULE 13G", "SCHEDULE 13D", "D", "FWP",
        "424B1", "424B2", "424B3", "424B4", "424B5", "424B7", "424B8", "497", "497K", "N-PX", "N-CSR", "N-CSRS", "NPORT-P",
        "CORRESP", "UPLOAD", "EFFECT", "S-8", "S-8 POS", "11-K", "SD", "ARS", "DEFA14A", "PX14A6G", "CERT", "CERTNYS", "CERTNAS",
        "25-NSE", "X-17A-5", "MA-I", "IRANNOTICE"
    };

    /// <summary>8-K item numbers and their names.</summary>
    public static readonly IReadOnlyDictionary<string, string> SecItemNames = new Dictionary<string, string>
    {
        ["1.01"] = "Entry into a Material Definitive Agreement",
        ["1.02"] = "Termination of a Material Definitive Agreement",
        ["1.03"] = "Bankruptcy or Receivership",
        ["1.04"] = "Mine Safety - Reporting of Shutdowns and Patterns of Violations",
        ["1.05"] = "Material Cybersecurity Incidents",
        ["2.01"] = "Completion of Acquisition or Disposition of Assets",
        ["2.02"] = "Results of Operations and Financial Condition",
        ["2.03"] = "Creation of a Direct Financial Obligation",
        ["2.04"] = "Triggering Events That Accelerate or Increase a Direct Financial Obligation",
        ["2.05"] = "Costs Associated with Exit or Disposal Activities",
        ["2.06"] = "Material Impairments",
        ["3.01"] = "Notice of Delisting or Failure to Satisfy a Continued Listing Rule",
        ["3.02"] = "Unregistered Sales of Equity Securities",
        ["3.03"] = "Material Modification to Rights of Security Holders",
        ["4.01"] = "Changes in Registrant's Certifying Accountant",
        ["4.02"] = "Non-Reliance on Previously Issued Financial Statements",
        ["5.01"] = "Changes in Control of Registrant",
        ["5.02"] = "Departure or Appointment of Directors or Officers",
        ["5.03"] = "Amendments to Articles of Incorporation or Bylaws",
        ["5.04"] = "Temporary Suspension of Trading Under Employee Benefit Plans",
        ["5.05"] = "Amendments to the Code of Ethics",
        ["5.06"] = "Change in Shell Company Status",
        ["5.07"] = "Submission of Matters to a Vote of Security Holders",
        ["5.08"] = "Shareholder Director Nominations",
        ["6.01"] = "ABS Informational and Computational Material",
        ["6.02"] = "Change of Servicer or Trustee",
        ["6.03"] = "Change in Credit Enhancement or Other External Support",
        ["6.04"] = "Failure to Make a Required Distribution",
        ["6.05"] = "Securities Act Updating Disclosure",
        ["7.01"] = "Regulation FD Disclosure",
        ["8.01"] = "Other Events",
        ["9.01"] = "Financial Statements and Exhibits",
    };

    /// <summary>Filing-index document types that hold a press release (exhibit 99).</summary>
    public static readonly IReadOnlySet<string> SecPressReleaseTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "EX-99.1", "EX-99.2", "EX-99", "EX-99.01"
    };
}
