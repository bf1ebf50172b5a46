namespace CYRINO.Contracts.Constants;

public static class FlexConstants
{
    public static readonly TimeSpan TradeConfirmInterval = TimeSpan.FromMinutes(15);
    public static readonly TimeSpan ActivityRetryInterval = TimeSpan.FromHours(1);
    public static readonly TimeSpan MissingSectionRecheckInterval = TimeSpan.FromDays(1);
}
