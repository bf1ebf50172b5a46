namespace CYRINO.Contracts.Requests.Flex;

/// <summary>
/// Both dates are nullable because a query id may fix the range. To is inclusive, so From equal to
/// To covers one day.
/// </summary>
public class FlexStatementRequest
{
    /// <summary>First day of the range; omitted while a query id fixes the report's own range.</summary>
    public DateOnly? From { get; set; }

    /// <summary>Last day of the range, inclusive; omitted while a query id fixes the report's own range.</summary>
    public DateOnly? To { get; set; }

    /// <summary>Token override for this run; blank falls back to the stored Flex token.</summary>
    public string Token { get; set; } = string.Empty;

    /// <summary>Query id override for this run; blank falls back to the stored id, then to Trades-by-date.</summary>
    public string QueryId { get; set; } = string.Empty;
}
