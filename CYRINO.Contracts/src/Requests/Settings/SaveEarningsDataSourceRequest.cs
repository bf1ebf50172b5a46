using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Requests.Settings;

/// <summary>Toggle an earnings release or history data source.</summary>
public class SaveEarningsDataSourceRequest
{
    /// <summary>
    /// Only the named source changes; others keep their state.
    /// </summary>
    public EarningsDataSource Source { get; set; }

    public bool Enabled { get; set; }
}
