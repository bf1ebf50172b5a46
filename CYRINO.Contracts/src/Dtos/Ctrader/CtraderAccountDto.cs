/*
 * Describes one account; its init-only properties cannot change after creation.
 */
namespace CYRINO.Contracts.Dtos.Ctrader;

public class CtraderAccountDto
{
    public long AccountId { get; init; }
    public bool IsLive { get; init; }
    public string BrokerName { get; init; } = string.Empty;
    public long? TraderLogin { get; init; }
}
