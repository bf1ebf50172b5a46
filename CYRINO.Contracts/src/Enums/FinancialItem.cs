/*
 * Financial statement line items: income figures, balance sheet entries, cash flows and diluted
 * EPS; Revenue is zero, the default.
 */
namespace CYRINO.Contracts.Enums;

public enum FinancialItem
{
    Revenue,
    CostOfRevenue,
    GrossProfit,
    OperatingIncome,
    NetIncome,
    CurrentAssets,
    CurrentLiabilities,
    TotalLiabilities,
    CurrentDebt,
    LongTermDebt,
    Equity,
    LiabilitiesAndEquity,
    OperatingCashFlow,
    CapitalExpenditure,
    FreeCashFlow,
    TotalAssets,
    Cash,
    DilutedEps,
}
