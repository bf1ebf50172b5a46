/*
 * Loads one symbol's earnings reports through the history manager and shows them as rows at once.
 * It then asks the manager to measure price moves over the connection and replaces the rows with
 * the measured ones. Loading runs on a background task tied to the view model's lifetime token.
 * Measuring runs on a token linked to both that lifetime and the current connection session, so
 * either a disconnect or Dispose cancels it. Results are posted back to the UI thread and dropped
 * if their token is cancelled, or, for measuring, if a newer load has replaced the report list.
 * Start has to be called once to begin, and the base class's connection callbacks start or stop
 * measuring.
 */
using CYRINO.App.Helpers;
using CYRINO.App.ViewModels;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Calendar;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CYRINO.App.Widgets.Calendar;

/// <summary>
/// Backs the earnings-history window — one report's price moves and the P/E it carried.
/// </summary>
/// <remarks>
/// The window opens the instant the reports arrive: the rows first show Yahoo's figures,
/// and the P/E, the produced prices and the after-burst week fill in when IB has
/// answered. If IB is not connected, the column says so once instead of spinning —
/// nothing else on the screen depends on it.
/// </remarks>
public sealed partial class EarningsHistoryViewModel : ConnectedViewModelBase
{
   /// <summary>
   /// Set as PriceNote when reports exist but no connection is open, either at load time or after a
   /// disconnect before any row was measured.
   /// </summary>
   public const string NotConnectedText = "Connect to IB to see the price moves and P/E around each report.";

   public const string MeasuringText = "Loading the price moves from IB…";

   private readonly IEarningsHistoryManager _manager;
   private readonly TimeProvider _timeProvider;
   private readonly CalendarEventDto _item;
   /// <summary>
   /// Cancelled only in Dispose; every load uses its token, and every measuring source is linked to
   /// it.
   /// </summary>
   private readonly CancellationTokenSource _lifetime = new();

   /// <summary>
   /// Set by ApplyReports on the UI thread; Measure reads it and later compares it by reference to
   /// discard results that belong to an older list.
   /// </summary>
   private IReadOnlyList<EarningsReportDto>? _reports;

   /// <summary>Cancelled onto the open connection's token; never the app's lifetime.</summary>
   private CancellationToken _session = new(canceled: true);
   /// <summary>
   /// Source for the measurement that is running, if any; CancelMeasure cancels, disposes and
   /// clears it before another one starts.
   /// </summary>
   private CancellationTokenSource? _measure;
   /// <summary>
   /// Makes Start run only once; later reloads go through Refresh.
   /// </summary>
   private bool _started;
   private bool _disposed;

   public EarningsHistoryViewModel(IEarningsHistoryManager manager, IConnectionManager connectionManager,
      CalendarEventDto item, TimeProvider timeProvider, ILogger logger)
      : base(connectionManager, logger)
   {
      _manager = manager;
      _timeProvider = timeProvider;
      _item = item;

      // The symbol is upper-cased once here and then used both in requests and in all display
      // text.
      Symbol = item.Symbol.ToUpperInvariant();
      Company = item.Company;
      StatusText = "Loading…";
   }

   public string Symbol { get; }

   public string Company { get; }

   public string Title => $"{Symbol} — earnings history";

   public ObservableCollection<EarningsHistoryRowViewModel> Rows { get; } = [];

   [ObservableProperty]
   private string? statusText;

   [ObservableProperty]
   [NotifyPropertyChangedFor(nameof(HasEmptyText))]
   private bool isLoading;

   [ObservableProperty]
   [NotifyPropertyChangedFor(nameof(HasEmptyText))]
   private bool isFailed;

   [ObservableProperty]
   [NotifyPropertyChangedFor(nameof(HasPriceNote))]
   private string? priceNote;

   public bool HasPriceNote => PriceNote is not null;

   [ObservableProperty]
   private bool isMeasuring;

   [ObservableProperty]
   [NotifyPropertyChangedFor(nameof(HasSummary))]
   private string? summaryText;

   public bool HasSummary => SummaryText is not null;

   [ObservableProperty]
   [NotifyPropertyChangedFor(nameof(HasEmptyText))]
   private int rowCount;

   public bool HasEmptyText => !IsLoading && !IsFailed && RowCount == 0;

   public string EmptyText => $"Yahoo Finance lists no earnings reports for {Symbol}.";

   /// <summary>Loads the reports once and asks IB to fill the price moves in.</summary>
   public void Start()
   {
      if (_started || _disposed)
         return;

      _started = true;
      Load(refresh: false);
   }

   [RelayCommand]
   private void Refresh()
   {
      // Ignored while a load is pending, so a second load does not start on top of the first.
      if (_disposed || IsLoading)
         return;

      Load(refresh: true);
   }

   public override void Dispose()
   {
      if (_disposed)
         return;

      _disposed = true;
      CancelMeasure();
      // Cancelling the lifetime source stops any pending load and makes callbacks that were
      // already posted return at their token check.
      _lifetime.Cancel();
      _lifetime.Dispose();

      base.Dispose();
   }

   protected override void OnConnected(CancellationToken session)
   {
      // Keeping the session token lets Measure link to it; the initial token is already cancelled,
      // which keeps Measure from doing anything before the first connection.
      _session = session;

      // The reports are already on screen with their Yahoo figures; IB only fills the
      // prices in, and that can wait until the session is open.
      if (_reports is not null)
         Measure();
   }

   protected override void OnDisconnected()
   {
      // Stops the session-linked measuring; its handler then treats the exception as a
      // cancellation because the token is cancelled.
      CancelMeasure();
      IsMeasuring = false;

      // A price column that will never come must not be left spinning.
      if (_reports is { Count: > 0 } && Rows.All(x => !x.IsMeasured))
         PriceNote = NotConnectedText;
   }

