namespace CYRINO.Contracts.Requests.Contracts;

/// <summary>
/// Exchange and Currency have no default, unlike Symbol and SecurityType.
/// </summary>
public class ContractSearchRequest
{
    public string Symbol { get; set; } = string.Empty;

    /// <summary>IBKR security type, e.g. STK, FUT, OPT, CASH, CRYPTO. Empty means any type.</summary>
    public string SecurityType { get; set; } = string.Empty;

    public string Exchange { get; set; }

    public string Currency { get; set; }
}
