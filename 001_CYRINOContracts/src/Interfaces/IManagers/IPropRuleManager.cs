using CYRINO.Contracts.Dtos.Account;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Dtos.Positions;
using CYRINO.Contracts.Dtos.PropRules;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.Calendar;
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
