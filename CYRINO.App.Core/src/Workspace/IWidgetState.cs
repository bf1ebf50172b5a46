/*
 * Restores widget state from a placement record and writes the current state back into one.
 */
using CYRINO.Contracts.Dtos.Settings;

namespace CYRINO.App.Workspace;

public interface IWidgetState
{
    void LoadState(WidgetPlacementDto placement);
    void SaveState(WidgetPlacementDto placement);
}
