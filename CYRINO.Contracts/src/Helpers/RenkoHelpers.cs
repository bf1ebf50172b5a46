using CYRINO.Contracts.Dtos.Charts;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Renko bricks out of finished time bars: a close a box beyond the last brick (two boxes
/// on a reversal), less a tiny tolerance, prints a brick per box; the volume gathered since
/// the last brick is split over the new ones.
/// </summary>
public static class RenkoHelpers
{
    /// <summary>
    /// Tolerance scales with the box, so a close a hair short of a box edge through float error
    /// still prints the brick.
    /// </summary>
    private const double ToleranceRatio = 1e-9;
    /// <summary>
    /// Caps the bricks one bar can print so a tiny box or a price gap cannot loop without end.
    /// </summary>
    private const int MaxBricksPerBar = 20000;

    /// <summary>
    /// The bricks, at most 20000 per bar, measured from the first close rounded to the box;
    /// their times come from ChartBarStyleHelpers.NextTime.
    /// </summary>
    public static IReadOnlyList<BarDto> Build(IReadOnlyList<BarDto> bars, double box)
    {
        List<BarDto> bricks = [];
        if (bars.Count == 0 || !(box > 0) || !double.IsFinite(box))
            return bricks;

        // Levels are whole boxes from this anchor; e.g. first close 101.3 with box 0.5 anchors at
        // 101.5.
        double anchor = Math.Round(bars[0].Close / box) * box;
        double epsilon = box * ToleranceRatio;
        // top and bottom are box indexes of the last brick's edges; they start equal, so the first
        // move either way needs one box.
        long top = 0;
        long bottom = 0;
        decimal volume = 0;
        DateTimeOffset? lastTime = null;
        List<(long From, long To)> pending = [];
        foreach (BarDto source in bars)
        {
            // Volume gathers over bars that print nothing and is shared by the next bricks.
            volume += source.Volume;
            pending.Clear();
            // Each up brick moves bottom to the old top, so turning down after it needs the close
            // two boxes below the top.
            while (source.Close >= anchor + (top + 1) * box - epsilon && pending.Count < MaxBricksPerBar)
            {
                pending.Add((top, top + 1));
                bottom = top;
                top++;
            }
            // Runs after the up loop in the same bar; after up bricks a down brick needs the close
            // two boxes lower, so one close rarely prints both.
            while (source.Close <= anchor + (bottom - 1) * box + epsilon && pending.Count < MaxBricksPerBar)
            {
                pending.Add((bottom, bottom - 1));
                top = bottom;
                bottom--;
            }
            for (int index = 0; index < pending.Count; index++)
            {
                // Brick edges are recomputed from the anchor each time, so float error does not
                // build up over many bricks.
                double from = anchor + pending[index].From * box;
                double to = anchor + pending[index].To * box;
                bricks.Add(new BarDto
                {
                    Time = ChartBarStyleHelpers.NextTime(source.Time, ref lastTime),
                    Open = from,
                    High = Math.Max(from, to),
                    Low = Math.Min(from, to),
                    Close = to,
                    Volume = ChartBarStyleHelpers.SplitVolume(volume, pending.Count, index),
                });
            }
            // Reset only once bricks took the volume; otherwise it carries into the next bar.
            if (pending.Count > 0)
                volume = 0;
        }
        return ChartBarStyleHelpers.KeepLatest(bricks);
    }
}
