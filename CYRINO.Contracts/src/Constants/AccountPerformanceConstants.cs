namespace CYRINO.Contracts.Constants;

public static class AccountPerformanceConstants
{
    /// <summary>
    /// Five minutes between saves, so at most twelve saves an hour.
    /// </summary>
    public static readonly TimeSpan SaveInterval = TimeSpan.FromMinutes(5);
}
