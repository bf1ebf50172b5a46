namespace CYRINO.Contracts.Requests.Flex;

/// <summary>
/// Each field clears its stored value when blank. The empty defaults therefore clear anything not
/// sent.
/// </summary>
public class SaveFlexSettingsRequest
{
    /// <summary>The Flex Web Service token; blank clears it.</summary>
    public string Token { get; set; } = string.Empty;

    /// <summary>The saved Activity Flex Query to use instead of Trades-by-date; blank clears it.</summary>
    public string ActivityQueryId { get; set; } = string.Empty;

    /// <summary>
    /// The saved FlexTradeConfirm query that renders each fill's Order Reference — the only query
    /// Flex offers that carries it; blank clears it.
    /// </summary>
    public string TradeConfirmQueryId { get; set; } = string.Empty;
}
