/*
 * Supported brokers; None comes last, so the default zero means InteractiveBrokers, not None.
 */
namespace CYRINO.Contracts.Enums;

public enum BrokerKind
{
    InteractiveBrokers,
    CTrader,
    None,
}
