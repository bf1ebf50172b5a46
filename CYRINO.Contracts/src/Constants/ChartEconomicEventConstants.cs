namespace CYRINO.Contracts.Constants;

public static class ChartEconomicEventConstants
{
    /// <summary>
    /// The US releases labelled on charts by default, most important first, matched on the start of
    /// the release name (a longer name must come before a shorter one it starts with).
    /// </summary>
    public static readonly IReadOnlyList<(string Name, string Short)> MajorReleases =
    [
        ("Fed Interest Rate Decision", "FOMC"),
        ("FOMC Statement", "FOMC"),
        ("Nonfarm Payrolls", "NFP"),
        ("Core CPI", "Core CPI"),
        ("CPI", "CPI"),
        ("FOMC Press Conference", "FOMC PC"),
        ("Core PCE Price Index", "Core PCE"),
        ("PCE Price Index", "PCE"),
        ("GDP", "GDP"),
        ("Unemployment Rate", "Unemp."),
        ("FOMC Meeting Minutes", "FOMC Min."),
        ("Core PPI", "Core PPI"),
        ("PPI", "PPI"),
        ("Core Retail Sales", "Core Retail"),
        ("Retail Sales", "Retail"),
        ("ISM Manufacturing PMI", "ISM Mfg"),
        ("ISM Non-Manufacturing PMI", "ISM Svcs"),
        ("ISM Services PMI", "ISM Svcs"),
        ("Average Hourly Earnings", "AHE"),
        ("JOLTs Job Openings", "JOLTS"),
        ("ADP Nonfarm Employment Change", "ADP"),
        ("Initial Jobless Claims", "Claims"),
        ("CB Consumer Confidence", "Conf."),
        ("Michigan Consumer Sentiment", "UMich"),
    ];

    /// <summary>Words before a speaker's surname that mark a Federal Reserve speech.</summary>
    public static readonly IReadOnlySet<string> FedSpeechMarkers = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "Fed", "FOMC", "Fed's" };

    public static readonly TimeSpan UnsettledTtl = TimeSpan.FromMinutes(5);
}
