/*
 * Calendar data providers; WallStreetHorizon is zero and so the default.
 */
namespace CYRINO.Contracts.Enums;

public enum CalendarSource
{
    WallStreetHorizon,
    ForexFactory,
    Nasdaq,
}
