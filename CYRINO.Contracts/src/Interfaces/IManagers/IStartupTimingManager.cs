/*
 * Contract for startup timing: Begin, Mark for phases, per-tool view-model and view records taken
 * from a start timestamp, Finish, and IsFinished.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Interfaces.IManagers;

public interface IStartupTimingManager
{
    bool IsFinished { get; }
    long GetTimestamp();
    void Begin(long mainTimestamp, TimeSpan? processToMain);
    void Mark(string phase);
    void RecordViewModel(WorkspaceTool tool, long startedAt);
    void RecordView(WorkspaceTool tool, long startedAt);
    void Finish();
}
