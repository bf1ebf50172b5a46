/*
 * Holds the cTrader account id and a flag for whether that account is live.
 */
namespace CYRINO.Contracts.Entities;

public class CtraderSettingsEntity
{
    public long AccountId { get; set; }
    public bool IsLive { get; set; }
}
