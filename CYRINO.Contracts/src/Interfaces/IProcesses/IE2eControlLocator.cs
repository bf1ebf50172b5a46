/*
 * Contract with a readiness flag, an async control lookup by request, and async window titles.
 */
using CYRINO.Contracts.Dtos.E2e;
using CYRINO.Contracts.Requests.E2e;

namespace CYRINO.Contracts.Interfaces.IProcesses;

public interface IE2eControlLocator
{
    bool IsReady { get; }
    Task<E2eControlDto> FindAsync(E2eControlRequest request);
    Task<List<string>> GetWindowTitlesAsync();
}
