/*
 * Update states from Idle through download and install to Failed or Unavailable.
 */
namespace CYRINO.Contracts.Enums;

public enum UpdateState
{
    Idle,
    Checking,
    UpToDate,
    UpdateAvailable,
    Downloading,
    Installing,
    ReadyToRestart,
    Restarting,
    Failed,
    Unavailable,
}
