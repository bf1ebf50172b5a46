/*
 * Holds one filing's CIK and accession number, its form, acceptance time and link; Items starts
 * empty, so code can iterate it without a null check.
 */
namespace CYRINO.Contracts.Dtos.Calendar;

// One entry of SEC EDGAR's current-filings feed.
public class SecCurrentFilingDto
{
    public int Cik { get; set; }
    public string Company { get; set; } = string.Empty;
    public string Form { get; set; } = string.Empty;
    public string AccessionNumber { get; set; } = string.Empty;
    public DateTimeOffset AcceptedAt { get; set; }
    public string Url { get; set; } = string.Empty;
    public IReadOnlyList<string> Items { get; set; } = [];
}
