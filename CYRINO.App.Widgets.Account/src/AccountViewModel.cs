/*
 * Shows one account's summary and P&L figures as formatted strings. While connected it streams
 * live values; while disconnected it falls back to a cached summary snapshot. The base class calls
 * OnConnected with a session token, and both streams run on that token until it is cancelled.
 * Changing the selected account in the AccountStore clears every figure and then either restarts
 * the session or reloads the snapshot. The "Updated" and stale captions are handed to ZonedText
 * helpers as builder lambdas, so a time-zone change from DisplayTimeStore can rebuild them.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.App.Helpers;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.Contracts.Dtos.Account;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.Account
{
    public partial class AccountViewModel : ConnectedViewModelBase
    {
        private readonly IAccountManager _accountManager;
        private readonly DisplayTimeStore _displayTime;
        /// <summary>
        /// Each ZonedText writes its result through the setter lambda passed to it, into
        /// UpdatedText or StaleText.
        /// </summary>
        private readonly ZonedText _updatedText;
        private readonly ZonedText _staleText;

        public AccountViewModel(IAccountManager accountManager, IConnectionManager connectionManager, AccountStore accountStore, DisplayTimeStore displayTime, ILogger<AccountViewModel> logger) : base(connectionManager, logger)
        {
            _accountManager = accountManager;
            _displayTime = displayTime;
            _updatedText = new ZonedText(s => UpdatedText = s);
            _staleText = new ZonedText(s => StaleText = s);
            displayTime.ZoneChanged += OnZoneChanged;
            Store = accountStore;
            accountStore.PropertyChanged += OnStoreChanged;
            // This check is deferred to the UI dispatcher rather than run inline, so IsConnected
            // is read after the constructor returns. If there is still no connection by then, the
            // cached snapshot is shown.
            Dispatcher.UIThread.Post(() =>
            {
                if (!IsConnected)
                {
                    ShowSnapshot(null);
                }
            });
        }

        public AccountStore Store { get; }

        [ObservableProperty]
        public partial string NetLiquidation { get; set; } = "—";

        [ObservableProperty]
        public partial string TotalCash { get; set; } = "—";

        [ObservableProperty]
        public partial string BuyingPower { get; set; } = "—";

        [ObservableProperty]
        public partial string AvailableFunds { get; set; } = "—";

        [ObservableProperty]
        public partial string ExcessLiquidity { get; set; } = "—";

        [ObservableProperty]
        public partial string InitMargin { get; set; } = "—";

        [ObservableProperty]
        public partial string MaintMargin { get; set; } = "—";

        [ObservableProperty]
        public partial string GrossPositionValue { get; set; } = "—";

        [ObservableProperty]
        public partial string Currency { get; set; } = string.Empty;

        [ObservableProperty]
        public partial string MarginLevel { get; set; } = "—";

        /// <summary>
        /// True when the broker reports UnifiedAccount support. ShowsIbValues is always its
        /// inverse.
        /// </summary>
        public bool IsMarginAccount => Supports(BrokerCapabilities.UnifiedAccount);
        public bool ShowsIbValues => !IsMarginAccount;

        public string NetLiquidationLabel => IsMarginAccount ? "Equity" : "Net liquidation";
        public string TotalCashLabel => IsMarginAccount ? "Balance" : "Total cash";
        public string AvailableFundsLabel => IsMarginAccount ? "Free margin" : "Available funds";
        public string InitMarginLabel => IsMarginAccount ? "Used margin" : "Initial margin";

        /// <summary>
        /// IsMarginAccount, ShowsIbValues and the four labels are computed from capabilities and
        /// raise no events of their own, so each one is notified here.
        /// </summary>
        protected override void OnCapabilitiesChanged()
        {
            OnPropertyChanged(nameof(IsMarginAccount));
            OnPropertyChanged(nameof(ShowsIbValues));
            OnPropertyChanged(nameof(NetLiquidationLabel));
            OnPropertyChanged(nameof(TotalCashLabel));
            OnPropertyChanged(nameof(AvailableFundsLabel));
            OnPropertyChanged(nameof(InitMarginLabel));
        }

        [ObservableProperty]
        public partial string? UpdatedText { get; set; }

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsStale))]
        [NotifyPropertyChangedFor(nameof(ShowConnectHint))]
        public partial string? StaleText { get; set; }

        /// <summary>
        /// A non-null StaleText means cached snapshot values are on screen instead of live ones.
        /// </summary>
        public bool IsStale => StaleText is not null;

        /// <summary>
        /// True only when there is neither a connection nor a snapshot. Changes to IsStale are
        /// raised through the attribute on StaleText, and changes to IsConnected through the
        /// OnPropertyChanged override below.
        /// </summary>
        public bool ShowConnectHint => !IsConnected && !IsStale;

        [ObservableProperty]
        public partial string DailyPnl { get; set; } = "—";

        [ObservableProperty]
        public partial string UnrealizedPnl { get; set; } = "—";

        [ObservableProperty]
        public partial string RealizedPnl { get; set; } = "—";

        [ObservableProperty]
        public partial bool DailyUp { get; set; }

        [ObservableProperty]
        public partial bool DailyDown { get; set; }

        [ObservableProperty]
        public partial bool UnrealizedUp { get; set; }

        [ObservableProperty]
        public partial bool UnrealizedDown { get; set; }

        [ObservableProperty]
        public partial bool RealizedUp { get; set; }

        [ObservableProperty]
        public partial bool RealizedDown { get; set; }

        /// <summary>
        /// Delegates to the base class's RestartSession, which also runs when the selected account
        /// changes while connected.
        /// </summary>
        public void Refresh() => RestartSession();

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.PropertyName == nameof(IsConnected))
            {
                OnPropertyChanged(nameof(ShowConnectHint));
            }
        }

        /// <summary>
        /// P&amp;L is reset from an empty DTO, and the summary is replaced by the cached snapshot
        /// if one exists.
        /// </summary>
        protected override void OnDisconnected()
        {
            ApplyPnl(new AccountPnlDto());
            ShowSnapshot(null);
        }

        /// <summary>
        /// Without a selected account nothing streams. Both streams are started without awaiting
        /// and catch their own exceptions, so one failing does not stop the other.
        /// </summary>
        protected override void OnConnected(CancellationToken session)
        {
            if (Store.SelectedAccount is not { } account)
            {
                return;
            }
            _ = StreamSummaryAsync(account, session);
            _ = StreamPnlAsync(account, session);
        }

        public override void Dispose()
        {
            _displayTime.ZoneChanged -= OnZoneChanged;
            Store.PropertyChanged -= OnStoreChanged;
            base.Dispose();
        }

        private void OnZoneChanged()
        {
            _updatedText.Rebuild();
            _staleText.Rebuild();
        }

        /// <summary>
        /// Only a SelectedAccount change matters. Figures are reset first so the previous account's
        /// values never appear next to the new selection, even briefly.
        /// </summary>
        private void OnStoreChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(AccountStore.SelectedAccount))
            {
                return;
            }
            Apply(new AccountSummaryDto());
            ApplyPnl(new AccountPnlDto());
            _staleText.Clear();
            if (IsConnected)
            {
                RestartSession();
            }
            else
            {
                ShowSnapshot(null);
            }
        }

        /// <summary>
        /// The live flag records whether at least one summary arrived. If the stream fails after
        /// that, the last live figures stay on screen with ErrorMessage set. If it fails before any
        /// data, the snapshot is shown with the error in its caption. Cancellation is only logged.
        /// </summary>
        private async Task StreamSummaryAsync(string account, CancellationToken cancellationToken)
        {
            var live = false;
            try
            {
                await foreach (var summary in _accountManager.SubscribeSummaryAsync(account, cancellationToken))
                {
                    live = true;
                    // Live data replaces any stale caption that a snapshot left behind.
                    _staleText.Clear();
                    Apply(summary);
                }
            }
            catch (OperationCanceledException oce)
            {
                LogHelpers.LogCancelled(Logger, oce, nameof(StreamSummaryAsync));
            }
            catch (Exception ex)
            {
                LogHelpers.LogCaught(Logger, ex, LogLevel.Warning, nameof(StreamSummaryAsync));
                ErrorMessage = ex.ToUserMessage();
                if (!live)
                {
                    ShowSnapshot(ErrorMessage);
                }
            }
        }

        /// <summary>
        /// Unlike the summary stream, a failure here keeps the last P&amp;L values and has no
        /// snapshot fallback. It only sets ErrorMessage.
        /// </summary>
        private async Task StreamPnlAsync(string account, CancellationToken cancellationToken)
        {
            try
            {
                await foreach (var pnl in _accountManager.SubscribePnlAsync(account, cancellationToken))
                {
                    ApplyPnl(pnl);
                }
            }
            catch (OperationCanceledException oce)
            {
                LogHelpers.LogCancelled(Logger, oce, nameof(StreamPnlAsync));
            }
            catch (Exception ex)
            {
                LogHelpers.LogCaught(Logger, ex, LogLevel.Warning, nameof(StreamPnlAsync));
                ErrorMessage = ex.ToUserMessage();
            }
        }

        /// <summary>
        /// Every summary field is passed through Money(). MarginLevel is formatted by the current
        /// culture: a level of 153.456 becomes "153.46%" under en-US, and a null level becomes "—".
        /// </summary>
        private void Apply(AccountSummaryDto summary)
        {
            NetLiquidation = summary.NetLiquidation.Money();
            TotalCash = summary.TotalCashValue.Money();
            BuyingPower = summary.BuyingPower.Money();
            AvailableFunds = summary.AvailableFunds.Money();
            ExcessLiquidity = summary.ExcessLiquidity.Money();
            InitMargin = summary.InitMarginReq.Money();
            MaintMargin = summary.MaintMarginReq.Money();
            GrossPositionValue = summary.GrossPositionValue.Money();
            MarginLevel = summary.GetMarginLevel() is { } level
                ? $"{level.ToString("#,0.00", CultureInfo.CurrentCulture)}%"
                : "—";
            Currency = summary.Currency;
            // A summary with an empty Account gets no Updated caption. The lambda captures this
            // summary, so a later Rebuild formats the same UpdatedAt in the new zone.
            if (summary.Account.Length > 0)
            {
                _updatedText.Set(() => $"Updated {_displayTime.Format(summary.UpdatedAt, "HH:mm:ss")}");
            }
            else
            {
                _updatedText.Clear();
            }
        }

        /// <summary>
        /// The figures and stale caption are cleared first, so when there is no SnapshotAccount or
        /// no cached entry the widget shows placeholders and ShowConnectHint can become true.
        /// </summary>
        private void ShowSnapshot(string? error)
        {
            _staleText.Clear();
            Apply(new AccountSummaryDto());
            if (Store.SnapshotAccount is not { } account)
            {
                return;
            }
            var cached = _accountManager.GetSummarySnapshot(account);
            if (cached is null)
            {
                return;
            }
            Apply(cached.Value);
            // Applying the cached summary may have set an Updated caption, so it is cleared here
            // to leave only the stale caption. The caption includes the fetch time, the current
            // display time, the account and any error.
            _updatedText.Clear();
            _staleText.Set(() => CacheHelpers.FormatStale(_displayTime.ToDisplay(cached.FetchedAt), _displayTime.Now, account, error));
        }

        /// <summary>
        /// Up and down flags are set separately, so a zero value sets both to false. For example,
        /// DailyPnl of -12.5 gives DailyDown true and DailyUp false.
        /// </summary>
        private void ApplyPnl(AccountPnlDto pnl)
        {
            DailyPnl = pnl.DailyPnl.SignedMoney();
            UnrealizedPnl = pnl.UnrealizedPnl.SignedMoney();
            RealizedPnl = pnl.RealizedPnl.SignedMoney();
            DailyUp = pnl.DailyPnl > 0;
            DailyDown = pnl.DailyPnl < 0;
            UnrealizedUp = pnl.UnrealizedPnl > 0;
            UnrealizedDown = pnl.UnrealizedPnl < 0;
            RealizedUp = pnl.RealizedPnl > 0;
            RealizedDown = pnl.RealizedPnl < 0;
        }
    }
}
