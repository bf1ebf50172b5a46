/*
 * Pairs an option expiration with a reference day, parsing its date once so a label can show the
 * date and the days left.
 */
using CYRINO.Contracts.Dtos.Options;
using System.Globalization;

namespace CYRINO.App.Widgets.GammaExposure;

public class ExpirationOption
{
    private readonly OptionExpirationDto _expiration;
    private readonly DateTime _today;
    private readonly DateTime _date;

    public ExpirationOption(OptionExpirationDto expiration, DateTime today)
    {
        _expiration = expiration;
        _today = today;

        // Throws if the string is not exactly in yyyyMMdd form.
        _date = DateTime.ParseExact(_expiration.Expiration, "yyyyMMdd", CultureInfo.InvariantCulture);
    }

    public OptionExpirationDto Expiration => _expiration;

    public string Label
    {
        get
        {
            // The year appears only when it differs from today's year: 20250117 seen from 2024
            // renders as Jan 17 '25.
            string datePart = _date.ToString(_date.Year == _today.Year ? "MMM d" : "MMM d \\'yy", CultureInfo.InvariantCulture);
            // Counts whole days from today's midnight, so a past expiry gives a negative number.
            int daysLeft = (_date - _today.Date).Days;

            return $"{datePart} · {daysLeft}d";
        }
    }

    public override string ToString() => Label;

}
