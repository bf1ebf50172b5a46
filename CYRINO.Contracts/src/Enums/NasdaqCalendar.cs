/*
 * Calendar kinds: economic, earnings, EPS, dividends and splits; Economic is zero.
 */
namespace CYRINO.Contracts.Enums;

public enum NasdaqCalendar
{
    Economic,
    Earnings,
    Eps,
    Dividends,
    Splits,
}
