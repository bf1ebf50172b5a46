/*
 * Holds three fixed-length byte arrays that CtraderBuiltInApp passes to
 * CtraderBuiltInAppHelpers.GetApp.
 */
namespace CYRINO.Repository;

internal static class CtraderBuiltInAppData
{
    internal static readonly byte[] Key = new byte[32];
    internal static readonly byte[] ClientId = new byte[56];
    internal static readonly byte[] ClientSecret = new byte[50];
}
