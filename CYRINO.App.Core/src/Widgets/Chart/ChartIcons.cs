using Avalonia.Media;

namespace CYRINO.App.Widgets.Chart;

/// <summary>
/// Legend button icons, filled shapes in a 24×24 box.
/// </summary>
internal static class ChartIcons
{
    /// <summary>
    /// F0 selects the even-odd fill rule, so the inner circle, enclosed by both subpaths, is left
    /// as a hole instead of filled.
    /// </summary>
    private const string EyeData = "F0 M12,5 C7,5 3,8.5 1.5,12 C3,15.5 7,19 12,19 C17,19 21,15.5 22.5,12 C21,8.5 17,5 12,5 Z M12,8.5 A3.5,3.5 0 1 0 12,15.5 A3.5,3.5 0 1 0 12,8.5 Z";

    public static readonly Geometry Eye = StreamGeometry.Parse(EyeData);

    /// <summary>
    /// Xor cuts the slash out where it crosses the eye and fills it elsewhere. EyeData is parsed
    /// again here, so EyeOff has its own geometry instead of sharing Eye's.
    /// </summary>
    public static readonly Geometry EyeOff = new CombinedGeometry(GeometryCombineMode.Xor,
        StreamGeometry.Parse(EyeData), StreamGeometry.Parse("M3.4,2 L22,20.6 L20.6,22 L2,3.4 Z"));

    /// <summary>
    /// F0 again leaves the centre circle as a hole in the gear.
    /// </summary>
    public static readonly Geometry Settings = StreamGeometry.Parse(
        "F0 M19.0,10.3 L21.9,10.5 L21.9,13.5 L19.0,13.7 L18.2,15.7 L20.0,17.9 L17.9,20.0 L15.7,18.2 L13.7,19.0 L13.5,21.9 L10.5,21.9 L10.3,19.0 L8.3,18.2 L6.1,20.0 L4.0,17.9 L5.8,15.7 L5.0,13.7 L2.1,13.5 L2.1,10.5 L5.0,10.3 L5.8,8.3 L4.0,6.1 L6.1,4.0 L8.3,5.8 L10.3,5.0 L10.5,2.1 L13.5,2.1 L13.7,5.0 L15.7,5.8 L17.9,4.0 L20.0,6.1 L18.2,8.3 Z M12,9 A3,3 0 1 0 12,15 A3,3 0 1 0 12,9 Z");

    public static readonly Geometry Close = StreamGeometry.Parse(
        "M5.6,4.2 L12,10.6 L18.4,4.2 L19.8,5.6 L13.4,12 L19.8,18.4 L18.4,19.8 L12,13.4 L5.6,19.8 L4.2,18.4 L10.6,12 L4.2,5.6 Z");
}
