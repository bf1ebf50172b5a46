/*
 * Leases profile numbers under a lock, so no two callers hold the same number at once; a released
 * number can be leased again.
 */
using CYRINO.Contracts.Interfaces.IManagers;

namespace CYRINO.Domain.Managers;

/// <summary>App-wide pool of browser profile numbers, one leased per open embedded browser.</summary>
public class BrowserProfileManager : IBrowserProfileManager
{
    private readonly Lock _lock = new();
    private readonly HashSet<int> _leased = [];

    public int Acquire(int? preferred = null)
    {
        using (_lock.EnterScope())
        {
            // Example: with 0, 1 and 3 leased, a preferred 1, 3 or none gives 2, and a preferred 5
            // gives 5.
            int profile = preferred is { } wanted && wanted >= 0 && !_leased.Contains(wanted)
                ? wanted
                : Enumerable.Range(0, int.MaxValue).First(x => !_leased.Contains(x));
            _leased.Add(profile);
            return profile;
        }
    }

    public void Release(int profile)
    {
        using (_lock.EnterScope())
            _leased.Remove(profile);
    }
}
