/*
 * Lists symbols for one day; Symbols starts as an empty list, so it is not null unless assigned.
 */
namespace CYRINO.Contracts.Requests.Calendar;

public class GetEarningsResultsRequest
{
    public IReadOnlyList<string> Symbols { get; set; } = [];

    /// <summary>The day to show.</summary>
    public DateOnly Date { get; set; }

    public bool Refresh { get; set; }
}
