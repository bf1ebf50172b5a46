/*
 * Contract to start with a launcher, stop asynchronously and probe a port; Exited carries an int.
 */
namespace CYRINO.Contracts.Interfaces.IProcesses;

public interface IGatewayProcess
{
    event Action<int> Exited;
    bool IsRunning { get; }
    void Start(string launcher);
    Task StopAsync();
    Task<bool> IsPortOpenAsync(int port, CancellationToken cancellationToken = default);
}
