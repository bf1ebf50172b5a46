/*
 * A stored cTrader token pair with its expiry, its trade permission flag and the time it was
 * saved.
 */
namespace CYRINO.Contracts.Entities;

public class CtraderTokenEntity
{
    public string AccessToken { get; set; } = string.Empty;
    public string RefreshToken { get; set; } = string.Empty;
    public DateTimeOffset ExpiresAt { get; set; }
    public bool CanTrade { get; set; }
    public DateTimeOffset SavedAt { get; set; }
}
