/*
 * Pairs a drawing kind with its style, which starts as a new instance rather than null.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Entities;

public class ChartDrawingToolStyleEntity
{
    public ChartDrawingKind Kind { get; set; }
    public ChartDrawingStyleEntity Style { get; set; } = new();
}
