namespace CYRINO.Contracts.Constants;

public static class OrderConstants
{
    public static readonly TimeSpan OrdersChangedDebounce = TimeSpan.FromMilliseconds(250);

    /// <summary>A second quick-order click within this time is taken as a repeat.</summary>
    public static readonly TimeSpan QuickOrderRepeatWindow = TimeSpan.FromSeconds(1);
    public static readonly TimeSpan ModifyAnswerTimeout = TimeSpan.FromSeconds(10);
}
