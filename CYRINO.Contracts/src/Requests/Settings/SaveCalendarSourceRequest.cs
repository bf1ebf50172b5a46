using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Requests.Settings;

/// <summary>Toggle an economic calendar source.</summary>
public class SaveCalendarSourceRequest
{
    /// <summary>
    /// Only the named source changes; others keep their state.
    /// </summary>
    public CalendarSource Source { get; set; }

    public bool Enabled { get; set; }
}
