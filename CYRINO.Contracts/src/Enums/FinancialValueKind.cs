/*
 * Kinds of financial value: Flow, Instant or Amount; Flow is zero.
 */
namespace CYRINO.Contracts.Enums;

public enum FinancialValueKind
{
    Flow,
    Instant,
    Amount,
}
