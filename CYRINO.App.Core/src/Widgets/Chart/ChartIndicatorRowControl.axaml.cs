/*
 * Names the three actions a chart indicator row offers its user.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;

namespace CYRINO.App.Widgets.Chart;

public enum ChartIndicatorAction { ToggleVisibility, OpenSettings, Remove }
