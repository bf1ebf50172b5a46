using CYRINO.Contracts.Dtos.Contracts;

namespace CYRINO.Contracts.Requests.Charts;

/// <summary>
/// Before has no default, so an unset value is the minimum instant.
/// </summary>
public class GetFootprintTradesRequest
{
    public ContractDto Contract { get; set; } = new();

    /// <summary>The instant to page older trades from, usually the earliest time already held.</summary>
    public DateTimeOffset Before { get; set; }
}
