namespace CYRINO.Contracts.Constants;

public static class SecConstants
{
    /// <summary>The periodic report forms whose facts are read (first listed wins ties).</summary>
    public static readonly IReadOnlyList<string> SharesOutstandingForms = ["10-Q", "10-K", "10-Q/A", "10-K/A", "20-F", "20-F/A", "40-F", "40-F/A"];

    /// <summary>
    /// Per SEC ticker, what one share of each class counts as in that ticker's shares, for companies whose
    /// classes convert at a fixed ratio (a missing class counts 1).
    /// </summary>
    public static readonly IReadOnlyDictionary<string, IReadOnlyDictionary<string, decimal>> ShareClassRatios =
        new Dictionary<string, IReadOnlyDictionary<string, decimal>>
        {
            ["BRK-B"] = new Dictionary<string, decimal> { ["CommonClassAMember"] = 1500m, ["CommonClassBMember"] = 1m },
            ["BRK-A"] = new Dictionary<string, decimal> { ["CommonClassAMember"] = 1m, ["CommonClassBMember"] = 1m / 1500m },
        };

    public static readonly TimeSpan MaxFactAge = TimeSpan.FromDays(500);
    public static readonly TimeSpan FailureBackoff = TimeSpan.FromMinutes(5);
    public static readonly TimeSpan SharesOutstandingTtl = TimeSpan.FromDays(1);
    public static readonly TimeSpan SharesNotFoundTtl = TimeSpan.FromDays(7);
    public static readonly TimeSpan HttpTimeout = TimeSpan.FromSeconds(30);

    /// <summary>Gap between two SEC requests (SEC allows 10 a second).</summary>
    public static readonly TimeSpan RequestSpacing = TimeSpan.FromMilliseconds(150);
}
