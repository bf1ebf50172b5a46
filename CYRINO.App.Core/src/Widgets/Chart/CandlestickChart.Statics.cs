/*
 * Declares the chart's styled properties and the shared brushes, pens, colours and cursors that
 * its rendering and pointer code use. The static constructor then marks these properties as
 * render-affecting. The properties carry the chart's inputs, such as bars, fills, indicators,
 * alerts, drawings, order lines, footprint data and economic events, along with mode switches for
 * crosshair, drawing and alert placement. Changing any registered property except IsFittedProperty
 * invalidates the visual, so the next render pass repaints. Static initialisers run once per type,
 * in textual order, before the static constructor body. Any field built from another field must
 * therefore stay below the field it reads.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Dtos.ChartDrawings;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Dtos.Performance;
using CYRINO.Contracts.Dtos.PriceAlerts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Chart;

/// <summary>
/// Candlestick price chart control.
/// </summary>
public partial class CandlestickChart : Control
{
    /// <summary>Defines the <see cref="BarsProperty"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<IReadOnlyList<BarDto>?> BarsProperty =
        AvaloniaProperty.Register<CandlestickChart, IReadOnlyList<BarDto>?>(nameof(Bars));

    /// <summary>Defines the <see cref="IsIntraday"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<bool> IsIntradayProperty =
        AvaloniaProperty.Register<CandlestickChart, bool>(nameof(IsIntraday));

    /// <summary>Defines the <see cref="Timeframe"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<ChartTimeframe> TimeframeProperty =
        AvaloniaProperty.Register<CandlestickChart, ChartTimeframe>(nameof(Timeframe));

    /// <summary>Defines the <see cref="Fills"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<IReadOnlyList<ExecutionDto>?> FillsProperty =
        AvaloniaProperty.Register<CandlestickChart, IReadOnlyList<ExecutionDto>?>(nameof(Fills));

    /// <summary>Defines the <see cref="TradeLegs"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<IReadOnlyList<TradeLegDto>?> TradeLegsProperty =
        AvaloniaProperty.Register<CandlestickChart, IReadOnlyList<TradeLegDto>?>(nameof(TradeLegs));

    /// <summary>Defines the <see cref="BreakEvenPrice"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<double?> BreakEvenPriceProperty =
        AvaloniaProperty.Register<CandlestickChart, double?>(nameof(BreakEvenPrice));

    /// <summary>Defines the <see cref="RightMarginProperty"/> <see cref="StyledProperty{T}"/> (TwoWay by default).</summary>
    public static readonly StyledProperty<double> RightMarginProperty =
        AvaloniaProperty.Register<CandlestickChart, double>(nameof(RightMargin), 0, defaultBindingMode: BindingMode.TwoWay);

    /// <summary>Defines the <see cref="LegendInsetProperty"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<double> LegendInsetProperty =
        AvaloniaProperty.Register<CandlestickChart, double>(nameof(LegendInset), 0);

    /// <summary>Defines the <see cref="TimeZoneProperty"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<TimeZoneInfo?> TimeZoneProperty =
        AvaloniaProperty.Register<CandlestickChart, TimeZoneInfo?>(nameof(TimeZone));

    /// <summary>Defines the <see cref="Indicators"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<IReadOnlyList<IndicatorResultDto>?> IndicatorsProperty =
        AvaloniaProperty.Register<CandlestickChart, IReadOnlyList<IndicatorResultDto>?>(nameof(Indicators));

    /// <summary>Defines the <see cref="RegularHours"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<TradingScheduleDto?> RegularHoursProperty =
        AvaloniaProperty.Register<CandlestickChart, TradingScheduleDto?>(nameof(RegularHours));

    /// <summary>Defines the <see cref="FitStartProperty"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<DateTimeOffset?> FitStartProperty =
        AvaloniaProperty.Register<CandlestickChart, DateTimeOffset?>(nameof(FitStart));

    /// <summary>Defines the <see cref="FitSlotTimesProperty"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<IReadOnlyList<DateTimeOffset>?> FitSlotTimesProperty =
        AvaloniaProperty.Register<CandlestickChart, IReadOnlyList<DateTimeOffset>?>(nameof(FitSlotTimes));

    /// <summary>Defines the <see cref="IsFitted"/> <see cref="StyledProperty{T}"/> (OneWayToSource by default).</summary>
    public static readonly StyledProperty<bool> IsFittedProperty =
        AvaloniaProperty.Register<CandlestickChart, bool>(nameof(IsFitted), defaultBindingMode: BindingMode.OneWayToSource);

    /// <summary>
    /// Immutable brushes and pens cannot change after construction, which lets every chart instance
    /// and every render pass share one static set of these fields.
    /// </summary>
    private static readonly IBrush Background = new ImmutableSolidColorBrush(Color.Parse("#15181D"));
    private static readonly IBrush ExtendedHoursBrush = new ImmutableSolidColorBrush(Color.Parse("#1C2129"));
    /// <summary>
    /// UpBrush and DownBrush are the base colours wrapped by UpPen, DownPen, WinLegPen, LossLegPen,
    /// BaselineUpPen, BaselineDownPen, KagiThickPen and KagiThinPen. Changing either colour here
    /// recolours all of those pens. These brushes must stay above those pens, because a pen
    /// initialised before its brush is assigned would wrap null.
    /// </summary>
    private static readonly IImmutableBrush UpBrush = new ImmutableSolidColorBrush(Color.Parse("#26A69A"));
    private static readonly IImmutableBrush DownBrush = new ImmutableSolidColorBrush(Color.Parse("#EF5350"));
    /// <summary>
    /// TextBrush also feeds MarginGuidePen and BaselinePen further down, so it must remain declared
    /// above both of them.
    /// </summary>
    private static readonly IImmutableBrush TextBrush = new ImmutableSolidColorBrush(Color.Parse("#8A93A3"));
    private static readonly IImmutableBrush LabelBrush = new ImmutableSolidColorBrush(Color.Parse("#E6E8EB"));
    /// <summary>
    /// LastPriceBrush is declared before LastPricePen, which wraps it, for the same textual-order
    /// rule as the up and down brushes.
    /// </summary>
    private static readonly IImmutableBrush LastPriceBrush = new ImmutableSolidColorBrush(Color.Parse("#4C8DFF"));
    /// <summary>
    /// When no thickness is passed, ImmutablePen defaults to 1, so GridPen and the other pens given
    /// only a brush draw one unit wide.
    /// </summary>
    private static readonly IPen GridPen = new ImmutablePen(new ImmutableSolidColorBrush(Color.Parse("#222731")));
    /// <summary>
    /// Dash arrays alternate dash and gap lengths scaled by pen thickness, and the second argument
    /// is the starting offset. With [3, 3] at thickness 1, this draws 3-unit dashes and 3-unit gaps
    /// starting at the line's origin.
    /// </summary>
    private static readonly IPen CrosshairPen = new ImmutablePen(
        new ImmutableSolidColorBrush(Color.Parse("#6B7385")),
        dashStyle: new ImmutableDashStyle([3, 3], 0));
    private static readonly IPen LastPricePen = new ImmutablePen(LastPriceBrush, dashStyle: new ImmutableDashStyle([2, 3], 0));
    private static readonly IPen UpPen = new ImmutablePen(UpBrush);
    private static readonly IPen DownPen = new ImmutablePen(DownBrush);
    /// <summary>
    /// BreakEvenBrush precedes BreakEvenPen, which wraps it. Its [6, 3] pattern gives longer dashes
    /// than the last-price and crosshair pens.
    /// </summary>
    private static readonly IImmutableBrush BreakEvenBrush = new ImmutableSolidColorBrush(Color.Parse("#FFB300"));
    private static readonly IPen BreakEvenPen = new ImmutablePen(BreakEvenBrush, dashStyle: new ImmutableDashStyle([6, 3], 0));
    private static readonly IPen MarkerOutlinePen = new ImmutablePen(LabelBrush);
    /// <summary>
    /// The thickness of 1.5 scales the [4, 3] pattern to 6-unit dashes and 4.5-unit gaps.
    /// LossLegPen uses the same width and pattern in DownBrush, so winning and losing legs differ
    /// only in colour.
    /// </summary>
    private static readonly IPen WinLegPen = new ImmutablePen(UpBrush, 1.5, new ImmutableDashStyle([4, 3], 0));
    private static readonly IPen LossLegPen = new ImmutablePen(DownBrush, 1.5, new ImmutableDashStyle([4, 3], 0));
    private static readonly IPen MarginGuidePen = new ImmutablePen(TextBrush, dashStyle: new ImmutableDashStyle([2, 3], 0));
    private static readonly IBrush AxisLabelBrush = new ImmutableSolidColorBrush(Color.Parse("#3A4150"));
    private static readonly IPen AxisBorderPen = new ImmutablePen(new ImmutableSolidColorBrush(Color.Parse("#2E3440")));
    /// <summary>
    /// Cursors are created once for the type and shared by all instances. PlaceCursor and
    /// CrossCursor below both use StandardCursorType.Cross, so they look identical.
    /// </summary>
    private static readonly Cursor ResizeCursor = new(StandardCursorType.SizeWestEast);
    /// <summary>
    /// The trade-day zone is resolved once, when the type initialises, rather than per instance or
    /// per render, so later changes in what the helper returns are not seen. If the helper throws,
    /// the type initialiser fails and every later use of CandlestickChart throws
    /// TypeInitializationException.
    /// </summary>
    private static readonly TimeZoneInfo TradeDayZone = TradeJournalHelpers.GetTradeDayTimeZone();

    /// <summary>Defines the <see cref="AlertsProperty"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<IReadOnlyList<PriceAlertDto>?> AlertsProperty =
        AvaloniaProperty.Register<CandlestickChart, IReadOnlyList<PriceAlertDto>?>(nameof(Alerts));

    /// <summary>Defines the <see cref="IsPlacingAlertProperty"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<bool> IsPlacingAlertProperty =
        AvaloniaProperty.Register<CandlestickChart, bool>(nameof(IsPlacingAlert));

    /// <summary>
    /// AlertBrush is wrapped by AlertPen and AlertPreviewPen below, so it must stay above them. The
    /// preview pen differs from AlertPen only by its [4, 3] dashes.
    /// </summary>
    private static readonly IImmutableBrush AlertBrush = new ImmutableSolidColorBrush(Color.Parse("#E040FB"));
    private static readonly IBrush AlertCloseBrush = new ImmutableSolidColorBrush(Color.Parse("#B02FC7"));
    /// <summary>
    /// TriggeredAlertBrush uses the same colour string as CrosshairPen's brush, but it is a
    /// separate instance, so the two can be recoloured independently.
    /// </summary>
    private static readonly IImmutableBrush TriggeredAlertBrush = new ImmutableSolidColorBrush(Color.Parse("#6B7385"));
    private static readonly IPen AlertPen = new ImmutablePen(AlertBrush);
    /// <summary>
    /// The [1, 3] pattern at thickness 1 draws 1-unit dots with 3-unit gaps. This visibly separates
    /// triggered alerts from the solid AlertPen line.
    /// </summary>
    private static readonly IPen TriggeredAlertPen = new ImmutablePen(TriggeredAlertBrush, dashStyle: new ImmutableDashStyle([1, 3], 0));
    private static readonly IPen AlertPreviewPen = new ImmutablePen(AlertBrush, dashStyle: new ImmutableDashStyle([4, 3], 0));
    private static readonly Cursor MoveVerticalCursor = new(StandardCursorType.SizeNorthSouth);
    private static readonly Cursor PlaceCursor = new(StandardCursorType.Cross);

    /// <summary>Defines the <see cref="LastPriceProperty"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<double?> LastPriceProperty =
        AvaloniaProperty.Register<CandlestickChart, double?>(nameof(LastPrice));

    /// <summary>Defines the <see cref="BoxSizeProperty"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<double?> BoxSizeProperty =
        AvaloniaProperty.Register<CandlestickChart, double?>(nameof(BoxSize));

    /// <summary>
    /// LineBrush has the same colour string as LastPriceBrush but is its own instance, so changing
    /// one leaves the other untouched.
    /// </summary>
    private static readonly IImmutableBrush LineBrush = new ImmutableSolidColorBrush(Color.Parse("#4C8DFF"));
    private static readonly IPen LinePen = new ImmutablePen(LineBrush, 1.5);
    /// <summary>
    /// Eight-digit colour strings put an alpha pair before the six colour digits. AreaBrush is
    /// therefore a translucent tint of LineBrush's colour, and BaselineUpFill and BaselineDownFill
    /// tint the UpBrush and DownBrush colours the same way.
    /// </summary>
    private static readonly IBrush AreaBrush = new ImmutableSolidColorBrush(Color.Parse("#334C8DFF"));
    private static readonly IBrush BaselineUpFill = new ImmutableSolidColorBrush(Color.Parse("#3326A69A"));
    private static readonly IBrush BaselineDownFill = new ImmutableSolidColorBrush(Color.Parse("#33EF5350"));
    private static readonly IPen BaselineUpPen = new ImmutablePen(UpBrush, 1.5);
    private static readonly IPen BaselineDownPen = new ImmutablePen(DownBrush, 1.5);
    /// <summary>
    /// BaselinePen reuses TextBrush with a [4, 3] dash at thickness 1. This keeps the reference
    /// line thinner than the 1.5-wide baseline up and down pens.
    /// </summary>
    private static readonly IPen BaselinePen = new ImmutablePen(TextBrush, dashStyle: new ImmutableDashStyle([4, 3], 0));
    private static readonly IBrush HighLowBrush = new ImmutableSolidColorBrush(Color.Parse("#5C7CBF"));
    /// <summary>
    /// The Kagi pens differ in width as well as colour, 2.5 against 1. This keeps the two line
    /// kinds distinguishable even where the colours are hard to tell apart.
    /// </summary>
    private static readonly IPen KagiThickPen = new ImmutablePen(UpBrush, 2.5);
    private static readonly IPen KagiThinPen = new ImmutablePen(DownBrush, 1);
    /// <summary>
    /// The column brushes put a larger alpha pair in front of the up and down colour digits than
    /// the baseline fills do, so columns render less transparent than those fills.
    /// </summary>
    private static readonly IBrush UpColumnBrush = new ImmutableSolidColorBrush(Color.Parse("#5926A69A"));
    private static readonly IBrush DownColumnBrush = new ImmutableSolidColorBrush(Color.Parse("#59EF5350"));

    /// <summary>Defines the <see cref="IsCrosshairModeProperty"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<bool> IsCrosshairModeProperty =
        AvaloniaProperty.Register<CandlestickChart, bool>(nameof(IsCrosshairMode));

    /// <summary>
    /// CrosshairModePen differs from CrosshairPen in both its colour string and its dash pattern,
    /// [4, 3] against [3, 3].
    /// </summary>
    private static readonly IPen CrosshairModePen = new ImmutablePen(
        new ImmutableSolidColorBrush(Color.Parse("#9AA3B5")),
        dashStyle: new ImmutableDashStyle([4, 3], 0));
    private static readonly IBrush CrosshairLabelBrush = new ImmutableSolidColorBrush(Color.Parse("#5D6679"));
    /// <summary>
    /// The ruler fills and brushes repeat the baseline-fill and up/down colour strings as separate
    /// instances. Recolouring UpBrush or DownBrush therefore does not recolour the ruler, and each
    /// set has to be changed on its own.
    /// </summary>
    private static readonly IBrush RulerUpFill = new ImmutableSolidColorBrush(Color.Parse("#3326A69A"));
    private static readonly IBrush RulerDownFill = new ImmutableSolidColorBrush(Color.Parse("#33EF5350"));
    private static readonly IImmutableBrush RulerUpBrush = new ImmutableSolidColorBrush(Color.Parse("#26A69A"));
    private static readonly IImmutableBrush RulerDownBrush = new ImmutableSolidColorBrush(Color.Parse("#EF5350"));
    /// <summary>
    /// The ruler pens are 1.5 wide, matching the baseline pens, and they wrap the ruler brushes
    /// declared just above.
    /// </summary>
    private static readonly IPen RulerUpPen = new ImmutablePen(RulerUpBrush, 1.5);
    private static readonly IPen RulerDownPen = new ImmutablePen(RulerDownBrush, 1.5);
    private static readonly Cursor CrossCursor = new(StandardCursorType.Cross);

    /// <summary>Defines the <see cref="DrawingsProperty"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<IReadOnlyList<ChartDrawingDto>?> DrawingsProperty =
        AvaloniaProperty.Register<CandlestickChart, IReadOnlyList<ChartDrawingDto>?>(nameof(Drawings));

    /// <summary>Defines the <see cref="IsDrawingModeProperty"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<bool> IsDrawingModeProperty =
        AvaloniaProperty.Register<CandlestickChart, bool>(nameof(IsDrawingMode));

    /// <summary>Defines the <see cref="DrawingToolProperty"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<ChartDrawingKind?> DrawingToolProperty =
        AvaloniaProperty.Register<CandlestickChart, ChartDrawingKind?>(nameof(DrawingTool));

    /// <summary>Defines the <see cref="SelectedDrawingIdProperty"/> <see cref="StyledProperty{T}"/> (TwoWay by default).</summary>
    public static readonly StyledProperty<string?> SelectedDrawingIdProperty =
        AvaloniaProperty.Register<CandlestickChart, string?>(nameof(SelectedDrawingId), defaultBindingMode: BindingMode.TwoWay);

    /// <summary>Defines the <see cref="DrawingsLockedProperty"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<bool> DrawingsLockedProperty =
        AvaloniaProperty.Register<CandlestickChart, bool>(nameof(DrawingsLocked));

    /// <summary>Defines the <see cref="DrawingsHiddenProperty"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<bool> DrawingsHiddenProperty =
        AvaloniaProperty.Register<CandlestickChart, bool>(nameof(DrawingsHidden));

    /// <summary>Defines the <see cref="DrawingMagnetProperty"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<bool> DrawingMagnetProperty =
        AvaloniaProperty.Register<CandlestickChart, bool>(nameof(DrawingMagnet));

    /// <summary>Defines the <see cref="NewDrawingStyleProperty"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<ChartDrawingStyleDto?> NewDrawingStyleProperty =
        AvaloniaProperty.Register<CandlestickChart, ChartDrawingStyleDto?>(nameof(NewDrawingStyle));
    /// <summary>
    /// The measure fills repeat the same colour strings as the ruler and baseline fills, again as
    /// independent instances.
    /// </summary>
    private static readonly IBrush MeasureUpFill = new ImmutableSolidColorBrush(Color.Parse("#3326A69A"));
    private static readonly IBrush MeasureDownFill = new ImmutableSolidColorBrush(Color.Parse("#33EF5350"));
    private static readonly Cursor MoveCursor = new(StandardCursorType.SizeAll);

    /// <summary>Defines the <see cref="EconomicEventsProperty"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<IReadOnlyList<ChartEconomicEventDto>?> EconomicEventsProperty =
        AvaloniaProperty.Register<CandlestickChart, IReadOnlyList<ChartEconomicEventDto>?>(nameof(EconomicEvents));

    /// <summary>
    /// The second argument to ImmutableSolidColorBrush is an opacity, here 0.7, applied on top of
    /// the colour itself.
    /// </summary>
    private static readonly IPen EconomicEventPen = new ImmutablePen(
        new ImmutableSolidColorBrush(Color.Parse("#FFB74D"), 0.7));

    /// <summary>
    /// This pen uses the same colour and opacity as EconomicEventPen, so only the [4, 3] dash
    /// pattern tells uncertain events from the solid ones.
    /// </summary>
    private static readonly IPen UncertainEconomicEventPen = new ImmutablePen(
        new ImmutableSolidColorBrush(Color.Parse("#FFB74D"), 0.7),
        dashStyle: new ImmutableDashStyle([4, 3], 0));

    /// <summary>Defines the <see cref="BarStyleProperty"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<ChartBarStyle> BarStyleProperty =
        AvaloniaProperty.Register<CandlestickChart, ChartBarStyle>(nameof(BarStyle));

    /// <summary>Defines the <see cref="FootprintProperty"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<ChartFootprint?> FootprintProperty =
        AvaloniaProperty.Register<CandlestickChart, ChartFootprint?>(nameof(Footprint));

    /// <summary>Defines the <see cref="FootprintVersionProperty"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<int> FootprintVersionProperty =
        AvaloniaProperty.Register<CandlestickChart, int>(nameof(FootprintVersion));

    /// <summary>Defines the <see cref="FootprintImbalanceRatioProperty"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<double> FootprintImbalanceRatioProperty =
        AvaloniaProperty.Register<CandlestickChart, double>(nameof(FootprintImbalanceRatio), 3);

    /// <summary>
    /// These are Color structs rather than brushes, and they seed the shade arrays below. Because
    /// Color is a struct, moving the shade arrays above these lines would not fail. It would
    /// instead feed default(Color) into CreateShades.
    /// </summary>
    private static readonly Color CellColor = Color.Parse("#8A93A3");
    private static readonly Color BidImbalanceColor = Color.Parse("#E53935");
    private static readonly Color AskImbalanceColor = Color.Parse("#1E88E5");
    /// <summary>
    /// FootprintUpBrush repeats LabelBrush's colour string as a separate instance, and
    /// FootprintUpPen wraps it at the default thickness.
    /// </summary>
    private static readonly IImmutableBrush FootprintUpBrush = new ImmutableSolidColorBrush(Color.Parse("#E6E8EB"));
    private static readonly IPen FootprintUpPen = new ImmutablePen(FootprintUpBrush);
    /// <summary>
    /// PocPen is 1.5 wide and uses the same colour string as BreakEvenBrush.
    /// </summary>
    private static readonly IPen PocPen = new ImmutablePen(new ImmutableSolidColorBrush(Color.Parse("#FFB300")), 1.5);
    private static readonly IBrush ProfileBrush = new ImmutableSolidColorBrush(Color.Parse("#268A93A3"));
    private static readonly IBrush ProfilePocBrush = new ImmutableSolidColorBrush(Color.Parse("#80FF9800"));
    /// <summary>
    /// PartialPen spells out thickness 1 explicitly and uses a [1, 3] pattern, giving 1-unit dots
    /// with 3-unit gaps.
    /// </summary>
    private static readonly IPen PartialPen = new ImmutablePen(
        new ImmutableSolidColorBrush(Color.Parse("#8A93A3")),
        1,
        new ImmutableDashStyle([1, 3], 0));
    private static readonly IBrush LoadingBrush = new ImmutableSolidColorBrush(Color.Parse("#8A93A3"));
    private static readonly IPen UnavailablePen = new ImmutablePen(new ImmutableSolidColorBrush(Color.Parse("#8A93A3")), 1.2);
    /// <summary>
    /// Each array is produced by CreateShades from one base colour and two numeric arguments. The
    /// imbalance arrays share the argument pair 0.55 and 0.95, while CellBrushes uses 0.1 and 0.62.
    /// </summary>
    private static readonly IBrush[] CellBrushes = CreateShades(CellColor, 0.1, 0.62);
    private static readonly IBrush[] BidImbalanceBrushes = CreateShades(BidImbalanceColor, 0.55, 0.95);
    private static readonly IBrush[] AskImbalanceBrushes = CreateShades(AskImbalanceColor, 0.55, 0.95);
    private static readonly IBrush DimBrush = new ImmutableSolidColorBrush(Color.Parse("#5C6370"));
    private static readonly IBrush ErrorBrush = new ImmutableSolidColorBrush(Color.Parse("#EF5350"));
    /// <summary>
    /// LegendHoverBrush carries an alpha pair in its eight-digit string, so content behind the
    /// hover area still shows through.
    /// </summary>
    private static readonly IBrush LegendHoverBrush = new ImmutableSolidColorBrush(Color.Parse("#E01E222A"));
    /// <summary>
    /// PaneSeparatorPen uses the same colour string as AxisBorderPen, so pane dividers match the
    /// axis border.
    /// </summary>
    private static readonly IPen PaneSeparatorPen = new ImmutablePen(new ImmutableSolidColorBrush(Color.Parse("#2E3440")));
    /// <summary>
    /// HandCursor is created once with the other shared cursors.
    /// </summary>
    private static readonly Cursor HandCursor = new(StandardCursorType.Hand);

    /// <summary>Defines the <see cref="MarkerTimeProperty"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<DateTimeOffset?> MarkerTimeProperty =
        AvaloniaProperty.Register<CandlestickChart, DateTimeOffset?>(nameof(MarkerTime));

    /// <summary>Defines the <see cref="MarkerLabelProperty"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<string?> MarkerLabelProperty =
        AvaloniaProperty.Register<CandlestickChart, string?>(nameof(MarkerLabel));

    /// <summary>
    /// MarkerBrush uses the same colour digits as the economic-event pens, but without their 0.7
    /// opacity. MarkerPen draws it 1.5 wide.
    /// </summary>
    private static readonly IImmutableBrush MarkerBrush = new ImmutableSolidColorBrush(Color.Parse("#FFB74D"));
    private static readonly IPen MarkerPen = new ImmutablePen(MarkerBrush, 1.5);

    /// <summary>Defines the <see cref="OrderLinesProperty"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<IReadOnlyList<ChartOrderLineDto>?> OrderLinesProperty =
        AvaloniaProperty.Register<CandlestickChart, IReadOnlyList<ChartOrderLineDto>?>(nameof(OrderLines));

    /// <summary>Defines the <see cref="OrderTickSizeProperty"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<double> OrderTickSizeProperty =
        AvaloniaProperty.Register<CandlestickChart, double>(nameof(OrderTickSize), 0.01);

    /// <summary>
    /// The order brushes repeat the up and down colour strings as separate instances, so order
    /// lines do not follow changes made to UpBrush or DownBrush.
    /// </summary>
    private static readonly IImmutableBrush BuyOrderBrush = new ImmutableSolidColorBrush(Color.Parse("#26A69A"));
    private static readonly IImmutableBrush SellOrderBrush = new ImmutableSolidColorBrush(Color.Parse("#EF5350"));
    private static readonly IPen BuyOrderPen = new ImmutablePen(BuyOrderBrush);
    private static readonly IPen SellOrderPen = new ImmutablePen(SellOrderBrush);
    /// <summary>
    /// Each side has three pens in one colour: solid, [5, 3] dashed and [1, 2] dotted. Only the
    /// dash pattern separates the three order-line kinds.
    /// </summary>
    private static readonly IPen BuyStopPen = new ImmutablePen(BuyOrderBrush, dashStyle: new ImmutableDashStyle([5, 3], 0));
    private static readonly IPen SellStopPen = new ImmutablePen(SellOrderBrush, dashStyle: new ImmutableDashStyle([5, 3], 0));
    private static readonly IPen BuyPendingPen = new ImmutablePen(BuyOrderBrush, dashStyle: new ImmutableDashStyle([1, 2], 0));
    private static readonly IPen SellPendingPen = new ImmutablePen(SellOrderBrush, dashStyle: new ImmutableDashStyle([1, 2], 0));

    /// <summary>Defines the <see cref="PreviousCloseProperty"/> <see cref="StyledProperty{T}"/>.</summary>
    public static readonly StyledProperty<double?> PreviousCloseProperty =
        AvaloniaProperty.Register<CandlestickChart, double?>(nameof(PreviousClose));

    private static readonly IImmutableBrush PreviousCloseBrush = new ImmutableSolidColorBrush(Color.Parse("#9AA3B5"));
    /// <summary>
    /// The [8, 4] pattern gives this pen the longest dashes of any pen in this file, which sets the
    /// previous-close line apart from the other dashed price lines.
    /// </summary>
    private static readonly IPen PreviousClosePen = new ImmutablePen(PreviousCloseBrush, dashStyle: new ImmutableDashStyle([8, 4], 0));

    /// <summary>
    /// These profile brushes take explicit opacities of 0.85, 0.85, 0.55 and 0.75. The balanced and
    /// down brushes share one colour and differ only in that opacity.
    /// </summary>
    private static readonly IBrush ProfileBuyBrush = new ImmutableSolidColorBrush(Color.Parse("#29B6F6"), 0.85);
    private static readonly IBrush ProfileSellBrush = new ImmutableSolidColorBrush(Color.Parse("#EF5350"), 0.85);
    private static readonly IBrush ProfileBalancedBrush = new ImmutableSolidColorBrush(Color.Parse("#8A93A3"), 0.55);
    private static readonly IBrush ProfileDownBrush = new ImmutableSolidColorBrush(Color.Parse("#8A93A3"), 0.75);
    private static readonly IPen ProfileCandlePen = new ImmutablePen(new ImmutableSolidColorBrush(Color.Parse("#B0B7C3")));
    /// <summary>
    /// ProfilePocPen is 1.5 wide, which makes it heavier than the value-area pens that follow.
    /// </summary>
    private static readonly IPen ProfilePocPen = new ImmutablePen(new ImmutableSolidColorBrush(Color.Parse("#FFD600")), 1.5);
    /// <summary>
    /// The value-area high and low pens differ only in colour, and both use the default thickness
    /// of 1.
    /// </summary>
    private static readonly IPen ProfileValueAreaHighPen = new ImmutablePen(new ImmutableSolidColorBrush(Color.Parse("#26A69A")));
    private static readonly IPen ProfileValueAreaLowPen = new ImmutablePen(new ImmutableSolidColorBrush(Color.Parse("#42A5F5")));

    /// <summary>
    /// Runs once per type, after every static field initialiser has finished and before first use.
    /// This guarantees that each property passed below is already registered.
    /// </summary>
    static CandlestickChart()
    {
        // AffectsRender makes any change to a listed property invalidate the visual so that it
        // repaints. Every property declared here is listed except IsFittedProperty, so writing
        // IsFitted never schedules a redraw by itself. A new property that changes what is drawn
        // must be added to this list. Otherwise its changes appear only after some unrelated
        // invalidation.
        Visual.AffectsRender<CandlestickChart>(
            BarsProperty, IsIntradayProperty, TimeframeProperty, FillsProperty, TradeLegsProperty, BreakEvenPriceProperty,
            PreviousCloseProperty, RightMarginProperty, LegendInsetProperty, TimeZoneProperty, IndicatorsProperty,
            RegularHoursProperty, FitStartProperty, FitSlotTimesProperty,
            AlertsProperty, IsPlacingAlertProperty, OrderLinesProperty, OrderTickSizeProperty, DrawingsProperty,
            IsDrawingModeProperty, DrawingToolProperty, SelectedDrawingIdProperty, DrawingsLockedProperty,
            DrawingsHiddenProperty, DrawingMagnetProperty, NewDrawingStyleProperty, BarStyleProperty,
            LastPriceProperty, BoxSizeProperty, FootprintProperty,
            FootprintVersionProperty, FootprintImbalanceRatioProperty,
            IsCrosshairModeProperty, MarkerTimeProperty, MarkerLabelProperty,
            EconomicEventsProperty);
        // With ClipToBounds defaulting to true, anything drawn outside the control's bounds is cut
        // off rather than painted over neighbouring controls. A style or local value can still
        // override this default.
        ClipToBoundsProperty.OverrideDefaultValue<CandlestickChart>(true);
        // Defaulting Focusable to true lets the chart take keyboard focus and receive key events
        // without every host setting it. Individual instances can still turn it off.
        FocusableProperty.OverrideDefaultValue<CandlestickChart>(true);
    }
}
