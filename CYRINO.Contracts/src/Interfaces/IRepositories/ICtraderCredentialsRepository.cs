/*
 * Contract for a built-in app, an own app and a token, each of which can be null; the own app and
 * the token can also be saved and deleted.
 */
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.Interfaces.IRepositories;

public interface ICtraderCredentialsRepository
{
    CtraderAppEntity? GetBuiltInApp();
    CtraderAppEntity? GetOwnApp();
    void SaveOwnApp(CtraderAppEntity app);
    void DeleteOwnApp();
    CtraderTokenEntity? GetToken();
    void SaveToken(CtraderTokenEntity token);
    void DeleteToken();
}
