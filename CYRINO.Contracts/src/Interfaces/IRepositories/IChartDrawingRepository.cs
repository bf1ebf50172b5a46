/*
 * Contract to get and save the single chart-drawing file entity.
 */
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.Interfaces.IRepositories;

public interface IChartDrawingRepository
{
    ChartDrawingFileEntity Get();
    void Save(ChartDrawingFileEntity file);
}
