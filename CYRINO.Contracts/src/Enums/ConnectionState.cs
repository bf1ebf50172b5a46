/*
 * Connection states; Disconnected is zero, the value of an unset field.
 */
namespace CYRINO.Contracts.Enums;

public enum ConnectionState
{
    Disconnected,
    Connecting,
    Connected,
    Reconnecting,
    Syncing,
    CryptoUnavailable,
    Failed,
}
