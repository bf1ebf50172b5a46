/*
 * Gamma exposure refresh choices; Off is zero and so the default.
 */
namespace CYRINO.Contracts.Enums;

public enum GammaExposureRefreshInterval
{
    Off,
    OneMinute,
    TwoMinutes,
    FiveMinutes,
    FifteenMinutes,
}
