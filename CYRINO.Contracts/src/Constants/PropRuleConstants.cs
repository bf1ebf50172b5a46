/*
 * Holds prop-account rule settings as read-only values: warning levels, timing windows, a cutoff
 * date and two country-keyed tables for economic releases. The two tables use the same country
 * names as keys. Both carry both spellings of the euro area, "Euro Zone" and "Eurozone", so either
 * form finds an entry. Their keys compare case-sensitively with the default comparer.
 */
namespace CYRINO.Contracts.Constants;

/// <summary>
/// HighImpactReleases has no "United States", France, Italy or Spain key, although
/// CountryCurrencies maps all four; a lookup for those countries finds a currency but no release
/// list. Because matching is on the start of the name, "CPI" and "Core CPI" are separate entries:
/// "Core CPI y/y" does not begin with "CPI".
/// </summary>
public static class PropRuleConstants
{
    /// <summary>The percent of a loss limit used at which the three warnings start.</summary>
    public static readonly IReadOnlyList<int> DefaultWarnLevels = [50, 75, 90];

    /// <summary>How close to a high-impact release trading is restricted (either side).</summary>
    public static readonly TimeSpan RestrictedEventWindow = TimeSpan.FromMinutes(2);
    /// <summary>
    /// One day ahead, 24 times EventsRefreshInterval.
    /// </summary>
    public static readonly TimeSpan EventLookahead = TimeSpan.FromDays(1);
    public static readonly TimeSpan EventsRefreshInterval = TimeSpan.FromHours(1);
    public static readonly TimeSpan BreakWarnBefore = TimeSpan.FromHours(2);
    /// <summary>
    /// The same two hours as BreakWarnBefore.
    /// </summary>
    public static readonly TimeSpan LongBreak = TimeSpan.FromHours(2);
    public static readonly TimeSpan MidnightWarnBefore = TimeSpan.FromMinutes(15);
    /// <summary>
    /// The same thirty seconds as PollInterval.
    /// </summary>
    public static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(30);
    public static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(30);

    /// <summary>One-step accounts bought from this date use the positive-days best-day rule.</summary>
    public static readonly DateOnly OneStepNewBestDayFrom = new(2025, 7, 1);

    /// <summary>The currency an economic calendar country's releases move.</summary>
    public static readonly IReadOnlyDictionary<string, string> CountryCurrencies = new Dictionary<string, string>
    {
        ["United States"] = "USD",
        ["Euro Zone"] = "EUR",
        ["Eurozone"] = "EUR",
        ["Germany"] = "EUR",
        ["France"] = "EUR",
        ["Italy"] = "EUR",
        ["Spain"] = "EUR",
        ["United Kingdom"] = "GBP",
        ["Japan"] = "JPY",
        ["Canada"] = "CAD",
        ["Australia"] = "AUD",
        ["New Zealand"] = "NZD",
        ["Switzerland"] = "CHF",
        ["China"] = "CNY",
    };

    /// <summary>Non-US high-impact releases per country, matched on the start of the release name.</summary>
    public static readonly IReadOnlyDictionary<string, IReadOnlyList<string>> HighImpactReleases = new Dictionary<string, IReadOnlyList<string>>
    {
        ["Euro Zone"] = ["ECB Interest Rate Decision", "Deposit Facility Rate", "ECB Press Conference", "ECB President Lagarde Speaks", "CPI", "Core CPI", "GDP"],
        ["Eurozone"] = ["ECB Interest Rate Decision", "Deposit Facility Rate", "ECB Press Conference", "ECB President Lagarde Speaks", "CPI", "Core CPI", "GDP"],
        ["Germany"] = ["CPI", "GDP", "Ifo Business Climate", "ZEW Economic Sentiment"],
        ["United Kingdom"] = ["BoE Interest Rate Decision", "CPI", "Core CPI", "GDP", "Claimant Count Change"],
        ["Japan"] = ["BoJ Interest Rate Decision", "BoJ Press Conference", "National Core CPI", "Tokyo Core CPI"],
        ["Canada"] = ["BoC Interest Rate Decision", "Employment Change", "Unemployment Rate", "CPI", "Core CPI"],
        ["Australia"] = ["RBA Interest Rate Decision", "Employment Change", "Unemployment Rate", "CPI"],
        ["New Zealand"] = ["RBNZ Interest Rate Decision", "CPI", "GDP", "Employment Change"],
        ["Switzerland"] = ["SNB Interest Rate Decision", "CPI"],
        ["China"] = ["GDP", "Manufacturing PMI", "Caixin Manufacturing PMI", "CPI"],
    };
}
