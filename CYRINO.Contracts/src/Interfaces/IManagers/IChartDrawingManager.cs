using CYRINO.Contracts.Dtos.ChartDrawings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.ChartDrawings;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// Manager over the per-instrument chart drawings: reads, creates, updates,
/// deletes, shows hidden drawings, and the undo/redo stacks.
/// </summary>
public interface IChartDrawingManager
{
    /// <summary>
    /// Raised after any change to the drawings, undo and redo included.
    /// </summary>
    event Action? DrawingsChanged;

    /// <summary>
    /// The drawings stored for the instrument.
    /// </summary>
    IReadOnlyList<ChartDrawingDto> GetDrawings(string instrumentId);

    /// <summary>
    /// The style a new drawing of this kind starts with.
    /// </summary>
    ChartDrawingStyleDto GetDefaultStyle(ChartDrawingKind kind);

    /// <summary>Creates the drawing.</summary>
    ChartDrawingDto Create(CreateChartDrawingRequest request);

    /// <summary>Replaces geometry, timeframe and style of a drawing.</summary>
    ChartDrawingDto Update(UpdateChartDrawingRequest request);

    /// <summary>
    /// Property-only save of a drawing.
    /// </summary>
    ChartDrawingDto UpdateProperties(UpdateChartDrawingPropertiesRequest request);

    /// <summary>
    /// Deletes the drawing with this id.
    /// </summary>
    void Delete(string id);

    /// <summary>Deletes every drawing of the instrument and returns how many were deleted.</summary>
    int DeleteAll(string instrumentId);

    /// <summary>Shows the instrument's hidden drawings again and returns how many were shown.</summary>
    int ShowHidden(string instrumentId);

    /// <summary>
    /// True when the instrument's undo stack holds a change.
    /// </summary>
    bool CanUndo(string instrumentId);
    /// <summary>
    /// True when the instrument's redo stack holds a change.
    /// </summary>
    bool CanRedo(string instrumentId);
    /// <summary>Undoes the last change; true on success.</summary>
    bool Undo(string instrumentId);
    /// <summary>Redoes the last undone change; true on success.</summary>
    bool Redo(string instrumentId);
}
