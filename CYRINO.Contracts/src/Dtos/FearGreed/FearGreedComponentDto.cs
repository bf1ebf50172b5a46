/*
 * Gives one component of the fear-greed reading with optional score, value and price, and lists
 * symbols whose data was missing.
 */
using System;
using System.Collections.Generic;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.FearGreed;

public class FearGreedComponentDto
{
    public FearGreedComponent Component { get; set; }
    public double? Score { get; set; }
    public double? Value { get; set; }
    public double? Price { get; set; }
    public IReadOnlyList<string> MissingSymbols { get; set; } = Array.Empty<string>();
}
