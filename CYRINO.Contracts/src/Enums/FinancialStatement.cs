/*
 * The three financial statements; Income is the zero default.
 */
namespace CYRINO.Contracts.Enums;

public enum FinancialStatement
{
    Income,
    Balance,
    CashFlow,
}
