/*
 * Holds the Flex token and the activity and trade-confirmation query ids, each starting as an
 * empty string.
 */
namespace CYRINO.Contracts.Entities;

public class FlexSettingsEntity
{
    public string Token { get; set; } = string.Empty;
    public string ActivityQueryId { get; set; } = string.Empty;
    public string TradeConfirmQueryId { get; set; } = string.Empty;
}
