/*
 * Formats an optional date as yyyyMMdd, or gives an empty string when it is null.
 */
namespace IBKR.Net;

public sealed partial class IbkrClient
{
    private static string FormatWshDate(DateOnly? date) =>
        date?.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture)
        ?? string.Empty;
}
