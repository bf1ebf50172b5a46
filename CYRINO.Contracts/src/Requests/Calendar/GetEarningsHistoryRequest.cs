/*
 * Names one symbol, empty by default, plus a Refresh flag that is false unless set.
 */
namespace CYRINO.Contracts.Requests.Calendar;

public class GetEarningsHistoryRequest
{
    public string Symbol { get; set; } = string.Empty;

    public bool Refresh { get; set; }
}
