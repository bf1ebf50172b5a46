/*
 * Turns a PeriodReturnDto into signed money and percent strings plus up and down flags for one
 * labelled return figure.
 */
using CYRINO.App.Helpers;
using CYRINO.Contracts.Dtos.AccountPerformance;

namespace CYRINO.App.Widgets.AccountPerformance;

public class ReturnStatViewModel
{
    public ReturnStatViewModel(string label, PeriodReturnDto period)
    {
        Label = label;
        Money = FormatHelpers.SignedMoney(period.Pnl);
        Percent = FormatHelpers.SignedPercent(period.Percent);
        // Both flags follow Pnl, not Percent, and a zero Pnl sets neither.
        IsUp = period.Pnl > 0;
        IsDown = period.Pnl < 0;
    }

    public string Label { get; }
    public string Money { get; }
    public string Percent { get; }
    public bool IsUp { get; }
    public bool IsDown { get; }
}
