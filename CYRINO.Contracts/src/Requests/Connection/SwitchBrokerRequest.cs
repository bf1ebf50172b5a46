/*
 * Names the broker to switch to; the enum's default value applies if it is omitted.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Requests.Connection;

public class SwitchBrokerRequest
{
    public BrokerKind Broker { get; set; }
}
