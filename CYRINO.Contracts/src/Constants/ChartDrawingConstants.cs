namespace CYRINO.Contracts.Constants;

public static class ChartDrawingConstants
{
    /// <summary>
    /// Colours are #RRGGBB hex strings.
    /// </summary>
    public static readonly IReadOnlyList<string> Colors =
    [
        "#2962FF", "#00BCD4", "#4CAF50", "#FFEB3B", "#FF9800", "#F44336", "#E91E63", "#9C27B0",
        "#787B86", "#E6E8EB"
    ];

    /// <summary>
    /// Eight colours against seven levels in each Fibonacci set, so every level has a colour.
    /// </summary>
    public static readonly IReadOnlyList<string> FibColors =
    [
        "#787B86", "#F44336", "#FF9800", "#4CAF50", "#00BCD4", "#2962FF", "#9C27B0", "#E91E63"
    ];

    public static readonly IReadOnlyList<double> FibRetracementLevels = [0, 0.236, 0.382, 0.5, 0.618, 0.786, 1];

    public static readonly IReadOnlyList<double> FibExtensionLevels = [0, 0.618, 1, 1.272, 1.618, 2, 2.618];

    public static readonly IReadOnlyList<double> LineWidths = [1, 2, 3, 4];
}
