/*
 * Paints a treemap heat map. HeatmapHelpers.Layout gives each tile a rectangle, grouped by sector,
 * and each tile is coloured by its percent change and labelled with a ticker and percent sized to
 * fit. The layout is cached against the tile list instance and the control size, and is rebuilt
 * lazily in Render. Hit-testing and the selection outline reuse the cached layout and pair tiles
 * with rectangles by index. Pointer handlers track hover for a details popup, start a drag once a
 * press on a tile moves past the drag threshold, and run TileCommand on a release that did not
 * become a drag. HeatmapTile holds one stock's quote state and derives its change, market cap and
 * layout weight from it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CYRINO.App.Helpers;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Helpers;
using System.Windows.Input;
using CYRINO.Contracts.Dtos.Heatmap;

namespace CYRINO.App.Widgets.Heatmap;

public class HeatmapMap : Control
{
    public static readonly StyledProperty<IReadOnlyList<HeatmapTile>?> TilesProperty =
        AvaloniaProperty.Register<HeatmapMap, IReadOnlyList<HeatmapTile>?>(nameof(Tiles));

    /// <summary>
    /// Nothing in the control reads this value. Because it is listed in AffectsRender, bumping it
    /// forces a repaint when tile prices change inside the same list instance.
    /// </summary>
    public static readonly StyledProperty<int> RevisionProperty =
        AvaloniaProperty.Register<HeatmapMap, int>(nameof(Revision));

    public static readonly StyledProperty<HeatmapTile?> SelectedProperty =
        AvaloniaProperty.Register<HeatmapMap, HeatmapTile?>(nameof(Selected));

    public static readonly StyledProperty<ICommand?> TileCommandProperty =
        AvaloniaProperty.Register<HeatmapMap, ICommand?>(nameof(TileCommand));

    /// <summary>
    /// Height of each sector's name band. It is handed to the layout and also used when painting
    /// the band.
    /// </summary>
    private const double HeaderHeight = 15;
    private const double MinSymbolSize = 8;
    /// <summary>
    /// Besides capping the ticker font size, this value sets the number of colour steps per
    /// direction in GetChangeBrush.
    /// </summary>
    private const double MaxSymbolSize = 30;
    private static readonly ImmutableSolidColorBrush Background = new(Color.Parse("#15181D"));
    private static readonly ImmutableSolidColorBrush NoQuoteBrush = new(Color.Parse("#2A2E39"));
    private static readonly ImmutableSolidColorBrush TextBrush = new(Color.Parse("#F2F4F7"));
    private static readonly ImmutableSolidColorBrush DimTextBrush = new(Color.Parse("#C8CDD6"));
    private static readonly ImmutableSolidColorBrush HeaderTextBrush = new(Color.Parse("#A9B1BE"));
    private static readonly ImmutableSolidColorBrush PopupBrush = new(Color.Parse("#EE1E222A"));
    private static readonly IPen PopupPen = new ImmutablePen(new ImmutableSolidColorBrush(Color.Parse("#3A4150")));
    private static readonly IPen SectorPen = new ImmutablePen(Background, 2);
    private static readonly IPen HoverPen = new ImmutablePen(new ImmutableSolidColorBrush(Color.Parse("#F2F4F7")), 1.5);
    private static readonly IPen SelectedPen = new ImmutablePen(new ImmutableSolidColorBrush(Color.Parse("#4C8DFF")), 2);
    /// <summary>
    /// Stop 0 is the same grey in both ramps, so a change near zero gets the same colour from
    /// either side.
    /// </summary>
    private static readonly Color[] DownStops =
    {
        Color.Parse("#414554"),
        Color.Parse("#8B444E"),
        Color.Parse("#BF4045"),
        Color.Parse("#F63538")
    };
    private static readonly Color[] UpStops =
    {
        Color.Parse("#414554"),
        Color.Parse("#35764E"),
        Color.Parse("#2F9E4F"),
        Color.Parse("#30CC5A")
    };
    /// <summary>
    /// Static and shared by every instance. It is keyed by the rounded colour step, so each
    /// distinct step creates its brush once.
    /// </summary>
    private static readonly Dictionary<int, IBrush> ChangeBrushes = new();
    private static readonly Typeface BoldFace =
        new(Typeface.Default.FontFamily, FontStyle.Normal, FontWeight.SemiBold);

    /// <summary>
    /// Per-instance cache of laid-out text. Brushes are part of the key by reference, which works
    /// because every brush passed in is static or cached. GetLayout clears it once it passes 4000
    /// entries.
    /// </summary>
    private readonly Dictionary<(string Text, double Size, bool Bold, IBrush Brush), FormattedText> _texts = new();
    /// <summary>
    /// _layout.Tiles[i] is the rectangle for _laidOut[i]. The two are only ever replaced together.
    /// </summary>
    private HeatmapLayoutDto? _layout;
    private IReadOnlyList<HeatmapTile> _laidOut = Array.Empty<HeatmapTile>();
    private Size _layoutSize;
    /// <summary>
    /// Last pointer position over the control, or null after the pointer leaves. Both hover and the
    /// popup depend on it.
    /// </summary>
    private Point? _pointer;
    /// <summary>
    /// The press event is kept because starting a drag later needs the event that began it.
    /// </summary>
    private PointerPressedEventArgs? _press;
    private Point _pressPoint;
    private HeatmapTile? _pressed;

    static HeatmapMap()
    {
        // TileCommand is left out of this list because changing it paints nothing.
        AffectsRender<HeatmapMap>(TilesProperty, RevisionProperty, SelectedProperty);
        // Turns clipping on by default, so outlines and the popup never paint outside the
        // control's bounds.
        ClipToBoundsProperty.OverrideDefaultValue<HeatmapMap>(true);
    }

    public IReadOnlyList<HeatmapTile>? Tiles
    {
        get => GetValue(TilesProperty);
        set => SetValue(TilesProperty, value);
    }

    public int Revision
    {
        get => GetValue(RevisionProperty);
        set => SetValue(RevisionProperty, value);
    }

    public HeatmapTile? Selected
    {
        get => GetValue(SelectedProperty);
        set => SetValue(SelectedProperty, value);
    }

    public ICommand? TileCommand
    {
        get => GetValue(TileCommandProperty);
        set => SetValue(TileCommandProperty, value);
    }

    /// <summary>
    /// Paint order matters. Tiles go first, then sector borders and headers over them, then the
    /// selection outline, and last the hover outline and popup so they sit on top of everything.
    /// </summary>
    public override void Render(DrawingContext context)
    {
        var size = Bounds.Size;
        context.DrawRectangle(Background, null, new Rect(size));
        var layout = GetLayout(size);
        if (layout == null)
        {
            return;
        }

        for (var i = 0; i < _laidOut.Count; i++)
        {
            // A tile the layout gave no rectangle is skipped here. HitTest and FindRect skip it
            // the same way.
            if (layout.Tiles[i] is { } r)
            {
                DrawTile(context, _laidOut[i], ToRect(r));
            }
        }

        foreach (var sector in layout.Sectors)
        {
            var rect = ToRect(sector.Bounds);
            // The pen uses the background colour, so sector borders read as 2 px gaps rather than
            // lines.
            context.DrawRectangle(null, SectorPen, rect);
            if (!sector.HasHeader)
            {
                continue;
            }

            context.DrawRectangle(Background, null, new Rect(rect.X, rect.Y, rect.Width, HeaderHeight));
            var text = Text(sector.Name.ToUpperInvariant(), 10, HeaderTextBrush, true);
            // The name is drawn only if it fits with 4 px of left inset and 2 px to spare.
            // Otherwise the band stays blank.
            if (text.Width <= rect.Width - 6)
            {
                context.DrawText(text, new Point(rect.X + 4, rect.Y + 1));
            }
        }

        // FindRect matches by reference, so only the same HeatmapTile instance that is in Tiles
        // gets outlined.
        if (Selected is { } selected && FindRect(selected) is { } mark)
        {
            context.DrawRectangle(null, SelectedPen, mark.Deflate(1));
        }

        if (HitTest() is { } hovered && FindRect(hovered) is { } rectangle)
        {
            context.DrawRectangle(null, HoverPen, rectangle.Deflate(0.75));
            DrawDetails(context, hovered, size);
        }
    }

    // ----- layout and painting -----

    private HeatmapLayoutDto? GetLayout(Size size)
    {
        var tiles = Tiles ?? Array.Empty<HeatmapTile>();
        // Below 20 px, or with no tiles, only the background is painted. Below 20 px hit-testing
        // keeps whatever layout was built last; with no tiles that layout is dropped.
        if (tiles.Count == 0 || size.Width < 20 || size.Height < 20)
        {
            if (tiles.Count == 0)
            {
                _layout = null;
                _laidOut = tiles;
            }

            return null;
        }

        // A new list instance or any size change rebuilds the layout. For example, going from
        // 800×600 to 801×600 rebuilds it, while prices changing inside the same list do not.
        if (_layout == null || !ReferenceEquals(tiles, _laidOut) || size != _layoutSize)
        {
            _laidOut = tiles;
            _layoutSize = size;
            // Weights are passed in tile order, so the returned Tiles line up with _laidOut by
            // index.
            _layout = HeatmapHelpers.Layout(
                new List<(string Sector, double Weight)>(tiles.Select(x => (x.Stock.Sector, x.Weight))),
                new TreemapRectDto(0, 0, size.Width, size.Height), HeaderHeight);
            if (_texts.Count > 4000)
            {
                _texts.Clear();
            }
        }

        return _layout;
    }

    private void DrawTile(DrawingContext context, HeatmapTile tile, Rect rect)
    {
        // A half-pixel inset on each side leaves a 1 px seam between neighbouring tiles.
        var r = rect.Deflate(0.5);
        if (r.Width <= 0 || r.Height <= 0)
        {
            return;
        }

        var change = tile.ChangePercent;
        // A quoted tile with no computable change falls back to 0 and gets the neutral grey stop.
        context.DrawRectangle(tile.HasQuote ? GetChangeBrush(change.GetValueOrDefault()) : NoQuoteBrush, null, r);

        // The ticker is the readout now — size it for width and height alike, never uniformly,
        // so a long name on a wide-short tile (NVDA on half a retangle) stays small enough to show.
        var size = Math.Min(MaxSymbolSize, Math.Min(r.Width / (tile.Symbol.Length * 0.68 + 0.6), r.Height / 2.6));
        // Worked example for "AAPL" on a 100×40 tile: 100/(4·0.68+0.6) is about 30.1 and 40/2.6 is
        // about 15.4, so the size is 15 after flooring. Anything under 8 leaves the tile
        // unlabelled.
        if (size < MinSymbolSize)
        {
            return;
        }

        size = Math.Floor(size);
        var symbol = Text(tile.Symbol, size, TextBrush, true);
        // At a symbol size of 15 this gives 15·0.62 = 9.3, floored to 9. It never goes below 8.
        var percentSize = Math.Floor(Math.Max(8, size * 0.62));
        var percent = Text(change != null ? change.SignedPercent() : "—", percentSize, DimTextBrush, false);
        // The percent line appears only if it fits the width and both lines fit the height.
        // Otherwise the ticker alone is centred vertically.
        var both = percent.Width <= r.Width - 2 && symbol.Height + percent.Height <= r.Height - 2;
        var total = symbol.Height + (both ? percent.Height : 0);
        var y = r.Y + ((r.Height - total) / 2);
        context.DrawText(symbol, new Point(r.X + ((r.Width - symbol.Width) / 2), y));
        if (both)
        {
            context.DrawText(percent, new Point(r.X + ((r.Width - percent.Width) / 2), y + symbol.Height));
        }
    }

    private void DrawDetails(DrawingContext context, HeatmapTile tile, Size size)
    {
        if (_pointer is not { } pointer)
        {
            return;
        }

        var stock = tile.Stock;
        var lines = new List<FormattedText>
        {
            Text(string.IsNullOrEmpty(stock.LongName) ? tile.Symbol : tile.Symbol + " · " + stock.LongName,
                13, TextBrush, true),
            Text(stock.Sector, 11, HeaderTextBrush, false),
            // A flat day says so, with the prior close it came from; never an invented percentage.
            Text(tile.HasQuote
                    ? tile.Last is not null
                        ? $"Last {tile.Last.Price()}   {tile.ChangePercent.SignedPercent()}   (close {tile.Close.Price()})"
                        : $"Close {tile.Close.Price()} · no trade yet today"
                    : "No quote yet",
                12,
                tile.ChangePercent is { } change && change != 0 ? GetChangeTextBrush(change) : TextBrush, false),
            Text(tile.SizeByMarketCap
                    ? "Market cap " + tile.MarketCap.MarketCap()
                    : "Market cap off (SEC EDGAR unticked): tiles are equal",
                12, TextBrush, false)
        };
        if (tile.UpdatedText is { } updated)
        {
            lines.Add(Text(tile.IsStreamed ? $"Streaming · {updated}" : $"Read at {updated}", 11, HeaderTextBrush, false));
        }

        // Adds 8 px padding on each side around the widest line and the stacked line heights.
        var width = lines.Max(x => x.Width) + 16;
        var height = lines.Sum(x => x.Height) + 16;
        // The popup opens 16 px right of the pointer and flips to the left when it would overflow
        // the right edge. The line below then clamps its left edge to 0.
        var x0 = pointer.X + 16 + width <= size.Width ? pointer.X + 16 : pointer.X - 16 - width;
        // When the popup is taller than the control, the upper bound becomes 0 and the popup is
        // pinned to the top.
        var y0 = Math.Clamp(pointer.Y + 16, 0, Math.Max(0, size.Height - height));
        x0 = Math.Max(0, x0);
        context.DrawRectangle(PopupBrush, PopupPen, new Rect(x0, y0, width, height), 4, 4);
        var y = y0 + 8;
        foreach (var line in lines)
        {
            context.DrawText(line, new Point(x0 + 8, y));
            y += line.Height;
        }
    }

    private HeatmapTile? HitTest()
    {
        return _pointer is { } pointer ? HitTest(pointer) : null;
    }

    /// <summary>
    /// Scans in tile order and returns the first rectangle containing the point. It uses the layout
    /// from the last Render.
    /// </summary>
    private HeatmapTile? HitTest(Point point)
    {
        if (_layout == null)
        {
            return null;
        }

        for (var i = 0; i < _laidOut.Count; i++)
        {
            if (_layout.Tiles[i] is { } r && r.Contains(point.X, point.Y))
            {
                return _laidOut[i];
            }
        }

        return null;
    }

    private Rect? FindRect(HeatmapTile tile)
    {
        if (_layout == null)
        {
            return null;
        }

        for (var i = 0; i < _laidOut.Count; i++)
        {
            if (ReferenceEquals(_laidOut[i], tile) && _layout.Tiles[i] is { } r)
            {
                return ToRect(r);
            }
        }

        return null;
    }

    private static Rect ToRect(TreemapRectDto rect)
    {
        return new Rect(rect.X, rect.Y, rect.Width, rect.Height);
    }

    private static IBrush GetChangeBrush(double changePercent)
    {
        // The colour scale is quantised into integer steps. For example, a scale of 0.5 gives step
        // 15, so scaled = 15/30·3 = 1.5, low = 1, and the brush is halfway between UpStops[1] and
        // UpStops[2].
        var step = (int)Math.Round(HeatmapHelpers.GetColorScale(changePercent) * MaxSymbolSize);
        if (ChangeBrushes.TryGetValue(step, out var brush))
        {
            return brush;
        }

        var stops = step < 0 ? DownStops : UpStops;
        var scaled = Math.Abs(step) / MaxSymbolSize * (stops.Length - 1);
        // At step ±30, scaled is 3. Capping low at 2 gives t = 1, which lands exactly on the last
        // stop instead of indexing past the array.
        var low = Math.Min((int)scaled, stops.Length - 2);
        brush = new ImmutableSolidColorBrush(Lerp(stops[low], stops[low + 1], scaled - low));
        ChangeBrushes[step] = brush;
        return brush;
    }

    // Percentage text takes the full up or down shade, so a green day reads green.
    private static IBrush GetChangeTextBrush(double changePercent)
    {
        // A fixed ±3 percent is passed through the same scale and cache as tile colours, so text
        // uses whatever shade a 3% move maps to.
        return changePercent > 0 ? GetChangeBrush(3) : GetChangeBrush(-3);
    }

    private static Color Lerp(Color from, Color to, double t)
    {
        // Interpolates only RGB. FromRgb makes the result fully opaque.
        return Color.FromRgb(
            (byte)Math.Round(from.R + ((to.R - from.R) * t)), (byte)Math.Round(from.G + ((to.G - from.G) * t)),
            (byte)Math.Round(from.B + ((to.B - from.B) * t)));
    }

    private FormattedText Text(string text, double size, IBrush brush, bool bold)
    {
        if (_texts.TryGetValue((text, size, bold, brush), out var existing))
        {
            return existing;
        }

        var formatted = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
            bold ? BoldFace : Typeface.Default, size, brush);
        _texts[(text, size, bold, brush)] = formatted;
        return formatted;
    }

    // ----- drag and click -----

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        _pointer = e.GetPosition(this);
        // Every move repaints, because the hover outline and popup follow the pointer.
        InvalidateVisual();
        if (_press is not { } press || _pressed is not { } tile)
        {
            return;
        }

        // The distance is measured from the press position, not from the previous move.
        var moved = _pointer.Value - _pressPoint;
        if (!WorkspaceHelpers.IsBeyondDragThreshold(moved.X, moved.Y))
        {
            return;
        }

        // The press is cleared before dragging, so the later release sees no press and does not
        // run TileCommand.
        ResetPress();
        _ = TickerDragDrop.StartDragAsync(press, tile.Contract);
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        var point = e.GetCurrentPoint(this);
        // Only left-button presses are tracked. Other buttons leave any earlier press state as it
        // is.
        if (point.Properties.PointerUpdateKind != PointerUpdateKind.LeftButtonPressed)
        {
            return;
        }

        _press = e;
        _pressPoint = point.Position;
        _pressed = HitTest(point.Position);
        // The event is marked handled only when the press lands on a tile.
        e.Handled = _pressed != null;
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        var tile = _pressed;
        var hadPress = _press != null;
        ResetPress();
        // The command runs for the tile under the press, provided no drag or capture loss cleared
        // the press. Where the pointer is released does not matter.
        if (hadPress && tile != null && e.InitialPressMouseButton == MouseButton.Left &&
            TileCommand is { } command && command.CanExecute(tile))
        {
            command.Execute(tile);
        }
    }

    protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e)
    {
        base.OnPointerCaptureLost(e);
        // Losing capture cancels the pending click or drag.
        ResetPress();
    }

    protected override void OnPointerExited(PointerEventArgs e)
    {
        base.OnPointerExited(e);
        // Clearing the position removes the hover outline and popup on the next paint.
        _pointer = null;
        InvalidateVisual();
    }

    private void ResetPress()
    {
        _press = null;
        _pressed = null;
    }
}

/// <summary>
/// One stock's quote state. Callers set the price fields, and ChangePercent, MarketCap and Weight
/// are computed on each read.
/// </summary>
public sealed class HeatmapTile
{
    public HeatmapTile(HeatmapStockDto stock)
    {
        Stock = stock;
        Symbol = stock.Contract.GetDisplayName();
        SizeByMarketCap = true;
    }

    public HeatmapStockDto Stock { get; }
    public ContractDto Contract => Stock.Contract;
    public string Symbol { get; }
    public long? SharesOutstanding { get; set; }
    public double? Last { get; set; }
    public double? Close { get; set; }
    public bool IsStreamed { get; set; }
    public string? UpdatedText { get; set; }

    /// <summary>
    /// Either price alone counts as a quote. DrawDetails uses a missing Last to report that nothing
    /// has traded yet today.
    /// </summary>
    public bool HasQuote => Last != null || Close != null;

    public double? ChangePercent => HeatmapHelpers.GetChangePercent(Last, Close);

    public double? MarketCap
    {
        get
        {
            // The popup's market cap prefers the live Last price. Zero, negative or missing share
            // counts, or no price at all, give null.
            double? price = Last ?? Close;
            return SharesOutstanding is > 0 and { } shares && price is { } p ? shares * p : null;
        }
    }

    public bool SizeByMarketCap { get; set; }

    public double Weight
    {
        get
        {
            if (SizeByMarketCap)
            {
                // Weight prefers Close, so trades updating Last do not change tile sizes while a
                // close is known. For example, 1,000,000 shares at a close of 50 gives a weight of
                // 50,000,000.
                double? price = Close ?? Last;
                return SharesOutstanding is > 0 and { } shares && price is { } p ? shares * p : 0;
            }

            // With market-cap sizing off, every tile with any price weighs 1 and a tile without a
            // price weighs 0.
            return (Close ?? Last) != null ? 1 : 0;
        }
    }
}
