using System.Collections.Generic;


namespace CYRINO.App.Widgets.Overview;

/// <summary>
/// View-ready financial section: a header title over a list of FINRA-style rows.
/// </summary>
/// <param name="Title">Section header.</param>
/// <param name="Rows">Ordered rows ready for binding.</param>
public record FinancialSection(string Title, IReadOnlyList<FinancialRow> Rows);


/// <summary>
/// One FINRA-style position row: a stub label plus value cells aligned with the
/// header date columns.
/// </summary>
/// <param name="Label">Label text.</param>
/// <param name="ToolTip">Calculation text, or blank to suppress.</param>
/// <param name="Description">Description of the line (blank to suppress).</param>
/// <param name="Cells">One cell per period column, in displayed order.</param>
public record FinancialRow(string Label, string? ToolTip, string? Description, IReadOnlyList<FinancialCell> Cells) {
    /// <summary>Combined hover text built from description and calculation.</summary>
    public string? Tip => CYRINO.Contracts.Helpers.OverviewHelpers.JoinTip(Description, ToolTip);
}


/// <summary>
/// One value cell. <see cref="ToolTip"/> holds the calculation behind a derived
/// cell; null for a raw cell.
/// </summary>
public record FinancialCell(string Text, string? ToolTip, bool IsNegative) {
    /// <summary>True if this value was derived (calculated) rather than reported.</summary>
    public bool IsDerived => ToolTip is not null;
}
