namespace CYRINO.Contracts.Entities;

/// <summary>
/// The IB Gateway endpoint reconnects use; defaults to the paper gateway on this machine.
/// </summary>
public class ConnectionSettingsEntity
{
    public string Host { get; set; } = "127.0.0.1";
    public int Port { get; set; } = 4002;
    public int ClientId { get; set; } = 1;
}
