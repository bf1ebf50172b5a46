/*
 * Chooses the chart's bar style, holds its box and reversal settings, and turns the loaded bars
 * into the bars the chart shows. Bars go through UpdateShownBars, which can filter bad prints
 * first, and then through BuildStyledBars, which builds the transformed styles with a box size.
 * That box size is worked out once and cached in _boxSize. The cache is cleared when settings load
 * or change, and when new bars are not the old ones with bars prepended, so the next build works
 * the box out again. Settings changes also clear the indicator plots and schedule a recompute.
 * Settings are saved into the widget placement, storing only the values that differ from the
 * defaults.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Indicators;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Chart;

public partial class ChartViewModel : ConnectedViewModelBase, IWidgetState, ILinkable, ITickerTitled, INotifyPropertyChanged, ITickerDropTarget, IWidgetSources
{
  /// <summary>
  /// Setting this raises change notices for the label and the tooltip, so the menu button's text
  /// follows the style.
  /// </summary>
  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(BarStyleLabel))]
  [NotifyPropertyChangedFor(nameof(BarStyleToolTip))]
  public partial ChartBarStyle BarStyle { get; set; }
  /// <summary>
  /// Only assigned through Normalize, both on load and in SetBarStyleSettings. The equality check
  /// there relies on that.
  /// </summary>
  [ObservableProperty]
  public partial ChartBarStyleSettingsDto BarStyleSettings { get; private set; } = new();
  /// <summary>
  /// The box handed to Build after LimitBoxSize. It is null for raw styles, for empty bars and for
  /// styles that use no box. The status text reads it.
  /// </summary>
  [ObservableProperty]
  public partial double? BoxSizeInUse { get; private set; }
  /// <summary>
  /// Set to the input bars' last close only when the style transforms the bars, because the
  /// transformed last close is then not the price.
  /// </summary>
  [ObservableProperty]
  public partial double? ChartLastPrice { get; private set; }

  private void OnAlertsChanged()
  {
    // Exchange returns the old flag. A 1 means a post is already pending, so this change is folded
    // into it. For example, three changes before the UI thread runs give a single LoadAlerts.
    if (Interlocked.Exchange(ref _alertsQueued, 1) != 0) return;
    Dispatcher.UIThread.Post(() =>
    {
      // The flag is cleared before loading, so a change that arrives during LoadAlerts queues a
      // fresh post and is not lost.
      Interlocked.Exchange(ref _alertsQueued, 0);
      // The post can run after the view model is disposed, so it loads nothing then.
      if (!_disposed) LoadAlerts();
    });
  }

  private void LoadAlerts()
  {
    // The field is copied once, so the null check and the lookup see the same contract.
    var contract = _contract;
    Alerts = contract == null ? [] : _priceAlertManager.GetAlerts(contract.GetInstrumentId());
  }

  [ObservableProperty]
  public partial bool FilterBadPrints { get; set; }
  [ObservableProperty]
  public partial IReadOnlyList<BarDto>? ShownBars { get; private set; }

  private void UpdateShownBars()
  {
    // With filtering off, the previous source is forgotten. Turning it on later then cleans from
    // scratch, with no previous result passed.
    if (!FilterBadPrints)
    {
      _cleanedFrom = null;
      _cleaned = Bars;
    }
    else
    {
      // Passes the previous source bars and their cleaned output to the cleaner, but only when a
      // previous source exists.
      _cleaned = ChartOutlierHelpers.Clean(Bars, _cleanedFrom, _cleanedFrom != null ? _cleaned : null);
      // Remembers which bars this cleaned list came from, for the next call.
      _cleanedFrom = Bars;
    }

    // Both paths end in the style transform, so raw and filtered bars are styled alike.
    ShownBars = BuildStyledBars(_cleaned);
  }

  /// <summary>True when the current broker/account can stream trades, which footprint and profile candles need.</summary>
  public bool IsBarStyleAvailable(ChartBarStyle style) => !style.UsesTrades() || Supports(BrokerCapabilities.TickByTick);

  /// <summary>Abbreviated style name.</summary>
  public string BarStyleLabel => BarStyle switch
  {
    ChartBarStyle.Footprint => "Footprint",
    ChartBarStyle.VolumeProfile => "Profile",
    ChartBarStyle.HollowCandles => "Hollow",
    ChartBarStyle.HeikinAshi => "Heikin Ashi",
    ChartBarStyle.VolumeCandles => "Vol candles",
    ChartBarStyle.OhlcBars => "OHLC",
    ChartBarStyle.HlcBars => "HLC",
    ChartBarStyle.HighLow => "High-low",
    ChartBarStyle.Columns => "Columns",
    ChartBarStyle.Line => "Line",
    ChartBarStyle.LineWithMarkers => "Line ·",
    ChartBarStyle.StepLine => "Step",
    ChartBarStyle.Area => "Area",
    ChartBarStyle.Baseline => "Baseline",
    ChartBarStyle.Renko => "Renko",
    ChartBarStyle.LineBreak => "Line break",
    ChartBarStyle.Kagi => "Kagi",
    ChartBarStyle.PointAndFigure => "P&F",
    ChartBarStyle.RangeBars => "Range",
    _ => "Candles",
  };

  /// <summary>The menu tooltip, naming the style and what it shows.</summary>
  public string BarStyleToolTip => BarStyle switch
  {
    ChartBarStyle.Footprint =>
      "Footprint: volume at the bid × at the ask per price, imbalances, the bar's busiest price boxed. Bars still loading their trades show what is in so far. Click to change the bar style",
    ChartBarStyle.VolumeProfile =>
      "Profile candles: each bar's volume per price beside its candle, blue where buyers dominated, red sellers, grey balanced; the busiest price yellow, the value area (70 % of the volume) teal / blue. Click to change the bar style",
    ChartBarStyle.HollowCandles =>
      "Hollow candles: hollow when the close is above the open, filled when below; green when the close is above the previous close, red below. Click to change the bar style",
    ChartBarStyle.HeikinAshi =>
      "Heikin Ashi: averaged candles (close = the bar's OHLC average, open = the previous candle's mid-body) that smooth the trend; one per bar. The readout and indicators show the averaged values, the price line the real last price. Click to change the bar style",
    ChartBarStyle.VolumeCandles =>
      "Volume candles: each candle as wide as its volume against the busiest bar in view. Click to change the bar style",
    ChartBarStyle.OhlcBars =>
      "OHLC bars: open ticked left, close right. Click to change the bar style",
    ChartBarStyle.HlcBars =>
      "HLC bars: high to low, close ticked right. Click to change the bar style",
    ChartBarStyle.HighLow =>
      "High-low: each bar's range as a box. Click to change the bar style",
    ChartBarStyle.Columns =>
      "Columns: a column up to each close, green above the previous close, red below. Click to change the bar style",
    ChartBarStyle.Line => "Line through the closes. Click to change the bar style",
    ChartBarStyle.LineWithMarkers => "Line through the closes, a dot on each. Click to change the bar style",
    ChartBarStyle.StepLine => "Step line: each close held until the next. Click to change the bar style",
    ChartBarStyle.Area => "Area: the close line, filled under. Click to change the bar style",
    ChartBarStyle.Baseline =>
      "Baseline: the close line against the first visible close, green above, red below. Click to change the bar style",
    ChartBarStyle.Renko =>
      "Renko: a brick each time the close moves a box; turning takes two boxes. "
      + "Built from the loaded bars' closes, one per box move, not per bar: the x axis counts them, the times are the bars they formed in. "
      + "Indicators compute on them; drawings stay at their time and price. Box size: the menu's Box size & reversal…",
    ChartBarStyle.LineBreak =>
      "Line break: a line for each new closing high or low; turning takes a close past the "
      + "last lines' extreme. "
      + "Built from the loaded bars' closes, one per box move, not per bar: the x axis counts them, the times are the bars they formed in. "
      + "Indicators compute on them; drawings stay at their time and price. Box size: the menu's Box size & reversal…",
    ChartBarStyle.Kagi =>
      "Kagi: the line turns when the close comes back by the box; thick past the last shoulder, "
      + "thin under the last waist. "
      + "Built from the loaded bars' closes, one per box move, not per bar: the x axis counts them, the times are the bars they formed in. "
      + "Indicators compute on them; drawings stay at their time and price. Box size: the menu's Box size & reversal…",
    ChartBarStyle.PointAndFigure =>
      "Point & figure: columns of X (rising) and O (falling) boxes; a new column after the "
      + "reversal (3 boxes by default). "
      + "Built from the loaded bars' closes, one per box move, not per bar: the x axis counts them, the times are the bars they formed in. "
      + "Indicators compute on them; drawings stay at their time and price. Box size: the menu's Box size & reversal…",
    ChartBarStyle.RangeBars =>
      "Range bars: a new bar each time the price covers the box (the bars' open, low, high, "
      + "close in turn). "
      + "Built from the loaded bars' closes, one per box move, not per bar: the x axis counts them, the times are the bars they formed in. "
      + "Indicators compute on them; drawings stay at their time and price. Box size: the menu's Box size & reversal…",
    _ => "Candles. Click for other bar styles: hollow, Heikin Ashi, bars, lines, Renko, "
      + "Kagi, point & figure …, or footprint bars and profile candles (intraday: volume "
      + "per price, from every trade; uses two of IB's five tick-by-tick subscriptions)",
  };

  /// <summary>The menu's groups, in display order.</summary>
  public static IReadOnlyList<IReadOnlyList<ChartBarStyle>> BarStyleGroups => ChartBarStyleHelpers.MenuGroups;

  /// <summary>The menu text for a bar style, in sentence case.</summary>
  public static string GetBarStyleName(ChartBarStyle style) => style switch
  {
    ChartBarStyle.Footprint => "Footprint",
    ChartBarStyle.VolumeProfile => "Profile candles",
    ChartBarStyle.HollowCandles => "Hollow candles",
    ChartBarStyle.HeikinAshi => "Heikin Ashi",
    ChartBarStyle.VolumeCandles => "Volume candles",
    ChartBarStyle.OhlcBars => "Bars (OHLC)",
    ChartBarStyle.HlcBars => "HLC bars",
    ChartBarStyle.HighLow => "High-low",
    ChartBarStyle.Columns => "Columns",
    ChartBarStyle.Line => "Line",
    ChartBarStyle.LineWithMarkers => "Line with markers",
    ChartBarStyle.StepLine => "Step line",
    ChartBarStyle.Area => "Area",
    ChartBarStyle.Baseline => "Baseline",
    ChartBarStyle.Renko => "Renko",
    ChartBarStyle.LineBreak => "Line break",
    ChartBarStyle.Kagi => "Kagi",
    ChartBarStyle.PointAndFigure => "Point & figure",
    ChartBarStyle.RangeBars => "Range bars",
    _ => "Candles",
  };

  /// <summary>
  /// The style is only assigned here; the label and tooltip follow through the property's
  /// notifications.
  /// </summary>
  public void SetBarStyle(ChartBarStyle style) => BarStyle = style;

  /// <summary>Applies the settings once normalised; the box sizes rebuild the bars.</summary>
  public void SetBarStyleSettings(ChartBarStyleSettingsDto settings)
  {
    // If the normalised settings compare equal to the current ones, nothing is rebuilt and no
    // indicators are rescheduled.
    var normalised = ChartBarStyleHelpers.Normalize(settings);
    if (normalised == BarStyleSettings) return;

    BarStyleSettings = normalised;
    RebuildStyledBars();
  }

  /// <summary>Re-runs the transform on the last bars (needed when the settings change), and the indicators' too.</summary>
  private void RebuildStyledBars()
  {
    // The cached box came from the old settings, so it is dropped before the shown bars are
    // rebuilt.
    _boxSize = null;
    UpdateShownBars();

    // Each indicator result is mapped through WithoutPlots and the list is reassigned as a new
    // one. The change then notifies before ScheduleIndicators computes them again on the rebuilt
    // bars.
    var results = IndicatorResults.Select(IndicatorChartHelpers.WithoutPlots).ToList();
    IndicatorResults = [.. results];
    ScheduleIndicators();
    // The status line is rebuilt because it names the box size in use.
    _status.Rebuild(); // the box size shows in the status
  }

  /// <summary>When the new bars are not the old ones with bars prepended, the box is taken from the new bars.</summary>
  private void OnBarStyleBarsChanged(
    IReadOnlyList<BarDto>? oldValue, IReadOnlyList<BarDto>? newValue)
  {
    // A negative prepended count means the new list does not just extend the old one. Loading
    // older history keeps the cached box, while any other change lets the next build work it out
    // again.
    if (BarHelpers.GetPrependedCount(oldValue, newValue) < 0) _boxSize = null;
  }

  /// <summary>The shown bars for the current style; the settings' box sizes and reversals.</summary>
  private IReadOnlyList<BarDto> BuildStyledBars(IReadOnlyList<BarDto> bars)
  {
    var style = BarStyle;
    // Raw styles and an empty list return the input list unchanged.
    if (!style.IsTransformed() || bars.Count == 0)
    {
      BoxSizeInUse = null;
      ChartLastPrice = null; // the raw bars' own last close is the price again
      return bars;
    }

    // bars[^1] is safe here because the empty case returned above.
    ChartLastPrice = bars[^1].Close; // the transformed bars' last close is the price no longer
    double? box = null;
    if (style.UsesBoxSize())
    {
      // On the first build the box comes from these bars and the settings and is then cached.
      // Later builds reuse it until it is cleared. LimitBoxSize is applied on every build to the
      // current bars, while the cache keeps the unlimited value.
      var bar = _boxSize ?? ChartBarStyleHelpers.GetBoxSize(bars, BarStyleSettings);
      _boxSize ??= bar;
      box = ChartBarStyleHelpers.LimitBoxSize(bars, bar);
    }
    BoxSizeInUse = box;
    // Styles that transform without a box get 0.
    return ChartBarStyleHelpers.Build(bars, style, BarStyleSettings, box ?? 0);
  }

  /// <summary>The status text naming a transformed style and the box size in use (empty for the raw bars).</summary>
  private string GetBarStyleStatus()
  {
    // Styles that are not price based add nothing to the status.
    if (!BarStyle.IsPriceBased()) return string.Empty;
    var style = GetBarStyleName(BarStyle).ToLowerInvariant();
    // Line break shows its count and no box. For example, LineBreakCount 3 gives " · 3-line
    // break".
    if (BarStyle == ChartBarStyle.LineBreak) return $" · {BarStyleSettings.LineBreakCount}-{style}";
    // With no box in use, only the lower-cased name is shown.
    if (BoxSizeInUse is not { } size) return " · " + style;

    // Up to eight decimals with trailing zeros dropped: 0.25 gives "0.25" and 2.0 gives "2".
    var value = size.ToString("0.########", CultureInfo.CurrentCulture);
    // Fixed mode adds nothing, Percent adds the percentage, and any other mode is shown as ATR
    // with its length.
    var how = BarStyleSettings.BoxSizeMode switch
    {
      ChartBoxSizeMode.Fixed => "",
      ChartBoxSizeMode.Percent => " (" + BarStyleSettings.BoxPercent.ToString("0.##", CultureInfo.CurrentCulture) + " %)",
      _ => $" (ATR {BarStyleSettings.AtrLength})",
    };
    // Worked examples. Renko in Percent mode with BoxPercent 0.5 and box 1.2 gives " · renko box
    // 1.2 (0.5 %)". Point & figure with ATR 14, reversal 3 and box 2.5 gives " · point & figure
    // box 2.5 (ATR 14), 3-box reversal".
    var role = BarStyle == ChartBarStyle.Kagi ? "reversal" : BarStyle == ChartBarStyle.RangeBars ? "range" : "box";
    var reversal = BarStyle == ChartBarStyle.PointAndFigure ? $", {BarStyleSettings.Reversal}-box reversal" : "";
    return $" · {style} {role} {value}{how}{reversal}";
  }

  /// <summary>
  /// Each placement field that is null falls back to a fresh default DTO's value, and the result is
  /// normalised like any other settings.
  /// </summary>
  private void LoadBarStyleSettings(WidgetPlacementDto placement)
  {
    var defaults = new ChartBarStyleSettingsDto();
    BarStyleSettings = ChartBarStyleHelpers.Normalize(new()
    {
      BoxSizeMode = placement.ChartBoxSizeMode ?? defaults.BoxSizeMode,
      AtrLength = placement.ChartBoxAtrLength ?? defaults.AtrLength,
      BoxSize = placement.ChartBoxSize ?? defaults.BoxSize,
      BoxPercent = placement.ChartBoxPercent ?? defaults.BoxPercent,
      Reversal = placement.ChartPointFigureReversal ?? defaults.Reversal,
      LineBreakCount = placement.ChartLineBreakCount ?? defaults.LineBreakCount,
    });
    // Cleared so the box is worked out again from the next bars under the loaded settings.
    _boxSize = null; // read back from the next bars' box
  }

  /// <summary>
  /// Each field is written only when it differs from the default and is null otherwise. Default
  /// settings therefore leave the placement empty, and loading falls back to the same defaults.
  /// </summary>
  private void SaveBarStyleSettings(WidgetPlacementDto placement)
  {
    var settings = BarStyleSettings;
    var defaults = new ChartBarStyleSettingsDto();
    placement.ChartBoxSizeMode = settings.BoxSizeMode != defaults.BoxSizeMode ? settings.BoxSizeMode : null;
    placement.ChartBoxAtrLength = settings.AtrLength != defaults.AtrLength ? settings.AtrLength : null;
    placement.ChartBoxSize = settings.BoxSize != defaults.BoxSize ? settings.BoxSize : null;
    placement.ChartBoxPercent = settings.BoxPercent != defaults.BoxPercent ? settings.BoxPercent : null;
    placement.ChartPointFigureReversal = settings.Reversal != defaults.Reversal ? settings.Reversal : null;
    placement.ChartLineBreakCount = settings.LineBreakCount != defaults.LineBreakCount ? settings.LineBreakCount : null;
  }
}
