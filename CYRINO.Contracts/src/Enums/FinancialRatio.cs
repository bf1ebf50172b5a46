/*
 * Seven financial ratios: four margins, return on equity, current ratio, debt to equity.
 */
namespace CYRINO.Contracts.Enums;

public enum FinancialRatio
{
    GrossMargin,
    OperatingMargin,
    NetMargin,
    FreeCashFlowMargin,
    ReturnOnEquity,
    CurrentRatio,
    DebtToEquity,
}
