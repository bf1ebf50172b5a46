/*
 * Wraps chart period and timeframe enum values in records whose ToString returns the helper's
 * display name, so controls that render items through ToString show readable labels.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Threading;
using CYRINO.App.Controls;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Chart;

public record PeriodOption(ChartPeriod Value) {
	public override string ToString() => ChartPeriodHelpers.GetDisplayName(Value);
}

public record TimeframeOption(ChartTimeframe Value) {
	public override string ToString() => ChartTimeframeHelpers.GetDisplayName(Value);
}
