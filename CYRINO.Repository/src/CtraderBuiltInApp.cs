/*
 * Builds the built-in cTrader app entity by passing the stored client id, client secret and key to
 * CtraderBuiltInAppHelpers.GetApp.
 */
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Helpers;

namespace CYRINO.Repository.Repositories;

public static class CtraderBuiltInApp
{
    public static CtraderAppEntity Get() =>
        CtraderBuiltInAppHelpers.GetApp(CtraderBuiltInAppData.ClientId, CtraderBuiltInAppData.ClientSecret, CtraderBuiltInAppData.Key);
}
