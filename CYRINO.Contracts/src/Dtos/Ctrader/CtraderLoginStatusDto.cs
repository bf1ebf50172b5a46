/*
 * Reports app configuration and sign-in state as init-only flags, plus the last account id.
 */
namespace CYRINO.Contracts.Dtos.Ctrader;

public class CtraderLoginStatusDto
{
    public bool IsAppConfigured { get; init; }
    public bool HasBuiltInApp { get; init; }
    public bool UsesOwnApp { get; init; }
    public bool IsSignedIn { get; init; }
    public bool CanTrade { get; init; }
    public long LastAccountId { get; init; }
}
