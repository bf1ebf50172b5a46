using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Dtos.Performance;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Threading;

namespace CYRINO.App.Widgets.Chart;

public partial class CandlestickChart : Control {
	public IReadOnlyList<BarDto> Bars {
		get => GetValue(BarsProperty);
		set => SetValue(BarsProperty, value);
	}

	public bool IsIntraday {
		get => GetValue(IsIntradayProperty);
		set => SetValue(IsIntradayProperty, value);
	}

	public TimeZoneInfo TimeZone {
		get => GetValue(TimeZoneProperty);
		set => SetValue(TimeZoneProperty, value);
	}

	public ChartTimeframe Timeframe {
		get => GetValue(TimeframeProperty);
		set => SetValue(TimeframeProperty, value);
	}

	public IReadOnlyList<ExecutionDto> Fills {
		get => GetValue(FillsProperty);
		set => SetValue(FillsProperty, value);
	}

	public IReadOnlyList<TradeLegDto> TradeLegs
	{
		get => GetValue(TradeLegsProperty);
		set => SetValue(TradeLegsProperty, value);
	}

	public double? BreakEvenPrice
	{
		get => GetValue(BreakEvenPriceProperty);
		set => SetValue(BreakEvenPriceProperty, value);
	}

	public TradingScheduleDto RegularHours {
		get => GetValue(RegularHoursProperty);
		set => SetValue(RegularHoursProperty, value);
	}

	public IReadOnlyList<IndicatorResultDto> Indicators {
		get => GetValue(IndicatorsProperty);
		set => SetValue(IndicatorsProperty, value);
	}
	public event Action<string, ChartIndicatorAction>? IndicatorAction;

	public DateTimeOffset? FitStart
	{
		get => GetValue(FitStartProperty);
		set => SetValue(FitStartProperty, value);
	}

	public IReadOnlyList<DateTimeOffset> FitSlotTimes {
		get => GetValue(FitSlotTimesProperty);
		set => SetValue(FitSlotTimesProperty, value);
	}

	public bool IsFitted {
		get => GetValue(IsFittedProperty);
		set => SetValue(IsFittedProperty, value);
	}

	public event Action? OlderBarsNeeded;

	public double RightMargin {
		get => GetValue(RightMarginProperty);
		set => SetValue(RightMarginProperty, value);
	}

	public double LegendInset {
		get => GetValue(LegendInsetProperty);
		set => SetValue(LegendInsetProperty, value);
	}

	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change) {
		base.OnPropertyChanged(change);

		// Trade markers are laid out against bars and the timeframe, so any change to these four
		// inputs marks them for rebuilding on the next render.
		if (change.Property == BarsProperty
			|| change.Property == FillsProperty
			|| change.Property == TradeLegsProperty
			|| change.Property == TimeframeProperty)
			_tradesDirty = true;

		// Hover state depends on whether an alert is being placed, so it is recomputed at the
		// current pointer.
		if (change.Property == IsPlacingAlertProperty)
			this.UpdateHandleHover(_pointer);

		OnDrawingPropertyChanged(change);
		OnFootprintPropertyChanged(change);
		OnCrosshairPropertyChanged(change);

		// New period: if we're still following the latest bar, land on the fit start
		if (change.Property == FitStartProperty && !_moved)
			SetFitted(FitStart is not null);

		if (change.Property != BarsProperty)
			return;
		var oldBars = change.GetOldValue<IReadOnlyList<BarDto>>();
		var newBars = change.GetNewValue<IReadOnlyList<BarDto>>();

		// A negative prepend count means the new list is not the old list extended at its start,
		// so the data set counts as replaced; price-based bars are checked separately before the
		// view is reset.
		if (BarHelpers.GetPrependedCount(oldBars ?? [], newBars ?? []) < 0
			&& !IsPriceBasedPrepend(oldBars, newBars)) {
			ClearRuler();
			// The dataset was replaced — reset view
			ResetView();
		}
	}

	/// <summary>
	/// Follows the latest bar at the default bar spacing and refits when a fit start is set.
	/// </summary>
	public void ResetView() {
		// Offset zero pins the view to the latest bar.
		_offset = 0;
		_barSpacing = GetDefaultBarSpacing();
		_moved = false;
		// Refitting only when a fit start exists keeps a chart without a period in plain follow
		// mode.
		SetFitted(FitStart is not null);
		InvalidateVisual();
	}

	/// <summary>
	/// Leaves the fitted view after the user has moved the chart.
	/// </summary>
	private void Unfit() {
		// Scrolling explicitly unfits, so a new period won't snap back
		_olderAskedFor = null;
		_moved = true;
		SetFitted(false);
	}

	private void SetFitted(bool fitted) {
		// The private flag and the styled property are set together so rendering and bindings
		// agree.
		_fitted = fitted;
		IsFitted = fitted;
	}

	private int? GetPeriodFirstIndex(IReadOnlyList<BarDto> bars) {
		// Without a fit start or once the user has moved away, there is no period anchor and no
		// first index.
		if (!_fitted || this.FitStart is not { } fitStart)
			return null;
		// A missing time zone falls back to the local zone so period boundaries still resolve.
		return ChartPeriodHelpers.GetFirstIndex(bars, fitStart, this.Timeframe, this.TimeZone ?? TimeZoneInfo.Local);
	}

	/// <summary>
	/// Per-bar flag: true when a bar falls outside the regular trading hours.
	/// Defaults to false when no hours are known, for non-intraday charts and for price-based bars.
	/// </summary>
	private bool[] GetExtendedBars(IReadOnlyList<BarDto> bars, int start, int end) {
		// Clamped at zero so an empty or inverted range yields an empty array rather than
		// throwing.
		var extended = new bool[Math.Max(0, end - start)];
		var hours = this.RegularHours;
		if (hours is null || !this.IsIntraday || this.IsPriceBased)
			return extended;
		var barLength = ChartTimeframeHelpers.GetBarLength(this.Timeframe);
		for (int i = start; i < end; i++)
			extended[i - start] = !TradingHoursHelpers.IsRegular(hours, bars[i].Time, barLength);
		return extended;
	}
}
