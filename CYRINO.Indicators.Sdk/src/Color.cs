using System.Globalization;

namespace CYRINO.Indicators.Sdk;

/// <summary>How a script wants a line, a marker or a fill painted.</summary>
public readonly record struct Color(byte R, byte G, byte B, byte A = 255)
{
    /// <summary>A <c>#RRGGBB</c> or <c>#RRGGBBAA</c> hex string; <c>#RGB</c> is not accepted.</summary>
    public static Color FromHex(string hex)
    {
        ArgumentNullException.ThrowIfNull(hex);
        // The leading '#' is optional; "2962FF" parses the same as "#2962FF".
        var digits = hex.StartsWith('#') ? hex[1..] : hex;
        if ((digits.Length is not 6 and not 8) ||
            !uint.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var argb))
        {
            throw new FormatException($"'{hex}' is not a #RRGGBB or #RRGGBBAA colour.");
        }

        // The six-digit form leaves A at its default of 255, so "#FF9800" is fully opaque; in the
        // eight-digit form alpha is the lowest byte.
        return digits.Length == 6
            ? new Color((byte)(argb >> 16), (byte)(argb >> 8), (byte)argb)
            : new Color((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
    }

    public static Color FromRgb(byte r, byte g, byte b) => new(r, g, b);

    /// <summary>A copy with its opacity replaced (0 to 1) - how a script shades a band.</summary>
    public Color WithOpacity(double opacity) => this with
    {
        A = (byte)Math.Round(Math.Clamp(double.IsNaN(opacity) ? 1 : opacity, 0, 1) * 255),
    };

    /// <summary>The packed 0xAARRGGBB form.</summary>
    public uint ToArgb() => ((uint)A << 24) | ((uint)R << 16) | ((uint)G << 8) | B;

    /// <summary>
    /// Always prints the eight-digit form, so FromHex(ToString()) gives back the same colour.
    /// </summary>
    public override string ToString() => $"#{R:X2}{G:X2}{B:X2}{A:X2}";
}
