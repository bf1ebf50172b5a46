namespace CYRINO.Contracts.Constants;

public static class AppAccountConstants
{
    public static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(20);
    public static readonly TimeSpan DefaultRetryAfter = TimeSpan.FromMinutes(1);
    /// <summary>
    /// Two minutes of margin: a token counts as due this long before it actually expires.
    /// </summary>
    public static readonly TimeSpan AccessTokenRefreshMargin = TimeSpan.FromMinutes(2);
}
