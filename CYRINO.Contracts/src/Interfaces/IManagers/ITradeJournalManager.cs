/*
 * Contract for a trade journal of fills and profit-and-loss samples, kept by day. It records
 * executions, imports Flex trades along with a set of cancelled trade ids and returns a count, and
 * flushes. It also lists days and returns curves, day performance and per-instrument trades, each
 * filtered by an account that may be null. Three events report fill, PnL and execution changes,
 * and ExecutionsError is text that can be null.
 */
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Dtos.Flex;
using CYRINO.Contracts.Dtos.Performance;

namespace CYRINO.Contracts.Interfaces.IManagers;

public interface ITradeJournalManager
{
    event Action? FillsChanged;
    event Action? PnlChanged;
    event Action<IReadOnlyList<ExecutionDto>>? ExecutionsReceived;
    string? ExecutionsError { get; }
    DateOnly Today { get; }
    Task RecordAsync(CancellationToken cancellationToken);
    Task<int> RecordExecutionsAsync(CancellationToken cancellationToken = default);
    int ImportFlexTrades(IReadOnlyList<FlexTradeDto> trades, IReadOnlyCollection<string> cancelledTradeIds);
    void Flush();
    IReadOnlyList<DateOnly> GetDays();
    IReadOnlyList<PnlSampleDto> GetPnlCurve(DateOnly day, string? account);
    DayPerformanceDto GetDayPerformance(DateOnly day, string? account);
    ContractTradesDto GetContractTrades(string instrumentId, string? account);
}
