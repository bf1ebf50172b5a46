/*
 * Named colours, each parsed from six hex digits so alpha is 255, plus a ten-entry palette that
 * Indicator.PickColor cycles through by the count of non-level plots; the eleventh line wraps back
 * to Blue.
 */
namespace CYRINO.Indicators.Sdk;

/// <summary>The named colours a script can reach for.</summary>
public static class Colors
{
    /// <summary>
    /// Each read parses the hex again, but Color is a record struct, so repeated reads still
    /// compare equal.
    /// </summary>
    public static Color Blue => Color.FromHex("#2962FF");
    public static Color Teal => Color.FromHex("#26A69A");
    public static Color Green => Color.FromHex("#4CAF50");
    public static Color Lime => Color.FromHex("#C0CA33");
    public static Color Yellow => Color.FromHex("#FDD835");
    public static Color Orange => Color.FromHex("#FF9800");
    public static Color Red => Color.FromHex("#EF5350");
    public static Color Pink => Color.FromHex("#EC407A");
    public static Color Purple => Color.FromHex("#7E57C2");
    public static Color Aqua => Color.FromHex("#00BCD4");
    public static Color Navy => Color.FromHex("#3F51B5");
    /// <summary>
    /// AddLevel also uses Gray for a level given no colour.
    /// </summary>
    public static Color Gray => Color.FromHex("#787B86");
    public static Color Silver => Color.FromHex("#B2B5BE");
    public static Color White => Color.FromHex("#FFFFFF");

    /// <summary>The colours a script's un-coloured lines get, in the order they are drawn.</summary>
    public static IReadOnlyList<Color> Palette { get; } =
    [
        Blue,
        Orange,
        Purple,
        Teal,
        Pink,
        Yellow,
        Aqua,
        Lime,
        Red,
        Green,
    ];
}
