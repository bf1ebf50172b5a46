namespace CYRINO.Contracts.Helpers;

public static class ColorHelpers
{
    /// <summary>
    /// Linear interpolation between two 0xAARRGGBB colors, channel by
    /// channel. amount is clamped to 0..1.
    /// </summary>
    public static uint Blend(uint from, uint to, double amount)
    {
        // Values outside 0..1 are clamped, so the result never goes past either color.
        var t = Math.Clamp(amount, 0, 1);

        uint Channel(int shift)
        {
            var a = (from >> shift) & 0xFF;
            var b = (to >> shift) & 0xFF;
            // Each channel is rounded to the nearest integer; for example, a blend of 0 and 255 at
            // 0.5 gives 128.
            return (uint)Math.Round(a + (((double)b - a) * t)) << shift;
        }

        return Channel(24) | Channel(16) | Channel(8) | Channel(0);
    }
}
