namespace CYRINO.Contracts.Constants;

public static class CacheConstants
{
    public static readonly TimeSpan ContractTtl = TimeSpan.FromDays(3);
    public static readonly TimeSpan OptionChainTtl = TimeSpan.FromDays(1);
    public static readonly TimeSpan TradingHoursTtl = TimeSpan.FromHours(12);
    /// <summary>
    /// Ten seconds, a third of the 30-second executions refresh interval.
    /// </summary>
    public static readonly TimeSpan ExecutionsTtl = TimeSpan.FromSeconds(10);
    public static readonly TimeSpan SnapshotSaveInterval = TimeSpan.FromSeconds(5);
}
