/*
 * A single shared slot holding one chart drawing, or null.
 */
using CYRINO.Contracts.Dtos.ChartDrawings;


namespace CYRINO.App.Stores;

public class ChartDrawingClipboardStore
{
    public ChartDrawingDto? Drawing { get; set; }
}
