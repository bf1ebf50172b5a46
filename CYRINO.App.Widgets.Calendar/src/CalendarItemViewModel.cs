using CommunityToolkit.Mvvm.ComponentModel;

namespace CYRINO.App.Widgets.Calendar;

/// <summary>
/// Anything in the list: an event, a day header, or the now-divider.
/// The list talks about these, so they live apart from the analysing VM.
/// </summary>
public abstract partial class CalendarItemViewModel : ObservableObject
{
    /// <summary>
    /// Decides whether the list lets this item take selection; only event rows return true.
    /// </summary>
    public abstract bool IsSelectable { get; }
}
