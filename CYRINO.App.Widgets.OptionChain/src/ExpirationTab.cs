/*
 * Turns an expiration's "yyyyMMdd" string into a date once, at construction, then formats it for a
 * tab: month and day, with the year only when it differs from the given today, plus days
 * remaining.
 */
using System;
using CYRINO.Contracts.Dtos.Options;

namespace CYRINO.App.Widgets.OptionChain;

/// <summary>
/// VM подкласс для дат экспирации, которые отображаются в кнопках сверху панели.
/// </summary>
public class ExpirationTab
{
    private readonly OptionExpirationDto _expiration;
    private readonly DateTime _today;
    private readonly DateTime _date;

    public ExpirationTab(OptionExpirationDto expiration, DateTime today)
    {
        _expiration = expiration;
        _today = today;
        var format = "yyyyMMdd";
        // ParseExact throws if the string deviates from the format.
        _date = DateTime.ParseExact(_expiration.Expiration, format, System.Globalization.CultureInfo.InvariantCulture);
    }

    public OptionExpirationDto Expiration => _expiration;

    public string Label
    {
        get
        {
            var text = string.Empty;
            if (_date.Year == _today.Year)
                text = _date.ToString("MMM d", System.Globalization.CultureInfo.InvariantCulture);
            else
                text = _date.ToString("MMM d \\'yy", System.Globalization.CultureInfo.InvariantCulture);

            return text;
        }
    }

    public string DaysText
    {
        get
        {
            // Today's time of day is dropped, so 14:00 on the 10th against the 20th gives "10d".
            // Past dates go negative.
            var days = _date - _today.Date;
            return $"{days.Days}d";
        }
    }
}
