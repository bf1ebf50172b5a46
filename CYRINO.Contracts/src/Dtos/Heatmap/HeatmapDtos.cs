/*
 * Shapes data for a heatmap drawn as a treemap. It covers rectangles for sector areas and tiles,
 * stock entries tagged with a sector, and progress counts. It also defines updates keyed by
 * contract id that carry optional shares outstanding, last and close prices, and pass counts and
 * timing.
 */
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Heatmap;

public readonly record struct TreemapRectDto(double X, double Y, double Width, double Height)
{
    public double Right => X + Width;

    public double Bottom => Y + Height;

    public double Area => Width * Height;

    /// <summary>
    /// Edges are half-open: left and top are inside, right and bottom are not. With X 0 and Width
    /// 10, x 0 hits and x 10 misses, so tiles that share an edge never both claim a point.
    /// </summary>
    public bool Contains(double x, double y) => x >= X && x < Right && y >= Y && y < Bottom;
}

public record HeatmapSectorLayoutDto(string Name, TreemapRectDto Bounds, bool HasHeader);

public class HeatmapStockDto
{
    public ContractDto Contract { get; init; } = new();

    public string LongName { get; init; } = string.Empty;

    public string Sector { get; init; } = string.Empty;
}

public class HeatmapLayoutDto
{
    public IReadOnlyList<HeatmapSectorLayoutDto> Sectors { get; init; } = Array.Empty<HeatmapSectorLayoutDto>();

    /// <summary>
    /// Entries are nullable, so a tile may have no rectangle.
    /// </summary>
    public IReadOnlyList<TreemapRectDto?> Tiles { get; init; } = Array.Empty<TreemapRectDto?>();
}

public record HeatmapProgressDto(int Done, int Total);

public class HeatmapUpdateDto
{
    public HeatmapUpdateKind Kind { get; init; }

    public int ConId { get; init; }

    public long? SharesOutstanding { get; init; }

    public double? Last { get; init; }

    public double? Close { get; init; }

    public bool IsStreamed { get; init; }

    public DateTimeOffset At { get; init; }

    public int Pass { get; init; }

    public int PassCount { get; init; }

    public TimeSpan PassDuration { get; init; }

    public int Streamed { get; init; }
}
