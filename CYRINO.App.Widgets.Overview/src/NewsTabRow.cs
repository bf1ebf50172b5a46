using Avalonia.Media;

using CommunityToolkit.Mvvm.ComponentModel;

using CYRINO.Contracts.Dtos.News;
using CYRINO.Contracts.Helpers;
using CYRINO.App.Stores;
using CYRINO.App.Workspace;


namespace CYRINO.App.Widgets.Overview;

/// <summary>
/// One headline row in the news list. Every displayed value reads from the headline on each access,
/// so only the time text needs a manual refresh when the display settings change.
/// </summary>
public class NewsTabRow : ObservableObject {
    private readonly DisplayTimeStore displayTime;


    /// <summary>Creates one news list row.</summary>
    public NewsTabRow(NewsHeadlineDto headline, DisplayTimeStore displayTime) {
        // Kept so TimeText can be reformatted later under the current display time zone and
        // format.
        this.displayTime = displayTime;
        this.Headline = headline;
        // Computed once here; the key is fixed for the life of the row because the headline never
        // changes.
        Key = NewsHelpers.GetKey(headline);
    }

    /// <summary>The underlying headline.</summary>
    public NewsHeadlineDto Headline { get; }

    /// <summary>Deduplication key.</summary>
    public string Key { get; }

    /// <summary>Timestamp text formatted via the shared display-time formatter.</summary>
    public string TimeText => displayTime.FormatDayTime(Headline.Time, "HH:mm", "MMM dd HH:mm", "MMM dd yyyy HH:mm");

    /// <summary>Raise the change notification so the row's time text refreshes when the
    /// display time zone or format changes.</summary>
    public void RefreshTime() => OnPropertyChanged(nameof(TimeText));

    /// <summary>Provider code shown in the row.</summary>
    public string Provider => Headline.ProviderCode;

    /// <summary>Source-category tint brush for the row dot.</summary>
    public IBrush? SourceBrush => WidgetCategoryBrushes.Get(NewsHelpers.GetSourceCategory(Headline.SourceId));

    /// <summary>Tooltip text describing the source.</summary>
    public string? SourceTip => NewsHelpers.GetSourceTip(Headline.SourceId, Headline.ProviderCode);

    /// <summary>Headline text.</summary>
    public string Text => Headline.Headline;
}
