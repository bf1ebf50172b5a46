using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Requests.Onboarding;

/// <summary>
/// Remember is tri-state: null keeps the stored preference.
/// </summary>
public class ChooseBrokerRequest
{
    /// <summary>The brokerage stack to set up.</summary>
    public BrokerKind Broker { get; set; }

    /// <summary>
    /// Null leaves the remember preference unchanged; true/false sets the remember-server-credentials
    /// preference for this run (and onward).
    /// </summary>
    public bool? Remember { get; set; }
}
