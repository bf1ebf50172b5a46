namespace CYRINO.Contracts.Dtos.Calendar;

// One page of the Yahoo earnings JSON: this page's rows plus the whole-list total.
public class YahooEarningsPageDto
{
    /// <summary>
    /// Position of this page's first row within the whole list.
    /// </summary>
    public int First { get; set; }
    /// <summary>
    /// The whole-list total, which compared with First tells whether more pages remain.
    /// </summary>
    public int Total { get; set; }
    public IReadOnlyList<EarningsResultDto> Rows { get; set; } = Array.Empty<EarningsResultDto>();
}
