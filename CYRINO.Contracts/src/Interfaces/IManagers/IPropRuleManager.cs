/*
 * Contract for prop rules per account: get, save and delete a config, where GetConfig may return
 * null, and list statuses. Place, close, modify, protection and cancel requests each get a
 * PropGuardVerdictDto from their own check. RecordRequest records a PropRequestKind against an
 * account, WatchAsync takes a required token, and Changed carries no data.
 */
using CYRINO.Contracts.Dtos.PropRules;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.Orders;
using CYRINO.Contracts.Requests.PropRules;

namespace CYRINO.Contracts.Interfaces.IManagers;

public interface IPropRuleManager
{
    event Action? Changed;
    PropAccountConfigDto? GetConfig(string account);
    PropAccountConfigDto SaveConfig(SavePropAccountConfigRequest request);
    void DeleteConfig(string account);
    IReadOnlyList<PropAccountStatusDto> GetStatuses();
    PropGuardVerdictDto CheckOrder(PlaceOrderRequest request);
    PropGuardVerdictDto CheckClose(ClosePositionRequest request);
    PropGuardVerdictDto CheckModifyOrder(ModifyOrderRequest request);
    PropGuardVerdictDto CheckProtection(ModifyPositionProtectionRequest request);
    PropGuardVerdictDto CheckCancel(string account);
    void RecordRequest(string account, PropRequestKind kind);
    Task WatchAsync(CancellationToken cancellationToken);
}
