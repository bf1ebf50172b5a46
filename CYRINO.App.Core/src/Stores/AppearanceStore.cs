/*
 * Holds the layout style read from app settings and re-reads it on the UI thread on each settings
 * change; IsFlush is re-notified with every LayoutStyle change.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IManagers;

namespace CYRINO.App.Stores;

public partial class AppearanceStore : ObservableObject
{
    public bool IsFlush => LayoutStyle == LayoutStyle.Flush;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFlush))]
    private LayoutStyle _layoutStyle;

    public AppearanceStore(ISettingsManager settingsManager)
    {
        LayoutStyle = settingsManager.GetAppSettings().LayoutStyle;

        settingsManager.AppSettingsChanged += settings
            => Dispatcher.UIThread.Post(() => LayoutStyle = settings.LayoutStyle);
    }
}
