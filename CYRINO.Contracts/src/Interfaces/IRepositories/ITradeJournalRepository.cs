/*
 * Contract for per-day storage of fills and of profit-and-loss samples, each with a list of days,
 * a read, and a save of a whole day's list.
 */
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.Interfaces.IRepositories;

public interface ITradeJournalRepository
{
    IReadOnlyList<DateOnly> GetFillDays();
    IReadOnlyList<FillEntity> GetFills(DateOnly day);
    void SaveFills(DateOnly day, IReadOnlyList<FillEntity> fills);
    IReadOnlyList<DateOnly> GetPnlDays();
    IReadOnlyList<PnlSampleEntity> GetPnlSamples(DateOnly day);
    void SavePnlSamples(DateOnly day, IReadOnlyList<PnlSampleEntity> samples);
}
