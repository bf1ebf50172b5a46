using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Calendar;

// A calendar plug-in and its state: the user turned it on or off (per calendar), and whether it is
// still available to fetch from.
public class CalendarSourceStateDto
{
    public CalendarSource Source { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// IsEnabled is the user's choice and IsAvailable is whether the source can fetch; both are
    /// needed before a fetch.
    /// </summary>
    public bool IsEnabled { get; set; }
    public bool IsAvailable { get; set; }
    /// <summary>
    /// Explains why the source cannot fetch, when IsAvailable is false.
    /// </summary>
    public string? UnavailableReason { get; set; }
}