   private void Load(bool refresh)
   {
      IsLoading = true;
      IsFailed = false;
      StatusText = "Loading…";
      // Cancels measuring of the previous report list before that list is replaced.
      CancelMeasure();

      var token = _lifetime.Token;
      var request = new GetEarningsHistoryRequest { Symbol = Symbol, Refresh = refresh };

      // The fetch runs off the UI thread, and each outcome is posted back so that Rows and the
      // bound properties change on the UI thread.
      _ = Task.Run(async () =>
      {
         try
         {
            var reports = await _manager.GetReportsAsync(request, token).ConfigureAwait(false);

            Avalonia.Threading.Dispatcher.UIThread.Post(() => ApplyReports(reports, token));
         }
         catch (OperationCanceledException ex) when (token.IsCancellationRequested)
         {
            LogHelpers.LogCancelled(Logger, ex);
         }
         catch (Exception ex)
         {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning);

            var message = ErrorMessageHelpers.ToUserMessage(ex);

            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
               // Dispose may have run between the failure and this callback, and in that case the
               // state is left as it is.
               if (token.IsCancellationRequested)
                  return;

               IsLoading = false;
               IsFailed = true;
               StatusText = message;
            });
         }
      }, token);
   }

   private void ApplyReports(IReadOnlyList<EarningsReportDto> reports, CancellationToken token)
   {
      if (token.IsCancellationRequested)
         return;

      // Storing the list before measuring gives Measure its input and also the reference that
      // later results are checked against.
      _reports = reports;

      // The first rows come from the reports alone, built with an empty measurement list, and are
      // marked as not yet measured.
      ShowRows(EarningsHistoryHelpers.BuildRows(reports, []), isMeasured: false);

      IsLoading = false;
      // For example, 1 report gives "1 report · Yahoo Finance" and 5 give "5 reports · Yahoo
      // Finance".
      StatusText = reports.Count == 0
         ? "No reports"
         : $"{reports.Count} {(reports.Count == 1 ? "report" : "reports")} · Yahoo Finance";

      if (reports.Count == 0)
      {
         PriceNote = null;
         return;
      }

      // When there is no connection, OnConnected starts measuring later, because _reports is now
      // set.
      if (IsConnected)
         Measure();
      else
         PriceNote = NotConnectedText;
   }

   private void Measure()
   {
      var reports = _reports;

      // Returns without doing anything when there are no reports or no open session.
      if (reports is not { Count: > 0 } || _session.IsCancellationRequested)
         return;

      CancelMeasure();

      // Linking to both the session and the lifetime means a disconnect or Dispose cancels the
      // request; only the linked source belongs to this class.
      var measure = CancellationTokenSource.CreateLinkedTokenSource(_session, _lifetime.Token);
      _measure = measure;

      var token = measure.Token;

      IsMeasuring = true;
      PriceNote = MeasuringText;

      var request = new MeasureEarningsHistoryRequest
      {
         Symbol = Symbol,
         ConId = _item.ConId,
         Reports = reports
      };

      _ = Task.Run(async () =>
      {
         try
         {
            var rows = await _manager.MeasureAsync(request, token).ConfigureAwait(false);

            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
               // Results are also dropped when _reports now refers to a different list than the
               // one that was measured.
               if (token.IsCancellationRequested || !ReferenceEquals(reports, _reports))
                  return;

               IsMeasuring = false;
               ShowRows(rows, isMeasured: true);

               // The note clears when at least one row has a reaction date; otherwise it reports
               // that IB had no bars.
               PriceNote = rows.Any(x => x.ReactionDate is not null)
                  ? null
                  : $"IB has no daily bars of {Symbol} around these reports.";
            });
         }
         catch (OperationCanceledException ex) when (token.IsCancellationRequested)
         {
            LogHelpers.LogCancelled(Logger, ex);
         }
         catch (Exception ex)
         {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning);

            var message = ErrorMessageHelpers.ToUserMessage(ex);

            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
               if (token.IsCancellationRequested)
                  return;

               IsMeasuring = false;
               PriceNote = $"Price moves unavailable: {message}";
            });
         }
      }, token);
   }

   private void ShowRows(IReadOnlyList<EarningsHistoryRowDto> rows, bool isMeasured)
   {
      // Today's date is read once per rebuild, so every row is compared against the same day.
      var today = CalendarHelpers.GetToday(_timeProvider.GetUtcNow());

      // Rows is cleared and refilled instead of patched, so the measured rows replace the
      // Yahoo-only rows completely.
      Rows.Clear();

      foreach (var row in rows)
         Rows.Add(new EarningsHistoryRowViewModel(row, today, isMeasured));

      RowCount = Rows.Count;

      var summary = EarningsHistoryHelpers.GetSummary(rows);

      // The summary appears only when the helper returns an average absolute move. For example, an
      // average of 3.456 over 4 reports with 3 up and 1 down gives "Avg move ±3.46% over 4 reports
      // · 3 up, 1 down", and the week average is appended when it is present.
      SummaryText = summary.AverageAbsoluteMovePercent is { } average
         ? $"Avg move ±{average.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)}% over {summary.Count} {(summary.Count == 1 ? "report" : "reports")} · {summary.UpCount} up, {summary.DownCount} down"
           + (summary.AverageWeekChangePercent is { } week ? $" · avg week {CalendarStatsHelpers.FormatChange(week)}" : string.Empty)
         : null;
   }

   private void CancelMeasure()
   {
      // Clearing the field after cancelling and disposing makes repeated calls from Load, Measure,
      // OnDisconnected and Dispose have no further effect.
      _measure?.Cancel();
      _measure?.Dispose();
      _measure = null;
   }
}
