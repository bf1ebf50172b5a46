/*
 * Backs the main window, holding the shared stores and child view models and keeping status-bar
 * text for the account, clock and market data up to date. Text is refreshed from change events and
 * from a one-second timer. Active market data streams are mirrored into an observable row
 * collection, with bursts of change notifications collapsed into one queued refresh. Layout and
 * tool commands are mostly passed on to the trading page, and layout import and export go through
 * the settings manager.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.Pages.TradingPage;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.App.Widgets.ConnectionBar;
using CYRINO.App.Widgets.Onboarding;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Settings;
using Serilog;
using System.Collections.ObjectModel;

namespace CYRINO.App.Shell
{
    /// <summary>
    /// Forms the <see cref="MainWindowViewModel"/> type.
    /// </summary>
    public partial class MainWindowViewModel : ViewModelBase
    {
        private readonly IMarketDataManager _marketDataManager;
        private readonly ISettingsManager _settingsManager;
        private readonly ILogExportManager _logExportManager;
        private readonly ITelemetryManager _telemetryManager;
        private readonly AccountStore _accountStore;
        private readonly DisplayTimeStore _displayTime;
        /// <summary>
        /// Set to 1 when a RefreshStreams call is queued on the UI thread and reset to 0 when it
        /// starts, so at most one refresh is waiting at any time.
        /// </summary>
        private int _streamsRefreshPosted;

        public MainWindowViewModel(
            IConnectionManager connectionManager,
            IMarketDataManager marketDataManager,
            ISettingsManager settingsManager,
            AccountStore accountStore,
            AppearanceStore appearance,
            BrokerStore broker,
            DisplayTimeStore displayTime,
            PrivacyStore privacy,
            UiScaleStore uiScale,
            ConnectionBarViewModel connectionBar,
            TradingPageViewModel tradingPage,
            UpdateViewModel update,
            LicenseBannerViewModel licenseBanner,
            WorkspaceWindows windows,
            OnboardingViewModel onboarding,
            ILogExportManager logExportManager,
            ITelemetryManager telemetryManager)
        {
            _marketDataManager = marketDataManager;
            _settingsManager = settingsManager;
            _logExportManager = logExportManager;
            _telemetryManager = telemetryManager;
            _accountStore = accountStore;
            _displayTime = displayTime;

            ConnectionBar = connectionBar;
            CurrentPage = tradingPage;
            Appearance = appearance;
            Broker = broker;
            Privacy = privacy;
            UiScale = uiScale;
            Update = update;
            LicenseBanner = licenseBanner;
            Onboarding = onboarding;
            Windows = windows;

            // Fills the texts up front so the window shows values before the first event or timer
            // tick.
            UpdateAccountText();
            UpdateClock();

            // Connection status changes are posted to the UI thread rather than handled inline,
            // whereas account store changes update the text directly in the handler.
            connectionManager.StatusChanged += _ =>
                Avalonia.Threading.Dispatcher.UIThread.Post(UpdateAccountText);
            accountStore.PropertyChanged += (_, _) => UpdateAccountText();
            displayTime.ZoneChanged += UpdateClock;
            settingsManager.AppSettingsChanged += _ => Avalonia.Threading.Dispatcher.UIThread.Post(UpdateStatusBar);
            marketDataManager.StreamsChanged += OnStreamsChanged;

            // Ticks every second at Background priority to advance the clock, re-read the stream
            // counts and re-age each stream row, since these can change without any event being
            // raised.
            var timer = new Avalonia.Threading.DispatcherTimer(
                TimeSpan.FromSeconds(1),
                Avalonia.Threading.DispatcherPriority.Background,
                (_, _) =>
                {
                    UpdateClock();
                    UpdateStatusBar();
                    UpdateStreamAges();
                });
            timer.Start();

            // Fills the stream rows once at startup, because StreamsChanged only reports later
            // changes.
            RefreshStreams();
        }

        public string Title => "Limitless Workstation";
        public ConnectionBarViewModel ConnectionBar { get; }
        public AppearanceStore Appearance { get; }
        public BrokerStore Broker { get; }
        public PrivacyStore Privacy { get; }
        public UiScaleStore UiScale { get; }
        public UpdateViewModel Update { get; }
        public LicenseBannerViewModel LicenseBanner { get; }
        public TradingPageViewModel CurrentPage { get; }
        public OnboardingViewModel Onboarding { get; }
        public WorkspaceWindows Windows { get; }
        public ObservableCollection<MarketDataStreamRowViewModel> MarketDataStreams { get; } = [];

        [ObservableProperty]
        private string _accountsText = string.Empty;

        [ObservableProperty]
        private string _currentTimeText = string.Empty;

        [ObservableProperty]
        private string _marketDataText = string.Empty;

        [ObservableProperty]
        private string _marketDataOwnersText = string.Empty;

        [ObservableProperty]
        private bool _hasMarketDataStreams;

        public LayoutDto GetLayout()
        {
            return _settingsManager.GetLayout();
        }

        public string GetLogsDirectory()
        {
            return _logExportManager.GetLogsDirectory();
        }

        public bool OpenTelemetryViewer()
        {
            return _telemetryManager.OpenViewer();
        }

        public string GetTelemetryDirectory()
        {
            return _telemetryManager.GetTelemetryDirectory();
        }

        public void SaveLayout(WindowPlacementDto placement)
        {
            // Starts from the stored layout, overwrites the main window placement, lets the
            // trading page write its own part, then saves the combined result.
            var layout = _settingsManager.GetLayout();
            WindowPlacementHelpers.SetMain(layout, placement);
            CurrentPage.FillLayout(layout);
            _settingsManager.SaveLayout(layout);
        }

        public string ExportLayout(WindowPlacementDto placement)
        {
            // Saves first so the exported JSON includes the current window placement and page
            // state rather than the last saved copy.
            SaveLayout(placement);
            return _settingsManager.ExportLayout();
        }

        public LayoutDto ImportLayout(string json)
        {
            // The imported layout is applied to the open workspace windows and also returned to
            // the caller.
            var layout = _settingsManager.ImportLayout(new ImportLayoutRequest { Json = json });
            Windows.Replace(layout);
            return layout;
        }

        [RelayCommand]
        public void RefreshAll()
        {
            CurrentPage.RefreshAll();
        }

        [RelayCommand]
        public void NewWindow()
        {
            Windows.Open();
        }

        public void ShowTool(WorkspaceTool tool)
        {
            CurrentPage.ShowTool(tool);
        }

        public void SpawnTool(WorkspaceTool tool)
        {
            CurrentPage.SpawnTool(tool);
        }

        public void FocusTool(WorkspaceTool tool)
        {
            CurrentPage.FocusTool(tool);
        }

        public void ToggleTool(WorkspaceTool tool)
        {
            CurrentPage.ToggleTool(tool);
        }

        public void CycleView(int step)
        {
            CurrentPage.CycleView(step);
        }

        public void ToggleFullscreen()
        {
            CurrentPage.ToggleFullscreen();
        }

        private void UpdateClock()
        {
            CurrentTimeText = _displayTime.Format(_displayTime.Now, "HH:mm:ss");
        }

        private void UpdateAccountText()
        {
            var account = _accountStore.SelectedAccount;
            // For example, a selected account "A1" with 3 managed accounts shows "Account A1 (3
            // managed)", and a null selection shows "No account".
            AccountsText = account == null
                ? "No account"
                : $"Account {account} ({_accountStore.Accounts.Count} managed)";
        }

        private void UpdateStatusBar()
        {
            var settings = _settingsManager.GetAppSettings();
            // With 12 active lines and a limit of 100, the text ends with "streams 12/100".
            MarketDataText = $"Market data: {settings.MarketDataType} · streams {_marketDataManager.ActiveLines}/{_marketDataManager.MaxLines}";
        }

        private void OnStreamsChanged()
        {
            // Exchange returns the previous flag value, so only the first notification after a
            // refresh posts a new one, and later ones are absorbed until that refresh runs.
            if (System.Threading.Interlocked.Exchange(ref _streamsRefreshPosted, 1) == 0)
                Avalonia.Threading.Dispatcher.UIThread.Post(RefreshStreams, Avalonia.Threading.DispatcherPriority.Background);
        }

        private void RefreshStreams()
        {
            // The flag is cleared before the streams are read, so a change raised during or after
            // the read queues another refresh instead of being lost.
            System.Threading.Volatile.Write(ref _streamsRefreshPosted, 0);
            var streams = _marketDataManager.GetActiveStreams();
            // ToDictionary throws if two active streams share an Id.
            var byId = streams.ToDictionary(x => x.Id);

            // Walks backwards so RemoveAt does not shift rows that have not been visited yet.
            for (var i = MarketDataStreams.Count - 1; i >= 0; i--)
            {
                if (!byId.TryGetValue(MarketDataStreams[i].Stream.Id, out var updated))
                {
                    MarketDataStreams.RemoveAt(i);
                    continue;
                }

                // A row is rebuilt only when the manager returns a different DTO instance for the
                // same Id; an unchanged instance keeps its existing row.
                if (!ReferenceEquals(updated, MarketDataStreams[i].Stream))
                    MarketDataStreams[i] = new MarketDataStreamRowViewModel(updated, _displayTime.Format(updated.OpenedAt, "HH:mm:ss"));
            }

            // Built after removals and updates, so only streams without a row are appended, in the
            // order the manager returned them.
            var existing = MarketDataStreams.Select(x => x.Stream.Id).ToHashSet();
            foreach (var stream in streams)
            {
                if (!existing.Contains(stream.Id))
                    MarketDataStreams.Add(new MarketDataStreamRowViewModel(stream, _displayTime.Format(stream.OpenedAt, "HH:mm:ss")));
            }

            MarketDataOwnersText = MarketDataStreamHelpers.GetOwnerSummary(streams);
            HasMarketDataStreams = streams.Count > 0;
            // Updates ages and counts immediately instead of waiting for the next timer tick.
            UpdateStreamAges();
            UpdateStatusBar();
        }

        private void UpdateStreamAges()
        {
            // Reads the time once so every row's age is measured from the same instant.
            var now = _displayTime.Now;
            foreach (var row in MarketDataStreams)
                row.AgeText = MarketDataStreamHelpers.FormatAge(now - row.Stream.OpenedAt);
        }
    }
}
