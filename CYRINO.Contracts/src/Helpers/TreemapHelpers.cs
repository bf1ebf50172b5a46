using CYRINO.Contracts.Dtos.Heatmap;

namespace CYRINO.Contracts.Helpers;

public static class TreemapHelpers
{
    public static IReadOnlyList<TreemapRectDto> Squarify(
        IReadOnlyList<double> weights,
        TreemapRectDto bounds)
    {
        // Every weight gets an entry; zero, negative, NaN and infinite weights keep the zero-size
        // rectangle at the bounds' origin set here.
        var result = new TreemapRectDto[weights.Count];

        for (var i = 0; i < result.Length; i++)
            result[i] = new TreemapRectDto(bounds.X, bounds.Y, 0, 0);

        // Largest first, with ties broken by original index, so equal weights always lay out the
        // same way.
        var order = Enumerable.Range(0, weights.Count)
            .Where(i => weights[i] > 0 && double.IsFinite(weights[i]))
            .OrderByDescending(i => weights[i])
            .ThenBy(i => i)
            .ToList();

        // Only positive entries sort into the order: zero here
        // means there is nothing to draw.
        var total = order.Sum(i => weights[i]);

        if (order.Count == 0 || bounds.Width <= 0 || bounds.Height <= 0 || total <= 0)
            return result;

        // Converts weights to areas. Example: bounds 10×6 and weights 3, 2, 1 give scale 10 and
        // areas 30, 20, 10.
        var scale = bounds.Area / total;
        var free = bounds;
        var row = new List<int>();
        var rowArea = 0.0;

        foreach (var index in order)
        {
            var area = weights[index] * scale;
            var side = Math.Min(free.Width, free.Height);

            // The row grows while the extra cell doesn't worsen its worst ratio. Example, side 6:
            // the 30 alone scores 1.2; adding the 20 makes rowArea 50 and scores about 3.5, so the
            // row closes.
            if (row.Count == 0
                || Worst(row, weights, scale, rowArea + area, area, side)
                    <= Worst(row, weights, scale, rowArea, null, side))
            {
                row.Add(index);
                rowArea += area;
                continue;
            }

            free = PlaceRow(row, weights, scale, rowArea, free, result);
            row = [index];
            rowArea = area;
        }

        // The final row spans all remaining free space, so rounding never leaves an uncovered
        // sliver.
        PlaceRow(row, weights, scale, rowArea, free, result, isLast: true);

        return result;
    }

    /// <summary>
    /// The worst aspect ratio the candidate row would
    /// produce. Squarify grows a row while this does not
    /// get worse.
    /// </summary>
    private static double Worst(
        List<int> row,
        IReadOnlyList<double> weights,
        double scale,
        double rowArea,
        double? extra,
        double side)
    {
        if (rowArea <= 0 || side <= 0)
            return double.MaxValue;

        // Weights arrive sorted descending, so the row's
        // first index is its largest cell and its last
        // index its smallest.
        var largest = row.Count == 0 ? 0 : weights[row[0]] * scale;
        var smallest = row.Count == 0 ? double.MaxValue : weights[row[^1]] * scale;

        if (extra is { } candidate)
        {
            largest = Math.Max(largest, candidate);
            smallest = Math.Min(smallest, candidate);
        }

        var sideSquared = side * side;
        var areaSquared = rowArea * rowArea;

        // With strip thickness rowArea / side, these are the long-over-short ratios of the largest
        // and the smallest cell, which bound every cell between them.
        return Math.Max(sideSquared * largest / areaSquared, areaSquared / (sideSquared * smallest));
    }

    /// <summary>
    /// Place a finished row along the shorter edge of the
    /// free space and return what remains free, so the next
    /// row starts from the right area and orientation. The
    /// strip is the row's share of that edge and its cells
    /// fill the whole of it.
    /// </summary>
    private static TreemapRectDto PlaceRow(
        List<int> row,
        IReadOnlyList<double> weights,
        double scale,
        double rowArea,
        TreemapRectDto free,
        TreemapRectDto[] result,
        bool isLast = false)
    {
        if (row.Count == 0)
            return free;

        if (free.Width >= free.Height)
        {
            // The last row takes the whole remaining edge.
            var stripWidth = isLast ? free.Width : Math.Min(free.Width, rowArea / free.Height);
            var y = free.Y;

            for (var i = 0; i < row.Count; i++)
            {
                // The last cell takes whatever height is left rather than its computed share, so
                // the cells end exactly at the strip's bottom.
                var cellHeight = i == row.Count - 1
                    ? free.Bottom - y
                    : weights[row[i]] * scale / rowArea * free.Height;

                result[row[i]] = new TreemapRectDto(free.X, y, stripWidth, cellHeight);
                y += cellHeight;
            }

            // The space left is what lies to the right of the strip, at full height.
            return new TreemapRectDto(
                free.X + stripWidth,
                free.Y,
                free.Width - stripWidth,
                free.Height);
        }

        // As above for a vertical strip.
        var stripHeight = isLast ? free.Height : Math.Min(free.Height, rowArea / free.Width);
        var x = free.X;

        for (var i = 0; i < row.Count; i++)
        {
            var cellWidth = i == row.Count - 1
                ? free.Right - x
                : weights[row[i]] * scale / rowArea * free.Width;

            result[row[i]] = new TreemapRectDto(x, free.Y, cellWidth, stripHeight);
            x += cellWidth;
        }

        return new TreemapRectDto(
            free.X,
            free.Y + stripHeight,
            free.Width,
            free.Height - stripHeight);
    }
}
