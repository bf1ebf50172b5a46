/*
 * Contract for script files in a directory: ensure the workspace files, list scripts or get one by
 * file name, and start watching; Changed carries a collection of names.
 */
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.Interfaces.IRepositories;

public interface IIndicatorScriptRepository
{
    event Action<IReadOnlyCollection<string>> Changed;
    string GetDirectory();
    void EnsureWorkspace(IReadOnlyList<IndicatorWorkspaceFileEntity> files);
    IReadOnlyList<IndicatorScriptEntity> GetAll();
    IndicatorScriptEntity Get(string fileName);
    void StartWatching();
}
