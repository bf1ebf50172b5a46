using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Exceptions;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Classification of broker failures into the kinds the services act on.
/// </summary>
public static class BrokerErrorHelpers
{
    /// <summary>
    /// True when the broker rejected the instrument as unknown there.
    /// </summary>
    /// <param name="exception">The failure to test.</param>
    public static bool IsUnknownInstrument(this Exception exception)
    {
        // Any other exception type, including a wrapper around a BrokerRequestException, counts as
        // not unknown.
        return exception is BrokerRequestException broker && broker.Kind == BrokerErrorKind.UnknownInstrument;
    }

    /// <summary>
    /// True when the terminal is not connected to its broker feed.
    /// </summary>
    /// <param name="exception">The failure to test.</param>
    public static bool IsNotConnected(Exception exception)
    {
        return exception is BrokerRequestException broker && broker.Kind == BrokerErrorKind.NotConnected;
    }

    /// <summary>
    /// Raised when the terminal is offline.
    /// </summary>
    /// <param name="brokerName">The broker the terminal talks to.</param>
    public static BrokerRequestException CreateNotConnected(string brokerName)
    {
        // The message carries the broker's name so the user sees which feed is down.
        return new BrokerRequestException(BrokerErrorKind.NotConnected, "Not connected to " + brokerName + ".");
    }

    /// <summary>
    /// Shown when a broker-side lookup turns up nothing on THIS login — the symbol
    /// resolves, the region's exchange just isn't on the account.
    /// </summary>
    /// <param name="broker">The broker the account is on.</param>
    public static string GetNotOnAccountText(BrokerKind broker)
    {
        // Wording stays distinct from the unknown-instrument case, because here the symbol itself
        // resolves.
        return "Not on this " + BrokerCapabilityHelpers.GetBrokerName(broker) + " account";
    }
}
