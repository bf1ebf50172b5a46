/*
 * Gateway states from Stopped through login and running to shutdown or Failed.
 */
namespace CYRINO.Contracts.Enums;

public enum GatewayState
{
    Stopped,
    Starting,
    AwaitingLogin,
    Running,
    LoggingOut,
    Stopping,
    Failed,
}
