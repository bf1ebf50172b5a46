namespace CYRINO.Contracts.Requests.X;

/// <summary>Saves and validates an X account's session.</summary>
public class ConnectXRequest
{
    /// <summary>
    /// Both values default to empty rather than null when omitted.
    /// </summary>
    public string AuthToken { get; set; } = string.Empty;

    public string Ct0 { get; set; } = string.Empty;
}
