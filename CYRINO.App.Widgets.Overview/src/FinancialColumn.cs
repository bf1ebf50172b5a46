/*
 * Holds one period column's heading, end-date text and hover text.
 */
namespace CYRINO.App.Widgets.Overview;

public record FinancialColumn(string Name, string EndText, string ToolTip);
