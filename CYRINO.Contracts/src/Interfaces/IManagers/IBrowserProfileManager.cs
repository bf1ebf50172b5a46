namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// App-wide pool of browser profiles: a host leases one profile per embedded browser and returns it
/// on close.
/// </summary>
public interface IBrowserProfileManager
{
    /// <summary>Leases a profile: the preferred one while free, else the lowest free one.</summary>
    int Acquire(int? preferred = null);

    /// <summary>Returns a leased profile to the pool.</summary>
    void Release(int profile);
}
