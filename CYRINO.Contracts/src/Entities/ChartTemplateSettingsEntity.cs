using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Entities;

/// <summary>
/// The reusable chart settings a chart template carries.
///
/// Every member is nullable: a template a user has made is sparse on purpose, and a member left null
/// means "this template says nothing about that setting", so a chart option added later cannot be
/// silently reset by an older template the way a defaulted member would.
/// </summary>
public class ChartTemplateSettingsEntity
{
    /// <summary>
    /// Null here means the template leaves the chart's timeframe unchanged.
    /// </summary>
    public ChartTimeframe? Timeframe { get; set; }
    public ChartPeriod? Period { get; set; }
    public double? RightMargin { get; set; }
    /// <summary>
    /// Null leaves the chart's indicators as they are, whereas an empty list is a template with no
    /// indicators.
    /// </summary>
    public List<IndicatorInstanceEntity>? Indicators { get; set; }
    public bool? ShowEconomicEvents { get; set; }
    public bool? UseRegularTradingHours { get; set; }
    public bool? ShowPreviousClose { get; set; }
    public bool? FilterBadPrints { get; set; }
}
