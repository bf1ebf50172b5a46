/*
 * The stored client id, secret and optional redirect port of an Open API app.
 */
namespace CYRINO.Contracts.Entities;

public class CtraderAppEntity
{
    public string ClientId { get; set; } = string.Empty;
    public string ClientSecret { get; set; } = string.Empty;
    public int? RedirectPort { get; set; }
}
