/*
 * Carries the saved settings of a chart template; every member is nullable, so a template can
 * leave any of its settings unset instead of giving each a value.
 */
using System.Collections.Generic;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.ChartTemplates;

public class ChartTemplateSettingsDto
{
    public ChartTimeframe? Timeframe { get; set; }

    public ChartPeriod? Period { get; set; }

    public double? RightMargin { get; set; }

    public List<IndicatorInstanceDto>? Indicators { get; set; }

    public bool? ShowEconomicEvents { get; set; }

    public bool? UseRegularTradingHours { get; set; }

    public bool? ShowPreviousClose { get; set; }

    public bool? FilterBadPrints { get; set; }
}
