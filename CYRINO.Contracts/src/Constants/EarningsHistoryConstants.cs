namespace CYRINO.Contracts.Constants;

public static class EarningsHistoryConstants
{
    // The regular US session in New York time.
    public static readonly TimeOnly SessionOpen = new(9, 30);
    public static readonly TimeOnly SessionClose = new(16, 0);
    public static readonly TimeSpan ReportsTtl = TimeSpan.FromHours(12);
}
