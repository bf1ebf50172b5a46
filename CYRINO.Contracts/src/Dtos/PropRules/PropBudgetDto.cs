namespace CYRINO.Contracts.Dtos.PropRules;

/// <summary>
/// Request and position counters against their ceilings.
/// </summary>
public class PropBudgetDto
{
    /// <summary>Gateway-wide API calls inside the rolling window.</summary>
    public int Requests { get; set; }

    /// <summary>New positions opened on the account today.</summary>
    public int Opened { get; set; }

    /// <summary>Positions currently open on the account.</summary>
    public int OpenCount { get; set; }

    /// <summary>Gateway-wide request ceiling.</summary>
    public int RequestLimit { get; set; }

    /// <summary>Warn level for the request count.</summary>
    public int RequestWarnAt { get; set; }

    /// <summary>Request count past which new requests are refused.</summary>
    public int RequestBlockAt { get; set; }

    /// <summary>Concurrent-position ceiling.</summary>
    public int MaxOpen { get; set; }

    /// <summary>Opened-position ceiling per day.</summary>
    public int MaxPositionsPerDay { get; set; }
}
