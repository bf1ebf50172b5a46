namespace CYRINO.App.Widgets.Calendar;

/// <summary>
/// The now-divider: a red line between what just passed and what's next.
/// </summary>
public sealed class CalendarNowMarkerViewModel : CalendarItemViewModel
{
    /// <summary>
    /// A divider carries no data, so it can't be selected.
    /// </summary>
    public override bool IsSelectable => false;
}
