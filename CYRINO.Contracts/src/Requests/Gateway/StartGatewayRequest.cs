namespace CYRINO.Contracts.Requests.Gateway;

/// <summary>
/// Both values default to empty. GatewayVersion is numeric text that picks the JRE.
/// </summary>
public class StartGatewayRequest
{
    /// <summary>The IBC install the bundled gateway runs under.</summary>
    public string GatewayPath { get; set; } = string.Empty;

    /// <summary>Numeric gateway version, which selects the matching JRE inside the IBC install.</summary>
    public string GatewayVersion { get; set; } = string.Empty;
}
