namespace CYRINO.Ctrader.DtoMappings;

/// <summary>
/// cTrader's price and volume representations, and their conversion to the workstation's: the Open API sends
/// relative prices in units of <c>1/100000</c> of a price unit, volumes in hundredths of a unit, and money
/// amounts scaled by a number of money digits.
/// </summary>
public static class CtraderUnits
{
    /// <summary>cTrader's fixed resolution for relative prices: one unit of relative distance is one hundred-thousandth of a unit of price.</summary>
    public const long RelativeDivisor = 100000;

    /// <summary>
    /// A relative distance becomes a price; 150000 gives 1.5.
    /// </summary>
    public static double ToPrice(long relative) => (double)((decimal)relative / RelativeDivisor);
    public static double ToPrice(this ulong relative) => (double)((decimal)relative / RelativeDivisor);

    /// <summary>A price distance in cTrader's relative units, without sign.</summary>
    public static long ToRelative(decimal distance) => (long)Math.Round(Math.Abs(distance) * RelativeDivisor);
    /// <summary>
    /// Volumes are hundredths of a unit: 12345 gives 123.45.
    /// </summary>
    public static decimal ToUnits(long cents) => cents / 100m;
    public static decimal ToUnits(ulong cents) => cents / 100m;
    /// <summary>
    /// The sign is dropped and the value is rounded to the nearest hundredth; 1.234 units gives
    /// 123.
    /// </summary>
    public static long ToCents(decimal units) => (long)Math.Round(Math.Abs(units) * 100m);
    /// <summary>
    /// Digits above 18 are capped at 18; 12345 with 2 digits gives 123.45.
    /// </summary>
    public static decimal ToMoney(long value, uint moneyDigits) => value / Pow10(Math.Min(moneyDigits, 18));
    public static DateTimeOffset FromMilliseconds(this long unixMs) => DateTimeOffset.FromUnixTimeMilliseconds(unixMs);
    public static long ToMilliseconds(this DateTimeOffset time) => time.ToUnixTimeMilliseconds();

    /// <summary>The size of one point of price at a symbol's digits (5 digits → 0.00001).</summary>
    public static decimal GetPoint(int digits) => 1m / Pow10((uint)Math.Clamp(digits, 0, 18));

    /// <summary>
    /// Built by repeated multiplication so it stays an exact decimal.
    /// </summary>
    private static decimal Pow10(uint exponent)
    {
        decimal value = 1;
        for (var i = 0; i < exponent; i++) value *= 10;
        return value;
    }
}
