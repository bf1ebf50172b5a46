/*
 * Holds a token and query ids for statement imports.
 */
namespace CYRINO.Contracts.Dtos.Flex;

public class FlexSettingsDto
{
    public string Token { get; set; } = string.Empty;
    public string ActivityQueryId { get; set; } = string.Empty;
    public string TradeConfirmQueryId { get; set; } = string.Empty;
    /// <summary>
    /// True only when Token and ActivityQueryId are both non-empty; TradeConfirmQueryId may stay
    /// empty.
    /// </summary>
    public bool IsConfigured => Token.Length > 0 && ActivityQueryId.Length > 0;
}
