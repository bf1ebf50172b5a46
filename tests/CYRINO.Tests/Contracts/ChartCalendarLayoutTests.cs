/*
 * Pins down four pure helpers with fixed inputs and hand-worked expectations. These are
 * Heikin-Ashi smoothing, parsing calendar session words and New York release times into UTC
 * instants, splitting and collapsing the centre layout tree, and picking a free workspace id.
 */
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.Tests.Contracts;

public class ChartCalendarLayoutTests
{
    [Fact]
    public void Heikin_ashi_closes_on_the_bar_mean_and_opens_on_the_previous_midpoint()
    {
        var time = new DateTimeOffset(2026, 3, 2, 15, 0, 0, TimeSpan.Zero);
        var bars = HeikinAshiHelpers.Build(
        [
            new BarDto { Time = time, Open = 10, High = 12, Low = 9, Close = 11 },
            new BarDto { Time = time.AddMinutes(1), Open = 11, High = 14, Low = 10, Close = 13 },
        ]);

        // First bar: close (10 + 12 + 9 + 11) / 4 = 10.5, and with no earlier smoothed bar the
        // expected open equals (10 + 11) / 2 = 10.5. The raw high 12 and low 9 stay the extremes.
        Assert.Equal((10.5, 10.5, 12.0, 9.0), (bars[0].Open, bars[0].Close, bars[0].High, bars[0].Low));
        // Close (11 + 14 + 10 + 13) / 4 = 12; open the midpoint of the first smoothed bar.
        Assert.Equal((10.5, 12.0, 14.0, 10.0), (bars[1].Open, bars[1].Close, bars[1].High, bars[1].Low));
    }

    [Fact]
    public void Calendar_times_parse_to_sessions_and_eastern_release_instants()
    {
        Assert.Equal(CalendarEventTime.BeforeOpen, CalendarHelpers.ParseTime("bmo"));
        Assert.Equal(CalendarEventTime.AfterClose, CalendarHelpers.ParseTime("After market close"));
        Assert.Equal(CalendarEventTime.Unknown, CalendarHelpers.ParseTime(""));

        // 8:30 New York in January (UTC-5) and in July (UTC-4).
        Assert.Equal(new DateTimeOffset(2026, 1, 15, 13, 30, 0, TimeSpan.Zero), EconomicReleaseTimeHelpers.GetReleaseTime(new DateOnly(2026, 1, 15), "8:30", null));
        Assert.Equal(new DateTimeOffset(2026, 7, 15, 12, 30, 0, TimeSpan.Zero), EconomicReleaseTimeHelpers.GetReleaseTime(new DateOnly(2026, 7, 15), "08:30", null));
        // A time that is not a clock reading, such as "All Day", gives no instant rather than
        // midnight.
        Assert.Null(EconomicReleaseTimeHelpers.GetReleaseTime(new DateOnly(2026, 1, 15), "All Day", null));
    }

    [Fact]
    public void Center_layout_splits_beside_the_target_and_collapses_on_remove()
    {
        var root = CenterLayoutHelpers.Insert(null, "A");
        root = CenterLayoutHelpers.Insert(root, "B", "A", DropEdge.Right);
        root = CenterLayoutHelpers.Insert(root, "C", "B", DropEdge.Right);

        // Dropping on the right edge puts the new widget beside its target in a horizontal row,
        // and a second right drop on B joins the same row instead of nesting.
        Assert.Equal(SplitOrientation.Horizontal, root.Orientation);
        Assert.Equal(["A", "B", "C"], root.GetWidgetIds());
        // C takes half of B's share, so the row keeps its total.
        Assert.Equal([1.0, 0.5, 0.5], root.Children.Select(x => x.Size));

        // Removing B and then C leaves one child, and the split collapses to that leaf rather than
        // staying a one-child row.
        var left = CenterLayoutHelpers.Remove(CenterLayoutHelpers.Remove(root, "B"), "C");
        Assert.True(left!.IsLeaf);
        Assert.Equal("A", left.WidgetId);
    }

    [Fact]
    public void Free_id_keeps_a_free_name_and_suffixes_a_taken_one()
    {
        Assert.Equal("Chart", WorkspaceHelpers.GetFreeId("Chart", ["Watchlist"]));
        var id = WorkspaceHelpers.GetFreeId("Chart", ["Chart"]);
        // Only the shape is checked: the taken name gets a dash and eight lowercase hex digits, so
        // the exact suffix is not predictable.
        Assert.Matches("^Chart-[0-9a-f]{8}$", id);
    }
}
