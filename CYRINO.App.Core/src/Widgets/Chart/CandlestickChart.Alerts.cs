/*
 * Draws a chart's price alerts and turns pointer input over them into alert events. It also
 * declares the styled properties, pens, brushes, cursors and layout constants that the rest of the
 * chart class shares. During a draw, DrawAlerts stores the price pane and price decimals, paints
 * each alert as a horizontal line with a caption, a close box and an axis price tag, and records
 * each label and close rectangle. The pointer handlers hit-test against those stored rectangles: a
 * press either places a new alert, removes one, or starts a drag, and the release reports the new
 * price. Hit tests and GetPriceAt only see what the latest DrawAlerts stored, so they return
 * nothing until a first draw has happened.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CYRINO.Contracts.Dtos.ChartDrawings;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Dtos.Performance;
using CYRINO.Contracts.Dtos.PriceAlerts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Chart;

public partial class CandlestickChart : Control
{
    /// <summary>
    /// The alerts to draw; a null or empty list draws no lines, but DrawAlerts still clears the
    /// stored hit areas first, so no old line stays clickable.
    /// </summary>
    public static readonly StyledProperty<IReadOnlyList<PriceAlertDto>?> AlertsProperty =
        AvaloniaProperty.Register<CandlestickChart, IReadOnlyList<PriceAlertDto>?>(nameof(Alerts));

    /// <summary>
    /// While true, a left press places an alert instead of the normal press handling, a dashed
    /// preview follows the pointer, and the cursor becomes a cross over the price pane.
    /// </summary>
    public static readonly StyledProperty<bool> IsPlacingAlertProperty =
        AvaloniaProperty.Register<CandlestickChart, bool>(nameof(IsPlacingAlert));

    /// <summary>
    /// Raised when the trader clicks with alert placement armed - fires once with the
    /// clicked price instead of panning the chart. The placer side disarms after the
    /// create resolves.
    /// </summary>
    public event Action<double>? AlertPlaced;

    /// <summary>Raised when an alert line finishes being dragged to a new price.</summary>
    public event Action<string, double>? AlertMoved;

    /// <summary>
    /// Raised with an alert id when its close box is pressed; the control does not take the alert
    /// out of Alerts itself, so the line stays until the bound list changes.
    /// </summary>
    public event Action<string>? AlertRemoved;

    public IReadOnlyList<PriceAlertDto>? Alerts
    {
        get => GetValue(AlertsProperty);
        set => SetValue(AlertsProperty, value);
    }

    public bool IsPlacingAlert
    {
        get => GetValue(IsPlacingAlertProperty);
        set => SetValue(IsPlacingAlertProperty, value);
    }

    /// <summary>
    /// Vertical tolerance in pixels for grabbing a line: a line drawn at y = 100.5 is hit by any
    /// pointer y from 96.5 to 104.5 that is also inside the plot's horizontal span.
    /// </summary>
    private const double AlertHitHeight = 4;

    /// <summary>
    /// Fill for live and dragged alert labels and axis tags, and the text color of the placement
    /// hint.
    /// </summary>
    private static readonly ImmutableSolidColorBrush AlertBrush =
        new(Contracts.Colors.Amber);
    /// <summary>
    /// Background of a live alert's close box; a fired alert's close box uses the grid pen's brush
    /// instead.
    /// </summary>
    private static readonly ImmutableSolidColorBrush AlertCloseBrush =
        new(Color.FromRgb(0x8B, 0x90, 0x9A));
    private static readonly ImmutableSolidColorBrush TriggeredAlertBrush =
        new(Color.FromRgb(0x8B, 0x90, 0x9A));
    /// <summary>
    /// Live and fired lines share the same 6-on/4-off dash, so only their brushes tell them apart.
    /// </summary>
    private static readonly IPen AlertPen =
        new Pen(AlertBrush, 1, new DashStyle([6, 4], 0));
    private static readonly IPen TriggeredAlertPen =
        new Pen(TriggeredAlertBrush, 1, new DashStyle([6, 4], 0));

    /// <summary>
    /// A tighter 3-on/4-off dash, so the placement preview reads differently from a placed line.
    /// </summary>
    private static readonly IPen AlertPreviewPen =
        new Pen(AlertBrush, 1, new DashStyle([3, 4], 0));

    /// <summary>
    /// Shown while dragging or hovering an alert line, since a drag only moves the alert's price.
    /// </summary>
    private static readonly Cursor MoveVerticalCursor = new(StandardCursorType.SizeNorthSouth);
    private static readonly Cursor PlaceCursor = new(StandardCursorType.Cross);

    /// <summary>
    /// The pane the lines draw into - kept from draw so PointerPrice can map a pointer y
    /// back to a price without re-deriving the layout.
    /// </summary>
    private ChartPane? _pricePane;

    /// <summary>
    /// The id being dragged, and its price while the drag is in flight - the line follows
    /// the pointer until it's released, and AlertMoved only fires then.
    /// </summary>
    private string? _draggedAlert;

    /// <summary>
    /// Set to the alert's stored price when a drag starts, updated by DragAlert, and compared with
    /// the stored price on release. It only has meaning while _draggedAlert is set.
    /// </summary>
    private double _draggedAlertPrice;

    /// <summary>
    /// The session's last traded price - the numeric last-price line drawn on the axis like
    /// thinkorswim / TradingView's.
    /// </summary>
    public static readonly StyledProperty<double?> LastPriceProperty =
        AvaloniaProperty.Register<CandlestickChart, double?>(nameof(LastPrice));

    /// <summary>
    /// One price-unit of brick width: the height of a Renko brick / the reversal box of a
    /// P&amp;F column.
    /// </summary>
    public static readonly StyledProperty<double?> BoxSizeProperty =
        AvaloniaProperty.Register<CandlestickChart, double?>(nameof(BoxSize));

    /// <summary>
    /// The bars the chart plots; the properties below carry the overlays and settings drawn with
    /// them.
    /// </summary>
    public static readonly StyledProperty<IReadOnlyList<BarDto>?> BarsProperty =
        AvaloniaProperty.Register<CandlestickChart, IReadOnlyList<BarDto>?>(nameof(Bars));

    public static readonly StyledProperty<bool> IsIntradayProperty =
        AvaloniaProperty.Register<CandlestickChart, bool>(nameof(IsIntraday));

    public static readonly StyledProperty<ChartTimeframe> TimeframeProperty =
        AvaloniaProperty.Register<CandlestickChart, ChartTimeframe>(nameof(Timeframe));

    public static readonly StyledProperty<IReadOnlyList<ExecutionDto>?> FillsProperty =
        AvaloniaProperty.Register<CandlestickChart, IReadOnlyList<ExecutionDto>?>(nameof(Fills));

    public static readonly StyledProperty<IReadOnlyList<TradeLegDto>?> TradeLegsProperty =
        AvaloniaProperty.Register<CandlestickChart, IReadOnlyList<TradeLegDto>?>(nameof(TradeLegs));

    public static readonly StyledProperty<double?> BreakEvenPriceProperty =
        AvaloniaProperty.Register<CandlestickChart, double?>(nameof(BreakEvenPrice));

    /// <summary>
    /// Extra space past the newest bar's right edge - TradingView's chrome
    /// shows empty time ticks there across the whole axis.
    /// </summary>
    public static readonly StyledProperty<double> RightMarginProperty =
        AvaloniaProperty.Register<CandlestickChart, double>(nameof(RightMarginPx));

    public static readonly StyledProperty<double> LegendInsetProperty =
        AvaloniaProperty.Register<CandlestickChart, double>(nameof(LegendInset));

    /// <summary>The zone bar timestamps get rendered in (exchange timezone, sent with the instrument).</summary>
    public static readonly StyledProperty<TimeZoneInfo?> TimeZoneProperty =
        AvaloniaProperty.Register<CandlestickChart, TimeZoneInfo?>(nameof(TimeZone));

    public static readonly StyledProperty<IReadOnlyList<IndicatorResultDto>?> IndicatorsProperty =
        AvaloniaProperty.Register<CandlestickChart, IReadOnlyList<IndicatorResultDto>?>(nameof(Indicators));

    public static readonly StyledProperty<TradingScheduleDto?> RegularHoursProperty =
        AvaloniaProperty.Register<CandlestickChart, TradingScheduleDto?>(nameof(RegularHours));

    public static readonly StyledProperty<DateTimeOffset?> FitStartProperty =
        AvaloniaProperty.Register<CandlestickChart, DateTimeOffset?>(nameof(FitStart));

    /// <summary>
    /// Slot times supplied by a fit; SlotTimes passes them on only for time-based bar styles.
    /// </summary>
    public static readonly StyledProperty<IReadOnlyList<DateTimeOffset>?> FitSlotTimesProperty =
        AvaloniaProperty.Register<CandlestickChart, IReadOnlyList<DateTimeOffset>?>(nameof(FitSlotTimes));

    /// <summary>
    /// True once the fit request has come back - lets a host that owns its own viewport
    /// (the full chart workspace) wait out the server's fit before seeding its own
    /// PrependBars/VisibleRange state.
    /// </summary>
    public static readonly StyledProperty<bool> IsFittedProperty =
        AvaloniaProperty.Register<CandlestickChart, bool>(nameof(IsFitted));

    /// <summary>
    /// Fixed pixel sizes for layout: the time axis strip height and the gap kept above the plot.
    /// </summary>
    private const double TimeAxisHeight = 22;
    private const double TopPadding = 24;
    /// <summary>
    /// An above-range overflow marker's caret height (above the pane, below TopPadding) -
    /// matches the chart workspace's own outlier caret.
    /// </summary>
    private const double OutlierCaretHeight = 3.5;
    private const double VolumeFraction = 0.18;
    /// <summary>
    /// Largest spacing between bars; the alert label width also uses it as its lower cap, so a
    /// label can always be at least this wide.
    /// </summary>
    private const double MaxBarSpacing = 40;
    private const double DefaultBarSpacing = 8;
    /// <summary>
    /// Vertical breathing room between the main pane and each subpane - the same gap
    /// the full chart workspace gives its own panes.
    /// </summary>
    private const double PaneGap = 6;

    /// <summary>
    /// Also used as the text color of live alert captions and axis tags, drawn on top of the alert
    /// fill.
    /// </summary>
    private static readonly ImmutableSolidColorBrush Background = new(Color.FromRgb(0x0F, 0x12, 0x18));
    private static readonly ImmutableSolidColorBrush ExtendedHoursBrush = new(Color.FromRgb(0x02, 0x03, 0x06));
    private static readonly ImmutableSolidColorBrush UpBrush = new(Color.FromRgb(0x14, 0xD5, 0x9D));
    private static readonly ImmutableSolidColorBrush DownBrush = new(Color.FromRgb(0xF4, 0x34, 0x44));
    private static readonly ImmutableSolidColorBrush TextBrush = new(Color.FromRgb(0x8B, 0x90, 0x9A));
    /// <summary>
    /// Used for the alert close glyph and for the text of a fired alert's axis tag.
    /// </summary>
    private static readonly ImmutableSolidColorBrush LabelBrush = new(Color.FromRgb(0x3D, 0x42, 0x4F));
    private static readonly ImmutableSolidColorBrush LastPriceBrush = new(Color.FromRgb(0xF2, 0xC3, 0x4B));

    /// <summary>
    /// Its brush also fills a fired alert's close box.
    /// </summary>
    private static readonly IPen GridPen = new Pen(new ImmutableSolidColorBrush(Color.FromRgb(0x1E, 0x23, 0x2C)), 1);
    private static readonly IPen CrosshairPen = new Pen(new ImmutableSolidColorBrush(Color.FromRgb(0x4A, 0x50, 0x5C)), 1);
    private static readonly IPen LastPricePen =
        new Pen(new ImmutableSolidColorBrush(Color.FromRgb(0xF2, 0xC3, 0x4B)), 1, new DashStyle([4, 4], 0));
    private static readonly IPen UpPen = new Pen(UpBrush, 1);
    private static readonly IPen DownPen = new Pen(DownBrush, 1);

    /// <summary>The R=0 anchor line - amber dashed, set apart from the green/red wick pens--
    /// it marks a level, not two bar outcomes like the wick pens.</summary>
    private static readonly ImmutableSolidColorBrush BreakEvenBrush =
        new(Color.FromRgb(0xC8, 0xB3, 0x3E));
    private static readonly IPen BreakEvenPen =
        new Pen(BreakEvenBrush, 1, new DashStyle([4, 3], 0));
    /// <summary>The contrasting stroke around a marker's outline - a faint version of the
    /// panel's own background color, so the rim reads against either candle color instead
    /// of blending into a red/green outline.</summary>
    private static readonly IPen MarkerOutlinePen = new Pen(new ImmutableSolidColorBrush(Color.FromRgb(0x1A, 0x1D, 0x24)), 1);
    private static readonly IPen WinLegPen = new Pen(new ImmutableSolidColorBrush(Color.FromRgb(0x14, 0xD5, 0x9A)), 1.25);
    private static readonly IPen LossLegPen = new Pen(new ImmutableSolidColorBrush(Color.FromRgb(0xF4, 0x43, 0x36)), 1.25);
    private static readonly IPen MarginGuidePen =
        new Pen(new ImmutableSolidColorBrush(Color.FromArgb(0x99, 0x6E, 0x75, 0x85)), 1, new DashStyle([3, 5], 0));
    private static readonly ImmutableSolidColorBrush AxisLabelBrush =
        new(Color.FromRgb(0x8B, 0x90, 0x9A));
    private static readonly IPen AxisBorderPen =
        new Pen(new ImmutableSolidColorBrush(Color.FromRgb(0x2A, 0x2F, 0x39)), 1);
    private static readonly Cursor ResizeCursor = new(StandardCursorType.SizeWestEast);
    /// <summary>
    /// Looked up once, when the type is initialized; FindSystemTimeZoneById throws if the id is not
    /// found on the machine, and that would surface as a type-initialization failure.
    /// </summary>
    private static readonly TimeZoneInfo TradeDayZone = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");

    private int _offset;
    private bool _fitted;
    private bool _moved;
    /// <summary>The oldest start an OnNeedsOlder request was asked for: re-asking the
    /// same list (while its PrependBars is still in flight, or after a misbehaving
    /// server returned nothing new) would otherwise loop the same fetch.</summary>
    private DateTimeOffset? _olderAskedFor;
    private Point? _pointer;
    /// <summary>
    /// While a press-drag is in progress, GetAlertCursor returns null, so hovering an alert does
    /// not switch the cursor mid-drag.
    /// </summary>
    private Point? _dragStart;
    private int _dragStartOffset;
    /// <summary>
    /// The plot rectangle; HitAlert uses its horizontal extent to limit line hits away from the
    /// label.
    /// </summary>
    private Rect _plot;
    private double? _handleX;
    private bool _handleHovered;
    /// <summary>
    /// Set while the right margin is being dragged; like _dragStart, it stops alert hover cursors.
    /// </summary>
    private double? _marginDragStartX;
    private double _marginDragStartValue;
    private string? _fillTip;

    #region Line-family bar styles (line, area, baseline)

    /// <summary>
    /// Default spacing used instead of DefaultBarSpacing when the bar style is price-based.
    /// </summary>
    private const double PriceBasedDefaultBarSpacing = 12;

    private static readonly ImmutableSolidColorBrush LineBrush =
        new(Color.FromRgb(0x14, 0xD5, 0x9A));
    private static readonly IPen LinePen = new Pen(LineBrush, 1.5, null, PenLineCap.Round, PenLineJoin.Round);

    private static readonly ImmutableSolidColorBrush AreaBrush =
        new(Color.FromArgb(0x26, 0x14, 0xD5, 0x9A));

    private static readonly ImmutableSolidColorBrush BaselineUpFill =
        new(Color.FromArgb(0x22, 0x14, 0xD5, 0x9A));
    private static readonly ImmutableSolidColorBrush BaselineDownFill =
        new(Color.FromArgb(0x22, 0xF4, 0x43, 0x36));
    private static readonly IPen BaselineUpPen = new Pen(UpBrush, 1.5, null, PenLineCap.Round, PenLineJoin.Round);
    private static readonly IPen BaselineDownPen = new Pen(DownBrush, 1.5, null, PenLineCap.Round, PenLineJoin.Round);
    private static readonly IPen BaselinePen =
        new Pen(new ImmutableSolidColorBrush(Color.FromRgb(0x3D, 0x42, 0x4F)), 1,
            new DashStyle([4, 4], 0));

    #endregion

    #region High-low bars and Kagi

    private static readonly ImmutableSolidColorBrush HighLowBrush =
        new(Color.FromRgb(0xD9, 0xDE, 0xE7));

    private static readonly IPen KagiThickPen =
        new Pen(new ImmutableSolidColorBrush(Color.FromRgb(0x14, 0xD5, 0x9A)),
            3, null, PenLineCap.Square);
    private static readonly IPen KagiThinPen =
        new Pen(new ImmutableSolidColorBrush(Color.FromRgb(0xF4, 0x43, 0x36)),
            3, null, PenLineCap.Square);

    #endregion

    #region Range and P&F columns

    private static readonly ImmutableSolidColorBrush UpColumnBrush =
        new(Color.FromRgb(0x14, 0xD5, 0x9A));
    private static readonly ImmutableSolidColorBrush DownColumnBrush =
        new(Color.FromRgb(0xF4, 0x43, 0x36));

    #endregion

    /// <summary>
    /// The series each Kagi bar was built against - checked on every draw to detect a fresh
    /// list (the control rebuilds whenever its DataContext grows) vs. the same one the
    /// transform step already ran on.
    /// </summary>
    private IReadOnlyList<BarDto>? _kagiFor;

    #region Crosshair

    /// <summary>
    /// Toggles the control's internal TradingView-style crosshair for charts that don't
    /// own their own (the indicator builder's editor, etc.). A chart that owns one leaves
    /// this off.
    /// </summary>
    public static readonly StyledProperty<bool> IsCrosshairModeProperty =
        AvaloniaProperty.Register<CandlestickChart, bool>(nameof(IsCrosshairMode));

    private static readonly IPen CrosshairModePen =
        new Pen(new ImmutableSolidColorBrush(Color.FromRgb(0x9A, 0xA0, 0xAC)), 1,
            new DashStyle([6, 4], 0));
    private static readonly ImmutableSolidColorBrush CrosshairLabelBrush =
        new(Color.FromRgb(0x3D, 0x42, 0x4F));

    #endregion

    #region Bar ruler

    private static readonly ImmutableSolidColorBrush RulerUpFill =
        new(Color.FromArgb(0x55, 0x14, 0xD5, 0x9A));
    private static readonly ImmutableSolidColorBrush RulerDownFill =
        new(Color.FromArgb(0x55, 0xF4, 0x43, 0x36));
    private static readonly ImmutableSolidColorBrush RulerUpBrush =
        new(Color.FromRgb(0x14, 0xD5, 0x9A));
    private static readonly ImmutableSolidColorBrush RulerDownBrush =
        new(Color.FromRgb(0xF4, 0x43, 0x36));
    private static readonly IPen RulerUpPen =
        new Pen(new ImmutableSolidColorBrush(Color.FromRgb(0x14, 0xD5, 0x9A)), 1);
    private static readonly IPen RulerDownPen =
        new Pen(new ImmutableSolidColorBrush(Color.FromRgb(0xF4, 0x43, 0x36)), 1);

    #endregion

    private static readonly Cursor CrossCursor = new(StandardCursorType.Cross);

    /// <summary>
    /// Ruler endpoints in chart coordinates, with the screen point where the ruler press began.
    /// </summary>
    private ChartDrawingPointDto? _rulerFrom;
    private ChartDrawingPointDto? _rulerTo;
    private Point? _rulerPressAt;

    public static readonly StyledProperty<IReadOnlyList<ChartDrawingDto>?> DrawingsProperty =
        AvaloniaProperty.Register<CandlestickChart, IReadOnlyList<ChartDrawingDto>?>(
            nameof(Drawings));

    public static readonly StyledProperty<bool> IsDrawingModeProperty =
        AvaloniaProperty.Register<CandlestickChart, bool>(nameof(IsDrawingMode));

    public static readonly StyledProperty<ChartDrawingKind?> DrawingToolProperty =
        AvaloniaProperty.Register<CandlestickChart, ChartDrawingKind?>(nameof(DrawingTool));

    /// <summary>
    /// Two-way by default, so a selection made on the chart flows back to the bound source.
    /// </summary>
    public static readonly StyledProperty<string?> SelectedDrawingIdProperty =
        AvaloniaProperty.Register<CandlestickChart, string?>(
            nameof(SelectedDrawingId), defaultBindingMode: BindingMode.TwoWay);

    public static readonly StyledProperty<bool> DrawingsLockedProperty =
        AvaloniaProperty.Register<CandlestickChart, bool>(nameof(DrawingsLocked));

    public static readonly StyledProperty<bool> DrawingsHiddenProperty =
        AvaloniaProperty.Register<CandlestickChart, bool>(nameof(DrawingsHidden));

    public static readonly StyledProperty<bool> DrawingMagnetProperty =
        AvaloniaProperty.Register<CandlestickChart, bool>(nameof(DrawingMagnet));

    public static readonly StyledProperty<ChartDrawingStyleDto> NewDrawingStyleProperty =
        AvaloniaProperty.Register<CandlestickChart, ChartDrawingStyleDto>(
            nameof(NewDrawingStyle), new ChartDrawingStyleDto());

    private const double AnchorRadius = 4;
    private const double ArrowHeadSize = 10;
    private const double TextMaxWidth = 320;

    private static readonly ImmutableSolidColorBrush MeasureUpFill =
        new(Color.FromArgb(0x40, 0x14, 0xD5, 0x9A));
    private static readonly ImmutableSolidColorBrush MeasureDownFill =
        new(Color.FromArgb(0x40, 0xF4, 0x43, 0x36));
    private static readonly Cursor MoveCursor = new(StandardCursorType.SizeAll);

    private double _rightEdge;
    private Point? _newPressAt;
    /// <summary>
    /// Points gathered for a freehand stroke while it is being drawn.
    /// </summary>
    private List<(double x, double y)>? _stroke;
    private DrawingEdit? _edit;

    public static readonly StyledProperty<IReadOnlyList<ChartEconomicEventDto>?>
        EconomicEventsProperty =
            AvaloniaProperty.Register<CandlestickChart, IReadOnlyList<ChartEconomicEventDto>?>(
                nameof(EconomicEvents));

    private static readonly IPen EconomicEventPen =
        new Pen(new ImmutableSolidColorBrush(Color.FromArgb(0x66, 0x14, 0xD5, 0x9A)), 1,
            new DashStyle([3, 5], 0));
    private static readonly IPen UncertainEconomicEventPen =
        new Pen(new ImmutableSolidColorBrush(Color.FromArgb(0x66, 0x7F, 0xA7, 0xD6)), 1,
            new DashStyle([3, 5], 0));

    private string? _economicEventTip;

    /// <summary>
    /// What each bar is drawn as - candlesticks, OHLC bars, or a close line (line, area,
    /// baseline).
    /// </summary>
    public static readonly StyledProperty<ChartBarStyle> BarStyleProperty =
        AvaloniaProperty.Register<CandlestickChart, ChartBarStyle>(nameof(BarStyle));

    public static readonly StyledProperty<ChartFootprint> FootprintProperty =
        AvaloniaProperty.Register<CandlestickChart, ChartFootprint>(nameof(Footprint));

    public static readonly StyledProperty<int> FootprintVersionProperty =
        AvaloniaProperty.Register<CandlestickChart, int>(nameof(FootprintVersion));

    public static readonly StyledProperty<double> FootprintImbalanceRatioProperty =
        AvaloniaProperty.Register<CandlestickChart, double>(nameof(FootprintImbalanceRatio));

    /// <summary>
    /// Footprint bars need far wider columns than candles, so their spacing range and default are
    /// much larger.
    /// </summary>
    private const double FootprintMaxBarSpacing = 320;
    private const double FootprintDefaultBarSpacing = 96;
    private const double FootprintMinColumnWidth = 14;
    private const double FootprintTextSize = 10;
    private const double FootprintTextRowHeight = 13;
    private const double FootprintShadeRowHeight = 3;
    private const double FootprintCellPadding = 3;
    /// <summary>
    /// Share of the plot width given to the volume profile.
    /// </summary>
    private const double VolumeProfileWidthFraction = 0.16;

    private static readonly Color CellColor = Color.FromRgb(0x3D, 0x42, 0x4F);
    private static readonly Color BidImbalanceColor = Color.FromRgb(0xF4, 0x43, 0x36);
    private static readonly Color AskImbalanceColor = Color.FromRgb(0x14, 0xD5, 0x9A);
    private static readonly ImmutableSolidColorBrush FootprintUpBrush =
        new(Color.FromRgb(0x14, 0xD5, 0x9A));
    private static readonly IPen FootprintUpPen = new Pen(FootprintUpBrush, 1);
    private static readonly IPen PocPen =
        new Pen(new ImmutableSolidColorBrush(Color.FromRgb(0xF2, 0xC3, 0x4B)), 1);
    private static readonly ImmutableSolidColorBrush ProfileBrush =
        new(Color.FromArgb(0x40, 0x8B, 0x90, 0x9A));
    private static readonly ImmutableSolidColorBrush ProfilePocBrush =
        new(Color.FromArgb(0x80, 0xF2, 0xC3, 0x4B));
    private static readonly IPen PartialPen =
        new Pen(new ImmutableSolidColorBrush(Color.FromRgb(0x8B, 0x90, 0x9A)), 1, new DashStyle([2, 3], 0));
    private static readonly ImmutableSolidColorBrush LoadingBrush =
        new(Color.FromRgb(0x8B, 0x90, 0x9A));
    private static readonly IPen UnavailablePen =
        new Pen(new ImmutableSolidColorBrush(Color.FromArgb(0x66, 0x8B, 0x90, 0x9A)), 1, new DashStyle([3, 5], 0));
    /// <summary>
    /// Five steps of opacity, i / 5.0 for i from 1 to 5, giving 0.2, 0.4, 0.6, 0.8 and 1.0; the bid
    /// and ask arrays below use the same steps with their own colors.
    /// </summary>
    private static readonly IBrush[] CellBrushes =
        [.. Enumerable.Range(1, 5).Select(i => (IBrush)new ImmutableSolidColorBrush(CellColor, i / 5.0))];
    private static readonly IBrush[] BidImbalanceBrushes =
        [.. Enumerable.Range(1, 5).Select(i => (IBrush)new ImmutableSolidColorBrush(BidImbalanceColor, i / 5.0))];
    private static readonly IBrush[] AskImbalanceBrushes =
        [.. Enumerable.Range(1, 5).Select(i => (IBrush)new ImmutableSolidColorBrush(AskImbalanceColor, i / 5.0))];

    /// <summary>
    /// The visible range last reported to OnVisibleRangeChanged - only re-reported when
    /// it actually changes (a pan/zoom), so the host isn't churned with the same range.
    /// </summary>
    private (DateTimeOffset From, DateTimeOffset To)? _visibleRaised;
    private const double LegendIconSize = 14;
    private const double LegendIconGap = 4;
    private static readonly ImmutableSolidColorBrush DimBrush =
        new(Color.FromArgb(0x15, 0x14, 0xD5, 0x9a));
    private static readonly ImmutableSolidColorBrush ErrorBrush =
        new(Color.FromArgb(0x15, 0xF4, 0x43, 0x36));
    private static readonly ImmutableSolidColorBrush LegendHoverBrush =
        new(Color.FromArgb(0x20, 0xc9, 0xd2, 0xe2));
    private static readonly IPen PaneSeparatorPen =
        new Pen(new ImmutableSolidColorBrush(Color.FromRgb(0x2a, 0x2e, 0x3a)), 1);
    private static readonly Cursor HandCursor = new(StandardCursorType.Hand);
    private string? _hoveredLegend;

    /// <summary>
    /// A trigger-time marker - a labeled up-pointing triangle at the bar that would start
    /// evaluation. A null MarkerTime stops rendering the marker altogether.
    /// </summary>
    public static readonly StyledProperty<DateTimeOffset?> MarkerTimeProperty =
        AvaloniaProperty.Register<CandlestickChart, DateTimeOffset?>(nameof(MarkerTime));

    /// <summary>
    /// Default text shown beside the trigger marker when no label is bound.
    /// </summary>
    public static readonly StyledProperty<string?> MarkerLabelProperty =
        AvaloniaProperty.Register<CandlestickChart, string?>(nameof(MarkerLabel), "⏰ Trigger");

    private static readonly ImmutableSolidColorBrush MarkerBrush =
        new(Color.FromRgb(0x14, 0xD5, 0x9A));
    private static readonly IPen MarkerPen = new Pen(MarkerBrush, 1);

    public static readonly StyledProperty<IReadOnlyList<ChartOrderLineDto>?> OrderLinesProperty =
        AvaloniaProperty.Register<CandlestickChart, IReadOnlyList<ChartOrderLineDto>?>(nameof(OrderLines));

    /// <summary>
    /// Price increment for order lines, 0.01 unless the host sets another.
    /// </summary>
    public static readonly StyledProperty<double> OrderTickSizeProperty =
        AvaloniaProperty.Register<CandlestickChart, double>(nameof(OrderTickSize), 0.01);

    /// <summary>
    /// The same 4-pixel grab tolerance as alert lines, applied to order lines.
    /// </summary>
    private const double OrderHitHeight = 4;

    private static readonly ImmutableSolidColorBrush BuyOrderBrush =
        new(Color.FromRgb(0x14, 0xD5, 0x9A));
    private static readonly ImmutableSolidColorBrush SellOrderBrush =
        new(Color.FromRgb(0xF7, 0x4D, 0x5F));
    private static readonly IPen BuyOrderPen =
        new Pen(BuyOrderBrush, 1, new DashStyle([6, 4], 0));
    private static readonly IPen SellOrderPen =
        new Pen(SellOrderBrush, 1, new DashStyle([6, 4], 0));
    /// <summary>
    /// Stop/trigger orders: dotted instead of dashed, so a resting order reads distinct
    /// from an active one.
    /// </summary>
    private static readonly IPen BuyStopPen =
        new Pen(BuyOrderBrush, 1, new DashStyle([2, 4], 0));
    private static readonly IPen SellStopPen =
        new Pen(SellOrderBrush, 1, new DashStyle([2, 4], 0));

    /// <summary>
    /// Pending (not-yet-filled) order lines - dash-dot instead of the active order's plain
    /// dash, so a placed-but-unworked order reads distinct from an actually-working order.
    /// </summary>
    private static readonly IPen BuyPendingPen =
        new Pen(BuyOrderBrush, 1, new DashStyle([4, 3, 1, 3], 0));
    private static readonly IPen SellPendingPen =
        new Pen(SellOrderBrush, 1, new DashStyle([4, 3, 1, 3], 0));

    /// <summary>
    /// The id being dragged, and its price while the drag is in flight - the line follows
    /// the pointer until it's released.
    /// </summary>
    private string? _draggedOrder;
    /// <summary>
    /// The dragged order's price while its drag is in flight.
    /// </summary>
    private double _draggedOrderPrice;
    private string? _orderTip;

    /// <summary>
    /// The session's prior trade date's close - a thin dashed last-price line with its
    /// own $ price tag on the axis, distinct from LastPrice's.
    /// </summary>
    public static readonly StyledProperty<double?> PreviousCloseProperty =
        AvaloniaProperty.Register<CandlestickChart, double?>(nameof(PreviousClose));

    private static readonly ImmutableSolidColorBrush PreviousCloseBrush = new(Color.FromRgb(0x3D, 0x42, 0x4F));
    private static readonly IPen PreviousClosePen = new Pen(PreviousCloseBrush, 1);

    /// <summary>
    /// Column sizing for profile bars: default spacing, the narrowest usable column, and the pixel
    /// height of one price row.
    /// </summary>
    private const double ProfileDefaultBarSpacing = 48;
    private const double ProfileMinColumnWidth = 8;
    private const double ProfileRowHeight = 2;

    private static readonly IBrush ProfileBuyBrush = new SolidColorBrush(Color.FromRgb(0x14, 0xD5, 0x9A));
    private static readonly IBrush ProfileSellBrush = new SolidColorBrush(Color.FromRgb(0xF4, 0x43, 0x36));
    private static readonly IBrush ProfileBalancedBrush = new SolidColorBrush(Color.FromRgb(0x98, 0x9B, 0x9B));
    private static readonly IPen ProfileCandlePen = new Pen(new SolidColorBrush(Color.FromRgb(0x52, 0x4C, 0x9F)), 1);
    private static readonly IBrush ProfileDownBrush = new SolidColorBrush(Color.FromRgb(0x20, 0x27, 0x33));
    private static readonly IPen ProfilePocPen = new Pen(new ImmutableSolidColorBrush(Color.FromRgb(0xF2, 0xC3, 0x4B)), 1);
    private static readonly IPen ProfileValueAreaHighPen = new Pen(new SolidColorBrush(Color.FromRgb(0xF7, 0x24, 0x2A)));
    private static readonly IPen ProfileValueAreaLowPen = new Pen(new SolidColorBrush(Color.FromRgb(0x11, 0x89, 0xFF)));

    public Point? MenuPoint { get; private set; }

    /// <summary>
    /// The pointer's last position mapped through GetPriceAt; null when no pointer position is
    /// known or it lies outside the price pane.
    /// </summary>
    public double? PointerPrice
        => _pointer is { } pointer ? GetPriceAt(pointer) : null;

    /// <summary>
    /// Maps a point to a price using the pane kept from the last draw. It returns null before any
    /// draw, left or right of the pane, or outside its vertical span. Otherwise it rounds the
    /// pane's value to the stored decimals; with 2 decimals, 101.2371 becomes 101.24. Math.Round
    /// without a mode rounds exact midpoints to even.
    /// </summary>
    public double? GetPriceAt(Point position)
    {
        if (_pricePane is not { } pane
            || position.X < pane.Rect.Left
            || position.X > pane.Rect.Right
            || !pane.Contains(position.Y))
            return null;

        return Math.Round(pane.Value(position.Y), _priceDecimals);
    }

    /// <summary>
    /// Resolves the hit id against the current Alerts; if the list was replaced since the last draw
    /// and the id is gone, this returns null.
    /// </summary>
    public PriceAlertDto? GetAlertAt(Point position)
    {
        var id = HitAlert(position);
        if (id is null)
            return null;

        return Alerts?.FirstOrDefault(x => x.Id == id);
    }

    /// <summary>
    /// Close boxes are checked in draw order and the first one containing the point wins.
    /// </summary>
    private string? HitAlertClose(Point position)
    {
        foreach (var (rect, id) in _alertCloseButtons)
        {
            if (rect.Contains(position))
                return id;
        }

        return null;
    }

    /// <summary>
    /// A close box is checked before lines, so pressing the ✕ is never read as grabbing the line
    /// under it.
    /// </summary>
    private string? HitAlert(Point position)
    {
        var close = HitAlertClose(position);
        if (close is not null)
            return close;

        // Walks from the last drawn line back to the first, so where lines overlap, the one
        // painted on top wins; live and dragged alerts are drawn after fired ones, so they are the
        // ones picked.
        for (var i = _alertLines.Count - 1; i >= 0; i--)
        {
            var (y, label, id) = _alertLines[i];
            // A line counts as hit if the point is inside its label, or within AlertHitHeight of
            // the line and between the plot's left and right edges.
            if (label.Contains(position)
                || (Math.Abs(position.Y - y) <= AlertHitHeight
                    && position.X >= _plot.X && position.X <= _plot.Right))
                return id;
        }

        return null;
    }

    /// <summary>
    /// Runs during each draw. It stores the pane and decimals that GetPriceAt and DragAlert read,
    /// then rebuilds the hit lists from scratch.
    /// </summary>
    private void DrawAlerts(DrawingContext context, ChartPane price, int decimals)
    {
        _pricePane = price;
        _priceDecimals = decimals;
        // Cleared before the empty check, so removing every alert also removes every clickable
        // area.
        _alertLines.Clear();
        _alertCloseButtons.Clear();

        if (Alerts is not { Count: > 0 } alerts)
            return;

        var rect = price.Rect;
        // Fired alerts go first so the live ones (and the one being dragged) draw over them.
        foreach (var alert in alerts.OrderBy(x => !x.IsTriggered || x.Id == _draggedAlert))
        {
            var dragging = alert.Id == _draggedAlert;
            // A dragged alert is drawn at the pointer's price, not its stored one, until the drag
            // ends.
            var alertPrice = dragging ? _draggedAlertPrice : alert.Price;
            // Snapping to a whole pixel plus 0.5 centers the 1-pixel line on a pixel row; a price
            // mapping to 120.3 draws at 120.5.
            var y = Math.Round(price.Y(alertPrice)) + 0.5;
            // An alert off the visible pane is neither drawn nor added to the hit lists, so it
            // cannot be clicked or dragged.
            if (y < rect.Top || y > rect.Bottom)
                continue;

            // A fired alert that is being dragged is drawn in live colors.
            var triggered = alert.IsTriggered && !dragging;
            var brush = triggered ? TriggeredAlertBrush : AlertBrush;
            context.DrawLine(triggered ? TriggeredAlertPen : AlertPen,
                new Point(rect.X, y), new Point(rect.Right, y));

            // Any condition other than CrossingUp is shown with the down arrow.
            var arrow = alert.Condition == PriceAlertCondition.CrossingUp ? "▲" : "▼";
            var caption = triggered ? $"Alert {arrow} fired" : $"Alert {arrow}";
            if (!string.IsNullOrWhiteSpace(alert.Note))
                caption = $"{caption} · {alert.Note.Trim()}";

            var label = Text(caption, 11, Background);
            var closeText = Text("✕", 11, LabelBrush);
            var height = label.Height + 4;
            // Width is the text plus padding, capped at the larger of MaxBarSpacing and half the
            // pane width. For a 600-pixel pane and a 380-pixel caption, that gives min(390,
            // max(40, 300)) = 300, and the clip below cuts the overflowing text.
            var labelWidth = Math.Min(label.Width + 10, Math.Max(MaxBarSpacing, rect.Width / 2));
            var labelRect = new Rect(rect.X + 4, y - height / 2, labelWidth, height);
            // The close box is a square as tall as the label, placed flush against its right edge.
            var closeRect = new Rect(labelRect.Right, labelRect.Y, height, height);

            context.DrawRectangle(brush, null, labelRect);
            using (context.PushClip(labelRect.Deflate(new Thickness(5, 0))))
                context.DrawText(label, new Point(labelRect.X + 5, y - label.Height / 2));

            context.DrawRectangle(triggered ? GridPen.Brush : AlertCloseBrush, null, closeRect);
            context.DrawText(closeText,
                new Point(closeRect.X + (height - closeText.Width) / 2, y - closeText.Height / 2));

            // Recorded in draw order; HitAlert and HitAlertClose depend on this order to pick the
            // topmost line.
            _alertLines.Add((y, labelRect, alert.Id));
            _alertCloseButtons.Add((closeRect, alert.Id));

            // "N" format with the alert's decimals in the current culture, so 1234.5 with 2
            // decimals reads 1,234.50 under en-US.
            var axisLabel = Text(alertPrice.ToString("N" + decimals, CultureInfo.CurrentCulture), 11,
                triggered ? LabelBrush : Background);
            // The tag sits just right of the pane, in the price axis strip of width
            // _priceAxisWidth.
            context.DrawRectangle(brush, null,
                new Rect(rect.Right, y - axisLabel.Height / 2 - 2, _priceAxisWidth, axisLabel.Height + 4));
            context.DrawText(axisLabel, new Point(AxisLabelX(rect), y - axisLabel.Height / 2));
        }
    }

    /// <summary>
    /// Draws the line that follows the pointer while placement is armed. It needs a pane stored by
    /// an earlier DrawAlerts, and lastClose decides whether the hint shows the up or the down
    /// arrow.
    /// </summary>
    private void DrawAlertPreview(DrawingContext context, double lastClose)
    {
        if (!IsPlacingAlert
            || _pointer is not { } pointer
            || _pricePane is not { } pane
            || GetPriceAt(pointer) is not { } price)
            return;

        var rect = pane.Rect;
        var y = Math.Round(pane.Y(price)) + 0.5;
        if (y < rect.Top || y > rect.Bottom)
            return;

        context.DrawLine(AlertPreviewPen, new Point(rect.X, y), new Point(rect.Right, y));

        var arrow = PriceAlertHelpers.GetCondition(price, lastClose) == PriceAlertCondition.CrossingUp ? "▲" : "▼";
        var hint = Text($"Alert {arrow} · click to place", 11, AlertBrush);
        // The hint goes at the pane's right end, just above the line, so it does not cover the
        // axis tag.
        context.DrawText(hint, new Point(rect.Right - hint.Width - 6, y - hint.Height - 2));

        var axisLabel = Text(price.ToString("N" + _priceDecimals, CultureInfo.CurrentCulture), 11, Background);
        context.DrawRectangle(AlertBrush, null,
            new Rect(rect.Right, y - axisLabel.Height / 2 - 2, _priceAxisWidth, axisLabel.Height + 4));
        context.DrawText(axisLabel, new Point(AxisLabelX(rect), y - axisLabel.Height / 2));
    }

    /// <summary>
    /// Consumes every left press while placement is armed, even when no alert results. A point
    /// outside the pane, or a price of zero or less, raises nothing. IsPlacingAlert is left set
    /// here.
    /// </summary>
    private bool OnAlertPlacementPressed(PointerPressedEventArgs e, Point position)
    {
        if (!IsPlacingAlert || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            return false;

        e.Handled = true;
        Focus();
        if (GetPriceAt(position) is { } price && price > 0)
            AlertPlaced?.Invoke(price);
        return true;
    }

    /// <summary>
    /// A close-box press raises AlertRemoved at once; any other hit starts a drag seeded with the
    /// alert's stored price.
    /// </summary>
    private bool OnAlertPressed(PointerPressedEventArgs e, Point position)
    {
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            return false;

        var closeId = HitAlertClose(position);
        if (closeId is not null)
        {
            AlertRemoved?.Invoke(closeId);
            return true;
        }

        var id = HitAlert(position);
        // The id must still resolve in the current Alerts; otherwise the press falls through to
        // other handlers.
        if (id is null || Alerts?.FirstOrDefault(x => x.Id == id) is not { } alert)
            return false;

        _draggedAlert = id;
        _draggedAlertPrice = alert.Price;
        // Capturing the pointer keeps move and release events coming to the chart even when the
        // pointer leaves its bounds mid-drag.
        e.Pointer.Capture(this);
        InvalidateVisual();
        return true;
    }

    /// <summary>
    /// Clamps the pointer to the pane so a drag past the top or bottom stops at the edge price. It
    /// rounds to the stored decimals, and a result of zero or less is ignored, which keeps the
    /// previous price.
    /// </summary>
    private void DragAlert(Point position)
    {
        if (_pricePane is not { } pane)
            return;

        var y = Math.Clamp(position.Y, pane.Rect.Top, pane.Rect.Bottom);
        var price = Math.Round(pane.Value(y), _priceDecimals);
        if (price > 0)
            _draggedAlertPrice = price;
    }

    /// <summary>
    /// Ends a drag. It clears the dragged id before raising AlertMoved, and raises it only if the
    /// alert still exists and the price differs exactly from the stored one. Until the host updates
    /// Alerts, the next draw shows the line at its stored price again.
    /// </summary>
    private void OnAlertReleased()
    {
        var id = _draggedAlert;
        if (id is null)
            return;

        _draggedAlert = null;
        var alert = Alerts?.FirstOrDefault(x => x.Id == id);
        if (alert is not null && alert.Price != _draggedAlertPrice)
            AlertMoved?.Invoke(id, _draggedAlertPrice);
    }

    /// <summary>
    /// Checks in order: an active drag, armed placement (cross only over the pane), then no cursor
    /// during a pan or margin drag, then a hand over a close box and a vertical-move cursor over a
    /// line.
    /// </summary>
    private Cursor? GetAlertCursor(Point? position)
    {
        if (_draggedAlert is not null)
            return MoveVerticalCursor;

        if (IsPlacingAlert)
            return position is { } placeAt && GetPriceAt(placeAt).HasValue ? PlaceCursor : null;

        if (position is not { } point || _dragStart.HasValue || _marginDragStartX.HasValue)
            return null;

        if (HitAlertClose(point) is not null)
            return HandCursor;

        return HitAlert(point) is null ? null : MoveVerticalCursor;
    }

    public double? LastPrice
    {
        get => GetValue(LastPriceProperty);
        set => SetValue(LastPriceProperty, value);
    }

    public double? BoxSize
    {
        get => GetValue(BoxSizeProperty);
        set => SetValue(BoxSizeProperty, value);
    }

    /// <summary>
    /// Price-based styles build bars from price movement rather than time.
    /// </summary>
    private bool IsPriceBased
        => ChartBarStyleHelpers.IsPriceBased(BarStyle);

    /// <summary>
    /// Price-based styles get no fitted slot times, since their bars are not tied to fixed time
    /// slots.
    /// </summary>
    private IReadOnlyList<DateTimeOffset>? SlotTimes
        => IsPriceBased ? null : FitSlotTimes;

    /// <summary>
    /// The five styles drawn with candle bodies and wicks.
    /// </summary>
    private bool DrawsCandles
        => BarStyle is ChartBarStyle.Candles
            or ChartBarStyle.HollowCandles
            or ChartBarStyle.HeikinAshi
            or ChartBarStyle.Renko
            or ChartBarStyle.VolumeCandles;

    /// <summary>
    /// The six styles that plot a line or area from bar prices instead of full bars.
    /// </summary>
    private bool ShowsCloseOnly
        => BarStyle is ChartBarStyle.Line
            or ChartBarStyle.LineWithMarkers
            or ChartBarStyle.StepLine
            or ChartBarStyle.Area
            or ChartBarStyle.HlcArea
            or ChartBarStyle.Baseline;
}
