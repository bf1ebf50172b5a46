/*
 * Defines which us-gaap concepts feed each statement line, and in what order, as values set once
 * during type initialization. Items runs through income lines, then balance lines, then cash-flow
 * lines. Each definition names its item, statement, value kind, label, candidate concepts and, for
 * some, a description. Concepts is derived from Items by flattening every concept list into one
 * ordinal hash set. PeriodItems names four Flow items that also appear in Items. Two cache
 * lifetimes close the file.
 */
using CYRINO.Contracts.Dtos.Fundamentals;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Constants;

/// <summary>
/// Static field initializers run in textual order, so Items must stay above Concepts. If Items were
/// moved below, it would still be null when SelectMany reads it, and the type initializer would
/// throw. Concepts drops duplicates and compares case-sensitively, so "Revenues" and "revenues"
/// would count as two names. FreeCashFlow has an empty list and adds nothing to Concepts. Concepts
/// also loses the per-item preference order that Items keeps.
/// </summary>
public static class FinancialsConstants
{
    /// <summary>
    /// The statement lines, in display order, each with the us-gaap concepts that feed it (the first
    /// one a period has wins). Items without concepts are computed by FinancialsHelpers.
    /// </summary>
    public static readonly IReadOnlyList<FinancialItemDefinitionDto> Items =
    [
        new(FinancialItem.Revenue, FinancialStatement.Income, FinancialValueKind.Flow, "Revenue",
            ["Revenues", "RevenueFromContractWithCustomerExcludingAssessedTax", "RevenueFromContractWithCustomerIncludingAssessedTax", "SalesRevenueNet", "SalesRevenueGoodsNet"],
            "Total sales of goods and services"),
        new(FinancialItem.CostOfRevenue, FinancialStatement.Income, FinancialValueKind.Flow, "Cost of revenue",
            ["CostOfRevenue", "CostOfGoodsAndServicesSold", "CostOfGoodsSold", "CostOfServices"]),
        new(FinancialItem.GrossProfit, FinancialStatement.Income, FinancialValueKind.Flow, "Gross profit",
            ["GrossProfit"], "Revenue less cost of revenue"),
        new(FinancialItem.OperatingIncome, FinancialStatement.Income, FinancialValueKind.Flow, "Operating income",
            ["OperatingIncomeLoss"], "Profit from operations, before interest and taxes"),
        new(FinancialItem.NetIncome, FinancialStatement.Income, FinancialValueKind.Flow, "Net income",
            ["NetIncomeLoss", "ProfitLoss", "NetIncomeLossAvailableToCommonStockholdersBasic"], "Profit attributable to shareholders"),
        new(FinancialItem.DilutedEps, FinancialStatement.Income, FinancialValueKind.Amount, "EPS (diluted)",
            ["EarningsPerShareDiluted", "EarningsPerShareBasicAndDiluted"], "Net income per diluted share"),
        new(FinancialItem.Cash, FinancialStatement.Balance, FinancialValueKind.Instant, "Cash and equivalents",
            ["CashAndCashEquivalentsAtCarryingValue", "CashCashEquivalentsRestrictedCashAndRestrictedCashEquivalents"]),
        new(FinancialItem.CurrentAssets, FinancialStatement.Balance, FinancialValueKind.Instant, "Current assets",
            ["AssetsCurrent"]),
        new(FinancialItem.TotalAssets, FinancialStatement.Balance, FinancialValueKind.Instant, "Total assets",
            ["Assets"]),
        new(FinancialItem.CurrentLiabilities, FinancialStatement.Balance, FinancialValueKind.Instant, "Current liabilities",
            ["LiabilitiesCurrent"]),
        new(FinancialItem.CurrentDebt, FinancialStatement.Balance, FinancialValueKind.Instant, "Short-term debt",
            ["LongTermDebtCurrent", "DebtCurrent", "ShortTermBorrowings"]),
        new(FinancialItem.LongTermDebt, FinancialStatement.Balance, FinancialValueKind.Instant, "Long-term debt",
            ["LongTermDebtNoncurrent", "LongTermDebt"]),
        new(FinancialItem.TotalLiabilities, FinancialStatement.Balance, FinancialValueKind.Instant, "Total liabilities",
            ["Liabilities"]),
        new(FinancialItem.Equity, FinancialStatement.Balance, FinancialValueKind.Instant, "Shareholders' equity",
            ["StockholdersEquity", "StockholdersEquityIncludingPortionAttributableToNoncontrollingInterest"]),
        new(FinancialItem.LiabilitiesAndEquity, FinancialStatement.Balance, FinancialValueKind.Instant, "Total liabilities and equity",
            ["LiabilitiesAndStockholdersEquity"]),
        new(FinancialItem.OperatingCashFlow, FinancialStatement.CashFlow, FinancialValueKind.Flow, "Operating cash flow",
            ["NetCashProvidedByUsedInOperatingActivities", "NetCashProvidedByUsedInOperatingActivitiesContinuingOperations"]),
        new(FinancialItem.CapitalExpenditure, FinancialStatement.CashFlow, FinancialValueKind.Flow, "Capital expenditure",
            ["PaymentsToAcquirePropertyPlantAndEquipment", "PaymentsToAcquireProductiveAssets"]),
        new(FinancialItem.FreeCashFlow, FinancialStatement.CashFlow, FinancialValueKind.Flow, "Free cash flow",
            [], "Operating cash flow less capital expenditure"),
    ];

    /// <summary>The flow items whose periods define the statement periods, in order of preference.</summary>
    public static readonly IReadOnlyList<FinancialItem> PeriodItems =
        [FinancialItem.Revenue, FinancialItem.NetIncome, FinancialItem.OperatingIncome, FinancialItem.OperatingCashFlow];

    /// <summary>Every concept the items read, asked of the SEC company facts.</summary>
    public static readonly IReadOnlyCollection<string> Concepts = Items.SelectMany(x => x.Concepts).ToHashSet(StringComparer.Ordinal);

    /// <summary>
    /// One day; NotFiledTtl below is seven times longer.
    /// </summary>
    public static readonly TimeSpan FoundTtl = TimeSpan.FromDays(1);
    /// <summary>
    /// Seven days, so a not-filed result is kept seven times as long as a found one.
    /// </summary>
    public static readonly TimeSpan NotFiledTtl = TimeSpan.FromDays(7);
}
