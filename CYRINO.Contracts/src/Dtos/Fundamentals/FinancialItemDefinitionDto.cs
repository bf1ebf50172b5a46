/*
 * Describes a financial line item: its statement, value kind, display label and the concept names
 * it draws on.
 */
using System.Collections.Generic;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Fundamentals;

public record FinancialItemDefinitionDto(FinancialItem Item, FinancialStatement Statement, FinancialValueKind Kind, string Label, IReadOnlyList<string> Concepts, string? ToolTip = null, string? Description = null);
