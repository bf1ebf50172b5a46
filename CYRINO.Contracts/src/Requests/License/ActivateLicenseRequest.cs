namespace CYRINO.Contracts.Requests.License;

/// <summary>
/// Key has no default, so an unset request clears the key.
/// </summary>
public class ActivateLicenseRequest
{
    /// <summary>The key to activate. Null or empty clears the key and reverts to the Community tier.</summary>
    public string Key { get; set; }
}
