using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Requests.Connection;

/// <summary>
/// Only the payload matching Broker is meant to be set. The factories below always pair them.
/// </summary>
public class BrokerConnectRequest
{
    public BrokerKind Broker { get; set; }

    /// <summary>Set only when sending to /broker/connect together with Broker. Prefer <see cref="ForIbkr(ConnectRequest)"/>.</summary>
    public ConnectRequest Ibkr { get; set; }

    /// <summary>Set only when sending to /broker/connect together with Broker. Prefer <see cref="ForCtrader"/>.</summary>
    public CTraderConnectRequest CTrader { get; set; }

    /// <summary>
    /// Sets Broker and Ibkr together, leaving CTrader null.
    /// </summary>
    public static BrokerConnectRequest ForIbkr(ConnectRequest request)
    {
        return new BrokerConnectRequest { Broker = BrokerKind.InteractiveBrokers, Ibkr = request };
    }

    /// <summary>
    /// Sets Broker and CTrader together, leaving Ibkr null. The app and access token are not set.
    /// </summary>
    public static BrokerConnectRequest ForCtrader(long accountId, bool isLive)
    {
        return new BrokerConnectRequest
        {
            Broker = BrokerKind.CTrader,
            CTrader = new CTraderConnectRequest
            {
                AccountId = accountId,
                IsLive = isLive,
            },
        };
    }
}
