/*
 * Builds the cTrader app settings, authorization link and stored token records used to connect
 * accounts. GetEffectiveApp prefers the user's own app and falls back to the built-in one. Both go
 * through GetApp, which checks the credentials and derives the localhost redirect URI from the
 * port. Received tokens become entities with an absolute expiry, which NeedsRefresh checks against
 * the current time.
 */
using System.Globalization;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Ctrader;
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.Helpers;

public static class CtraderAuthHelpers
{
    public static string GetRedirectUri(int port) =>
        string.Create(CultureInfo.InvariantCulture, $"http://localhost:{port}/callback");

    /// <summary>
    /// An own app with a blank id or secret falls through to the built-in app, whose own port is
    /// replaced by 5389.
    /// </summary>
    public static CtraderAppDto? GetEffectiveApp(CtraderAppEntity? own, CtraderAppEntity? builtIn) =>
        GetApp(own) ?? GetApp(builtIn is null ? null : new() { ClientId = builtIn.ClientId, ClientSecret = builtIn.ClientSecret, RedirectPort = 5389 });

    public static CtraderAppDto? GetApp(CtraderAppEntity? entity)
    {
        if (entity is null ||
            string.IsNullOrWhiteSpace(entity.ClientId) ||
            string.IsNullOrWhiteSpace(entity.ClientSecret))
        {
            return null;
        }

        // A null or out-of-range port, such as 0 or 70000, becomes 5389; 8080 is kept.
        var port = entity.RedirectPort is > 0 and <= 65_535
            ? entity.RedirectPort.Value
            : 5389;
        return new()
        {
            ClientId = entity.ClientId.Trim(),
            ClientSecret = entity.ClientSecret.Trim(),
            RedirectPort = port,
            RedirectUri = GetRedirectUri(port)
        };
    }

    public static Uri GetAuthorizationUri(CtraderAppDto app, bool allowTrading) =>
        new($"https://id.ctrader.com/my/settings/openapi/grantingaccess/?client_id={Uri.EscapeDataString(app.ClientId)}&redirect_uri={Uri.EscapeDataString(app.RedirectUri)}&scope={(allowTrading ? "trading" : "accounts")}");

    /// <summary>
    /// Expiry is absolute: an ExpiresIn of one hour gives an ExpiresAt one hour after now.
    /// </summary>
    public static CtraderTokenEntity ToEntity(this CtraderTokenDto token, bool canTrade, DateTimeOffset now) => new()
    {
        AccessToken = token.AccessToken,
        RefreshToken = token.RefreshToken,
        ExpiresAt = now + token.ExpiresIn,
        CanTrade = canTrade,
        SavedAt = now
    };

    /// <summary>
    /// Also true for an already expired token, since the remaining time is then negative.
    /// </summary>
    public static bool NeedsRefresh(CtraderTokenEntity token, DateTimeOffset now) =>
        token.ExpiresAt - now <= CtraderConstants.RefreshBefore;

    public static string Describe(CtraderAccountDto account)
    {
        // TraderLogin falls back to AccountId, and empty parts are dropped so no double spaces
        // appear.
        var parts = new[] { account.BrokerName, account.IsLive ? "live" : "demo", (account.TraderLogin ?? account.AccountId).ToString(CultureInfo.InvariantCulture) };
        return string.Join(' ', parts.Where(x => !string.IsNullOrEmpty(x)));
    }
}
