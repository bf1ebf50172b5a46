using CYRINO.Contracts.Dtos.Contracts;

namespace CYRINO.Contracts.Requests.MarketDepth;

/// <summary>
/// Rows defaults to 20 levels per side.
/// </summary>
public class SubscribeOrderBookRequest
{
    public ContractDto Contract { get; set; } = new();

    /// <summary>The number of price levels the book is built out to on each side.</summary>
    public int Rows { get; set; } = 20;

    /// <summary>
    /// Defaults to true.
    /// </summary>
    public bool PreferSmartDepth { get; set; } = true;
}
