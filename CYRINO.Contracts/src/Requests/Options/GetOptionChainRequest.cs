using CYRINO.Contracts.Dtos.Contracts;

namespace CYRINO.Contracts.Requests.Options;

/// <summary>
/// Underlying defaults to a new contract, so it is never null unless set so.
/// </summary>
public class GetOptionChainRequest
{
    /// <summary>The underlying the chain is for, with its exchange and currency.</summary>
    public ContractDto Underlying { get; set; } = new();

    /// <summary>The expiry to list strikes for, in YYYYMMDD form.</summary>
    public string Expiry { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to empty like Expiry.
    /// </summary>
    public string TradingClass { get; set; } = string.Empty;
}
