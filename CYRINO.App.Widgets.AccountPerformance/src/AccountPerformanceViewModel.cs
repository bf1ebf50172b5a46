/*
 * Drives an account performance panel: it loads the selected account's day snapshots and cash
 * movements from the performance manager, then derives range-filtered days, period return stats,
 * max drawdown, a month calendar and a note on where the history came from. Reload fetches both
 * lists and calls Rebuild, which recomputes the derived values from those cached lists and ends by
 * calling UpdateHistoryNote. Range changes, the cash-movement toggle and month navigation only
 * call Rebuild, so they never refetch. Events from the account store, the performance manager and
 * the Flex import feed these same paths. History-change events are coalesced and posted to the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.Helpers;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Dtos.AccountPerformance;
using CYRINO.Contracts.Dtos.Flex;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.AccountPerformance;

public partial class AccountPerformanceViewModel : ConnectedViewModelBase, IWidgetState
    {
        private readonly IAccountPerformanceManager _performanceManager;
        private readonly IFlexImportManager _flexImport;
        private readonly SettingsNavigator _settingsNavigator;
        /// <summary>
        /// Holds 0 or 1. OnHistoryChanged sets it to 1 when it posts a reload, and the posted
        /// callback resets it to 0, so a burst of history events before the callback runs yields a
        /// single reload.
        /// </summary>
        private int _reloadPending;
        /// <summary>
        /// Full history of the selected account, replaced only by Reload. Rebuild reads it without
        /// fetching, and it is empty when no account is selected.
        /// </summary>
        private IReadOnlyList<AccountDaySnapshotDto> _history = [];
        private IReadOnlyList<CashMovementDto> _cashMovements = [];

        public AccountPerformanceViewModel(
            IAccountPerformanceManager performanceManager,
            IFlexImportManager flexImport,
            IConnectionManager connectionManager,
            AccountStore accountStore,
            SettingsNavigator settingsNavigator,
            ILogger<AccountPerformanceViewModel> logger)
            : base(connectionManager, logger)
        {
            _performanceManager = performanceManager;
            _flexImport = flexImport;
            _settingsNavigator = settingsNavigator;
            // Dispose removes this handler and the two added below.
            flexImport.StatusChanged += OnFlexStatusChanged;
            Store = accountStore;
            // Set before the first Reload so the initial calendar shows the month containing the
            // manager's today.
            CalendarMonth = AccountPerformanceHelpers.GetMonthStart(performanceManager.GetToday());

            accountStore.PropertyChanged += OnStoreChanged;
            performanceManager.HistoryChanged += OnHistoryChanged;
            Reload();
        }

        /// <summary>
        ///     The shared account store: the panel follows whichever account is selected.
        /// </summary>
        public AccountStore Store { get; }

        [ObservableProperty]
        public partial PerformanceRange Range { get; set; } = PerformanceRange.Month;

        /// <summary>
        /// Keeps the four bool range properties in step with Range, then rebuilds everything that
        /// depends on the range.
        /// </summary>
        partial void OnRangeChanged(PerformanceRange value)
        {
            OnPropertyChanged(nameof(IsWeekRange));
            OnPropertyChanged(nameof(IsMonthRange));
            OnPropertyChanged(nameof(IsYearToDateRange));
            OnPropertyChanged(nameof(IsAllRange));
            Rebuild();
        }

        /// <summary>
        /// A radio-style wrapper over Range. Setting true selects Week. Setting false leaves Range
        /// unchanged and re-raises the notification, so a bound toggle reads the getter again and
        /// shows the real state, e.g. unchecking Week while Week is selected leaves it checked.
        /// </summary>
        public bool IsWeekRange
        {
            get => Range == PerformanceRange.Week;
            set
            {
                if (value) Range = PerformanceRange.Week;
                else OnPropertyChanged();
            }
        }

        public bool IsMonthRange
        {
            get => Range == PerformanceRange.Month;
            set
            {
                if (value) Range = PerformanceRange.Month;
                else OnPropertyChanged();
            }
        }

        public bool IsYearToDateRange
        {
            get => Range == PerformanceRange.YearToDate;
            set
            {
                if (value) Range = PerformanceRange.YearToDate;
                else OnPropertyChanged();
            }
        }

        public bool IsAllRange
        {
            get => Range == PerformanceRange.All;
            set
            {
                if (value) Range = PerformanceRange.All;
                else OnPropertyChanged();
            }
        }

        [ObservableProperty] public partial IReadOnlyList<AccountDaySnapshotDto> RangeDays { get; set; } = [];

        [ObservableProperty] public partial IReadOnlyList<CashMovementDto> RangeCashMovements { get; set; } = [];

        /// <summary>
        ///     Whether deposits and withdrawals are shown alongside the days.
        /// </summary>
        [ObservableProperty]
        public partial bool ShowCashMovements { get; set; }

        /// <summary>
        /// Rebuild reapplies the toggle to RangeCashMovements, the calendar days and the cash
        /// movement hint.
        /// </summary>
        partial void OnShowCashMovementsChanged(bool value) => Rebuild();

        [ObservableProperty] public partial string? CashMovementsHint { get; set; }

        [ObservableProperty] public partial IReadOnlyList<ReturnStatViewModel> Stats { get; set; } = [];

        [ObservableProperty] public partial string MaxDrawdown { get; set; } = "—";

        [ObservableProperty] public partial bool MaxDrawdownDown { get; set; }

        [ObservableProperty] public partial string Currency { get; set; } = string.Empty;

        [ObservableProperty] public partial DateOnly CalendarMonth { get; set; }

        [ObservableProperty] public partial string MonthTitle { get; set; } = string.Empty;

        [ObservableProperty] public partial string MonthTotal { get; set; } = "—";

        [ObservableProperty] public partial bool MonthUp { get; set; }

        [ObservableProperty] public partial bool MonthDown { get; set; }

        [ObservableProperty] public partial bool CanGoNextMonth { get; set; }

        [ObservableProperty] public partial IReadOnlyList<CalendarDayViewModel> CalendarDays { get; set; } = [];

        [RelayCommand]
        private void PreviousMonth()
        {
            // No lower bound is checked, so the user can page back past the recorded history.
            CalendarMonth = CalendarMonth.AddMonths(-1);
            Rebuild();
        }

        [RelayCommand]
        private void NextMonth()
        {
            // Mirrors the CanGoNextMonth value computed in Rebuild, so the calendar never moves
            // past the month containing today.
            if (!CanGoNextMonth) return;

            CalendarMonth = CalendarMonth.AddMonths(1);
            Rebuild();
        }

        /// <summary>
        ///     Where the days shown come from: recorded while the app was running, or the broker's own history.
        /// </summary>
        [ObservableProperty] public partial string HistoryNote { get; set; } = string.Empty;

        [ObservableProperty] public partial bool HasAccount { get; set; }

        /// <summary>
        ///     The hint about the Flex import, non-null only for brokers that have it.
        /// </summary>
        [ObservableProperty] public partial string? FlexBanner { get; set; }

        [ObservableProperty] public partial bool FlexBannerIsWarning { get; set; }

        [RelayCommand]
        private void SetUpFlex() => _settingsNavigator.Open("Account history");

        /// <summary>
        ///     Reload the history and start a Flex import in the background.
        /// </summary>
        public void Refresh()
        {
            Reload();
            // Fire-and-forget on a pool thread. The import reports back only through the status
            // and history events handled in this class.
            Task.Run(() => _flexImport.ImportNowAsync());
        }

        /// <summary>
        /// A missing value (null) means the toggle is off.
        /// </summary>
        public void LoadState(WidgetPlacementDto placement) =>
            ShowCashMovements = placement.PerformanceShowCashMovements ?? false;

        /// <summary>
        /// Stores true or null, never false, so the default off state is saved as the absence of a
        /// value.
        /// </summary>
        public void SaveState(WidgetPlacementDto placement) =>
            placement.PerformanceShowCashMovements = ShowCashMovements ? true : null;

        public override void Dispose()
        {
            Store.PropertyChanged -= OnStoreChanged;
            _performanceManager.HistoryChanged -= OnHistoryChanged;
            _flexImport.StatusChanged -= OnFlexStatusChanged;
            base.Dispose();
        }

        /// <summary>
        /// Reloads on each new connection, since the manager may now have data for the account.
        /// </summary>
        protected override void OnConnected(CancellationToken session) => Reload();

        /// <summary>
        /// Capabilities decide which branch UpdateHistoryNote takes, so only the note needs
        /// refreshing.
        /// </summary>
        protected override void OnCapabilitiesChanged() => UpdateHistoryNote();

        private void OnStoreChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(AccountStore.SelectedAccount)) return;

            // Switching account resets the calendar to the month containing today before
            // reloading.
            CalendarMonth = AccountPerformanceHelpers.GetMonthStart(_performanceManager.GetToday());
            Reload();
        }

        private void OnHistoryChanged(string account)
        {
            // Events for accounts other than the one shown are ignored.
            if (account != Store.SelectedAccount) return;
            // Exchange returns the previous value, so a 1 here means a reload is already queued
            // and this event is folded into it.
            if (Interlocked.Exchange(ref _reloadPending, 1) == 1) return;

            Dispatcher.UIThread.Post(() =>
            {
                // Cleared before Reload, so an event that arrives while Reload runs queues one
                // more reload instead of being lost.
                Volatile.Write(ref _reloadPending, 0);
                Reload();
            }, DispatcherPriority.Background);
        }

        /// <summary>
        /// Marshals the status update onto the UI thread, because the import may report from the
        /// pool thread started in Refresh.
        /// </summary>
        private void OnFlexStatusChanged() => Dispatcher.UIThread.Post(UpdateHistoryNote);

        private void Reload()
        {
            var account = Store.SelectedAccount;
            HasAccount = account is not null;

            // A null account gives empty lists, so Rebuild produces the empty state rather than
            // failing.
            _history = account is null ? [] : _performanceManager.GetHistory(account);
            _cashMovements = account is null ? [] : _performanceManager.GetCashMovements(account);

            Rebuild();
        }

        private void Rebuild()
        {
            // Every date in the rebuild comes from the manager's clock, so the range, stats and
            // calendar all agree on today.
            var today = _performanceManager.GetToday();
            var rangeStart = AccountPerformanceHelpers.GetRangeStart(Range, today);

            RangeDays = AccountPerformanceHelpers.FilterRange(_history, rangeStart);

            // When the toggle is off, an empty list goes to both the range filter and the
            // calendar. _cashMovements is kept so the hint can still count it.
            var movements = ShowCashMovements ? _cashMovements : [];
            RangeCashMovements = AccountPerformanceHelpers.FilterCashMovements(movements, rangeStart);

            // The stats use the full history, not RangeDays, so they don't depend on the selected
            // range. Each one runs from its period start through today.
            Stats =
            [
                new ReturnStatViewModel("Today",
                    AccountPerformanceHelpers.GetPeriodReturn(_history, today, today)),

                new ReturnStatViewModel("This week",
                    AccountPerformanceHelpers.GetPeriodReturn(_history,
                        AccountPerformanceHelpers.GetWeekStart(today), today)),

                new ReturnStatViewModel("This month",
                    AccountPerformanceHelpers.GetPeriodReturn(_history,
                        AccountPerformanceHelpers.GetMonthStart(today), today)),

                new ReturnStatViewModel("Year to date",
                    AccountPerformanceHelpers.GetPeriodReturn(_history,
                        AccountPerformanceHelpers.GetYearStart(today), today)),
            ];

            // Unlike the stats, the drawdown is measured over RangeDays only, so it changes with
            // Range.
            var maxDrawdown = AccountPerformanceHelpers.GetMaxDrawdown(RangeDays!);
            MaxDrawdown = maxDrawdown.Money is { } money
                ? $"{FormatHelpers.SignedMoney(money)}   {FormatHelpers.SignedPercent(maxDrawdown.Percent)}"
                : "—";
            // The relational pattern is false for a null amount, so "no drawdown" is never styled
            // as down.
            MaxDrawdownDown = maxDrawdown.Money is < 0;

            // Takes the currency of the latest snapshot that has one. It is empty when none do.
            Currency = _history.LastOrDefault(x => x.Currency.Length > 0)?.Currency ?? string.Empty;

            var monthStart = AccountPerformanceHelpers.GetMonthStart(CalendarMonth);
            MonthTitle = monthStart.ToString("MMMM yyyy", CultureInfo.CurrentCulture);

            // The month's last day is the next month's start minus one day, e.g. 1 March gives 1
            // April minus one day, which is 31 March.
            var monthMove = AccountPerformanceHelpers
                .GetPeriodReturn(_history, monthStart, monthStart.AddMonths(1).AddDays(-1)).Pnl;

            MonthTotal = FormatHelpers.SignedMoney(monthMove);
            MonthUp = monthMove > 0;
            MonthDown = monthMove < 0;
            // Next is allowed only while the shown month is earlier than today's month.
            CanGoNextMonth = monthStart < AccountPerformanceHelpers.GetMonthStart(today);

            // The calendar gets the full history plus the possibly emptied movement list, and each
            // day is wrapped with the current currency.
            CalendarDays = AccountPerformanceHelpers
                .BuildCalendarMonth(monthStart, _history, today, movements)
                .Select(x => new CalendarDayViewModel(x, Currency))
                .ToList();

            UpdateHistoryNote();
        }

        /// <summary>
        /// Picks the note source from capabilities: brokers with HistoryImport describe the Flex
        /// import state, and all others describe the broker's own day records.
        /// </summary>
        private void UpdateHistoryNote()
        {
            // Brokers without HistoryImport have no Flex import, so its banner and hint are cleared
            // and the note is built from the broker's own day records instead.
            if (!Supports(BrokerCapabilities.HistoryImport))
            {
                FlexBanner = null;
                FlexBannerIsWarning = false;
                CashMovementsHint = null;

                // The first broker-sourced entry in list order supplies the "since" date. Failing
                // that, the first entry of any source is used.
                var recordedByBroker = _history.FirstOrDefault(x => x.Source == AccountDaySource.Broker);
                HistoryNote = recordedByBroker is not null
                    ? $"From the broker's deals and cash flows since {FormatDate(recordedByBroker.Date)}: each day's closing balance (open positions not valued), deposits and withdrawals left out of P&L. Today is live."
                    : _history.Count > 0
                        ? $"Recorded while the app was running, since {FormatDate(_history[0].Date)}."
                        : Supports(BrokerCapabilities.AccountHistory)
                            ? "The broker's history is read when connected."
                            : string.Empty;

                return;
            }

            // The status is read once, so the banner, hint and note all reflect the same snapshot.
            var status = _flexImport.GetStatus();
            var banner = FlexStatusHelpers.GetBanner(status);

            FlexBanner = banner?.Text;
            FlexBannerIsWarning = banner?.IsWarning ?? false;
            // The hint appears only while cash movements are shown, and it is told whether any
            // movements were loaded.
            CashMovementsHint = ShowCashMovements
                ? FlexStatusHelpers.GetCashMovementsHint(status, _cashMovements.Count > 0)
                : null;

            var imported = _history.FirstOrDefault(x => x.Source == AccountDaySource.Flex);
            var text = imported is not null
                ? $"From IB Flex since {FormatDate(imported.Date)}: end-of-day NAV, with deposits and withdrawals left out of P&L. Today is live."
                : _history.Count > 0
                    ? $"Recorded while the app was running, since {FormatDate(_history[0].Date)}."
                    : status.IsConfigured ? "Waiting for the IB Flex import." : string.Empty;

            // Then whatever the import is doing, or last failed at.
            var suffix = status.Activity is { } activity ? $" {activity}…"
                : banner is null && status.LastError is { } error ? $" Last IB Flex import failed: {error}"
                : string.Empty;

            // Trim drops the leading space when the main text is empty, e.g. an empty text with an
            // activity gives just the activity followed by an ellipsis.
            HistoryNote = $"{text}{suffix}".Trim();
        }

        /// <summary>
        /// Formats with the current culture, matching MonthTitle.
        /// </summary>
        private static string FormatDate(DateOnly date) => date.ToString("d MMM yyyy", CultureInfo.CurrentCulture);
}
