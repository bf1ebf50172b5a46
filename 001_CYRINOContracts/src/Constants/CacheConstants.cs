namespace CYRINO.Contracts.Constants;

public static class CacheConstants
{
    public static readonly TimeSpan ContractTtl = TimeSpan.FromDays(1);
    public static readonly TimeSpan OptionChainTtl = TimeSpan.FromHours(12);
    public static readonly TimeSpan TradingHoursTtl = TimeSpan.FromHours(12);
    public static readonly TimeSpan ExecutionsTtl = TimeSpan.FromMinutes(1);
    public static readonly TimeSpan SnapshotSaveInterval = TimeSpan.FromSeconds(5);
}
