/*
 * Renders a CandlestickChart headlessly and checks its hit testing and drawing: pointer height
 * maps to price inside the plot and an alert line is hit only near its price, each separate-pane
 * indicator shrinks the price pane, and the footprint style draws shaded bid and ask cells. Each
 * test dispatches onto the headless UI thread, lays the chart out with Measure and Arrange and
 * renders it before querying.
 */
using Avalonia;
using Avalonia.Headless;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CYRINO.App.Widgets.Chart;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Dtos.PriceAlerts;
using CYRINO.Contracts.Enums;

namespace CYRINO.Tests.AppCore;

public class CandlestickChartTests
{
    [Fact]
    public async Task Pointer_y_maps_to_price_and_an_alert_line_is_hit_within_its_band()
    {
        var session = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(CandlestickChartTests).Assembly);
        await session.Dispatch(() =>
        {
            // Sixty one-minute bars rising by 1/6 per bar span from 99.5 (first low) to about
            // 110.83 (101 + 59/6, last high), so the alert at 105 lies inside the price range.
            var start = new DateTimeOffset(2026, 3, 2, 14, 30, 0, TimeSpan.Zero);
            var chart = new CandlestickChart
            {
                IsIntraday = true,
                Timeframe = ChartTimeframe.OneMinute,
                TimeZone = TimeZoneInfo.Utc,
                Bars = [.. Enumerable.Range(0, 60).Select(i => new BarDto
                {
                    Time = start.AddMinutes(i), Open = 100 + i / 6.0, Close = 100.5 + i / 6.0,
                    High = 101 + i / 6.0, Low = 99.5 + i / 6.0, Volume = 1000,
                })],
                Alerts = [new PriceAlertDto { Id = "a1", Price = 105, Condition = PriceAlertCondition.CrossingUp }],
            };
            chart.Measure(new Size(800, 400));
            chart.Arrange(new Rect(0, 0, 800, 400));
            // Before the first render there is no mapping yet, so GetPriceAt gives null even at
            // the centre of the plot.
            Assert.Null(chart.GetPriceAt(new Point(400, 200)));
            using (var frame = new RenderTargetBitmap(new PixelSize(800, 400)))
                frame.Render(chart);

            // Higher on screen is a higher price; the price axis right of the plot maps to none.
            Assert.True(chart.GetPriceAt(new Point(400, 100)) > chart.GetPriceAt(new Point(400, 300)));
            Assert.Null(chart.GetPriceAt(new Point(795, 200)));

            // Scans down from y = 0 for the first row whose price is at or below 105, which is the
            // row of the alert line.
            var line = Enumerable.Range(0, 400).First(y => chart.GetPriceAt(new Point(400, y)) is <= 105);
            // Two pixels below the line falls inside the alert's hit band, twelve pixels below
            // falls outside it.
            Assert.Equal("a1", chart.GetAlertAt(new Point(400, line + 2))?.Id);
            Assert.Null(chart.GetAlertAt(new Point(400, line + 12)));
        }, CancellationToken.None);
    }

    [Fact]
    public async Task Each_separate_pane_indicator_takes_its_own_pane_below_price()
    {
        var session = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(CandlestickChartTests).Assembly);
        await session.Dispatch(() =>
        {
            // Builds a chart with the given number of separate-pane indicators, each a flat line
            // at 50, renders it at 800 by 600 and returns the lowest row that still maps to a
            // price, which is the bottom of the price pane.
            double PriceBottom(int separate)
            {
                var start = new DateTimeOffset(2026, 3, 2, 14, 30, 0, TimeSpan.Zero);
                var chart = new CandlestickChart
                {
                    IsIntraday = true, Timeframe = ChartTimeframe.OneMinute, TimeZone = TimeZoneInfo.Utc,
                    Bars = [.. Enumerable.Range(0, 60).Select(i => new BarDto
                        { Time = start.AddMinutes(i), Open = 100, Close = 101, High = 102, Low = 99, Volume = 1000 })],
                    Indicators = [.. Enumerable.Range(0, separate).Select(i => new IndicatorResultDto
                        { InstanceId = $"s{i}", Pane = IndicatorPane.Separate,
                          Plots = [new IndicatorPlotDto { Kind = IndicatorPlotKind.Line, Values = [.. Enumerable.Repeat(50d, 60)] }] })],
                };
                chart.Measure(new Size(800, 600));
                chart.Arrange(new Rect(0, 0, 800, 600));
                using (var frame = new RenderTargetBitmap(new PixelSize(800, 600)))
                    frame.Render(chart);
                return Enumerable.Range(0, 600).Last(y => chart.GetPriceAt(new Point(400, y)) is not null);
            }

            // A second separate pane must raise the price pane's bottom, giving a smaller y than
            // with one pane.
            Assert.True(PriceBottom(2) < PriceBottom(1));
        }, CancellationToken.None);
    }

    [Fact]
    public async Task Footprint_style_draws_the_bid_and_ask_cells_of_loaded_trades()
    {
        var session = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(CandlestickChartTests).Assembly);
        await session.Dispatch(() =>
        {
            var start = new DateTimeOffset(2026, 3, 2, 14, 30, 0, TimeSpan.Zero);
            // Ten flat bars from 100 to 101; the trades added below cycle through 100, 100.5 and
            // 101 at one per second, so every price level of every bar gets trades.
            IReadOnlyList<BarDto> bars = [.. Enumerable.Range(0, 10).Select(i => new BarDto
                { Time = start.AddMinutes(i), Open = 100, Close = 101, High = 101, Low = 100, Volume = 1000 })];
            var footprint = new ChartFootprint(ChartTimeframe.OneMinute, 0.5, start.AddHours(1), start, () => bars, TimeProvider.System, () => { });
            // One page of trades from just before the first bar to the end of the last covers every bar.
            footprint.AddPage([.. Enumerable.Range(0, 600).Select(s => new TickByTickDto
                { Time = start.AddSeconds(s - 1), Price = 100 + s % 3 * 0.5, Size = 100 })], start.AddMinutes(10));
            var chart = new CandlestickChart
            {
                IsIntraday = true, Timeframe = ChartTimeframe.OneMinute, TimeZone = TimeZoneInfo.Utc,
                Bars = bars, Footprint = footprint, BarStyle = ChartBarStyle.Footprint,
            };
            chart.Measure(new Size(800, 400));
            chart.Arrange(new Rect(0, 0, 800, 400));
            // Rendering into a DrawingGroup rather than a bitmap keeps the drawn geometry, so the
            // brushes can be inspected.
            var drawing = new DrawingGroup();
            using (var context = drawing.Open())
                chart.Render(context);

            // Flattens nested groups so the search sees every leaf drawing.
            static IEnumerable<Drawing> All(Drawing x) => x is DrawingGroup g ? g.Children.SelectMany(All) : [x];
            // Cells are shaded in the cell colour below full opacity.
            Assert.Contains(All(drawing), x => x is GeometryDrawing { Brush: ISolidColorBrush { Opacity: < 1 } brush } && brush.Color == Color.Parse("#8A93A3"));
        }, CancellationToken.None);
    }
}
