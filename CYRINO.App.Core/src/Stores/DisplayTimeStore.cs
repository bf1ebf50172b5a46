using System.Globalization;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.App.Helpers;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;

namespace CYRINO.App.Stores;

/// <summary>
/// Shared, reactive display-timezone context for widgets.
/// <para>Widgets inject this rather than <see cref="ISettingsManager"/> / <see cref="TimeProvider"/> directly:
/// it resolves the configured zone and follows settings changes, so bindings and cached values update without each
/// widget re-reading settings on a timer. Raw feed/order data stays UTC — this is the single place it is
/// converted to the display zone.</para>
/// </summary>
public partial class DisplayTimeStore : ObservableObject
{
    private readonly TimeProvider _timeProvider;
    private string _zoneId;

    /// <summary>Binds in UI: <c>store.Zone.DisplayName</c> shows the full zone name.</summary>
    [ObservableProperty] public partial TimeZoneInfo Zone { get; private set; }

    /// <summary>Raised when the configured zone changes, so holders of derived values can refresh.</summary>
    public event Action? ZoneChanged;

    public DisplayTimeStore(ISettingsManager settingsManager, TimeProvider timeProvider)
    {
        _timeProvider = timeProvider;
        _zoneId = settingsManager.GetAppSettings().DisplayTimeZoneId;
        Zone = DisplayTimeHelpers.ResolveZone(_zoneId);
        // Settings can change off the UI thread; posting keeps Zone's change notification and
        // ZoneChanged on the UI thread, where bindings read them.
        settingsManager.AppSettingsChanged += settings => Dispatcher.UIThread.Post(() => Apply(settings.DisplayTimeZoneId));
    }

    /// <summary>Current wall time, projected into <see cref="Zone"/>.</summary>
    public DateTimeOffset Now => ToDisplay(_timeProvider.GetUtcNow());

    public DateTimeOffset ToDisplay(DateTimeOffset time) => DisplayTimeHelpers.ToZone(time, Zone);

    /// <summary>Formats an absolute instant in <see cref="Zone"/> with the current culture; defaults to <c>"HH:mm:ss"</c>.</summary>
    public string Format(DateTimeOffset time, string format = "HH:mm:ss") => ToDisplay(time).ToString(format, CultureInfo.CurrentCulture);

    /// <summary>Friendly timestamp, in <see cref="Zone"/> — see <see cref="FormatHelpers.DayTime"/> for the per-day format selection.</summary>
    public string FormatDayTime(DateTimeOffset time, string todayFormat = "HH:mm", string otherDayFormat = "d MMM HH:mm", string? otherYearFormat = null)
        => FormatHelpers.DayTime(time, Now, Zone, todayFormat, otherDayFormat, otherYearFormat);

    private void Apply(string zoneId)
    {
        // Unchanged id means no work, so saving unrelated settings does not raise ZoneChanged or
        // make holders recompute cached values.
        if (zoneId == _zoneId)
        {
            return;
        }

        _zoneId = zoneId;
        // Zone is set before ZoneChanged fires, so handlers that call Format or Now already see
        // the new zone.
        Zone = DisplayTimeHelpers.ResolveZone(zoneId);
        ZoneChanged?.Invoke();
    }
}
