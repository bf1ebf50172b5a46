/*
 * Holds three read-only intervals: five minutes, and two of one day.
 */
namespace CYRINO.Contracts.Constants;

public static class FlexConstants
{
    public static readonly TimeSpan TradeConfirmInterval = TimeSpan.FromMinutes(5);
    public static readonly TimeSpan ActivityRetryInterval = TimeSpan.FromDays(1);
    public static readonly TimeSpan MissingSectionRecheckInterval = TimeSpan.FromDays(1);
}
