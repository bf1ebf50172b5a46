/*
 * Holds a date range and a country; From and To stay default(DateOnly) until set.
 */
namespace CYRINO.Contracts.Requests.Calendar;

public class GetEconomicReleasesRequest
{
    public DateOnly From { get; set; }

    public DateOnly To { get; set; }

    public string Country { get; set; } = string.Empty;
}
