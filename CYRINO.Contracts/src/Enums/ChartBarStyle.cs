/*
 * Every chart bar style, from candles and lines to brick, box and volume charts; Candles is zero
 * and so the default.
 */
namespace CYRINO.Contracts.Enums;

public enum ChartBarStyle
{
    Candles,
    HollowCandles,
    HeikinAshi,
    VolumeCandles,
    OhlcBars,
    HlcBars,
    HighLow,
    Columns,
    Line,
    LineWithMarkers,
    StepLine,
    Area,
    Baseline,
    Renko,
    LineBreak,
    Kagi,
    PointAndFigure,
    RangeBars,
    Footprint,
    VolumeProfile,
    OpenClose,
    Ticks,
    HlcArea,
}
