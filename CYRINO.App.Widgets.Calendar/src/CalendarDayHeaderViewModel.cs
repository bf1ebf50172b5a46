/*
 * Carries fixed data for the non-selectable header above one day's events; every value comes from
 * the primary constructor and never changes.
 */
namespace CYRINO.App.Widgets.Calendar;

/// <summary>
/// Sticky header for one day's group of events.
/// </summary>
public sealed class CalendarDayHeaderViewModel
(
    DateOnly date,
    string title,
    string countText,
    string? warning,
    bool isToday,
    bool isPast
) : CalendarItemViewModel
{
    public override bool IsSelectable => false;

    public DateOnly Date { get; } = date;

    public string Title { get; } = title;

    public string CountText { get; } = countText;

    public string? Warning { get; } = warning;

    /// <summary>
    /// Only null counts as no warning, so an empty string still sets this.
    /// </summary>
    public bool HasWarning => Warning is not null;

    public bool IsToday { get; } = isToday;

    public bool IsPast { get; } = isPast;
}
