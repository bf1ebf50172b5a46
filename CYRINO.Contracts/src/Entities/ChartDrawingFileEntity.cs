/*
 * Holds all drawings and the per-kind tool styles, both starting as empty lists.
 */
namespace CYRINO.Contracts.Entities;

public class ChartDrawingFileEntity
{
    public List<ChartDrawingEntity> Drawings { get; set; } = [];
    public List<ChartDrawingToolStyleEntity> ToolStyles { get; set; } = [];
}
