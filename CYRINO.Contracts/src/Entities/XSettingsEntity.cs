/*
 * Persisted X settings: the auth token and ct0 pair, an account list, and an optional screen name.
 */
namespace CYRINO.Contracts.Entities;

public class XSettingsEntity
{
    public string AuthToken { get; set; } = string.Empty;
    public string Ct0 { get; set; } = string.Empty;

    public List<XAccountEntity> Accounts { get; set; } = [];

    public string? ScreenName { get; set; }
}
