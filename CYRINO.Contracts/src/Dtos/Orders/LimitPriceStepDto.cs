namespace CYRINO.Contracts.Dtos.Orders;

/// <summary>
/// One step by which a limit price can be moved.
/// </summary>
/// <param name="Step">The signed amount one click moves the price by.</param>
/// <param name="IsPercent">Whether the step is a share of the price rather than a whole amount.</param>
/// <param name="Label">The text shown for the step.</param>
public sealed record LimitPriceStepDto(decimal Step, bool IsPercent, string Label);
