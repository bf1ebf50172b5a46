/*
 * Holds trade-journal timing: a two-second fill refresh delay, with P&L sampled each minute and
 * saved every five.
 */
namespace CYRINO.Contracts.Constants;

public static class TradeJournalConstants
{
    public static readonly TimeSpan FillRefreshDelay = TimeSpan.FromSeconds(2);
    public static readonly TimeSpan PnlSampleInterval = TimeSpan.FromMinutes(1);
    public static readonly TimeSpan PnlSaveInterval = TimeSpan.FromMinutes(5);
}
