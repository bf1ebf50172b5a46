using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.PropRules;

/// <summary>
/// The floors the account could breach, shown together.
/// </summary>
public class PropFloorsDto
{
    /// <summary>The day start the figures are measured from.</summary>
    public decimal DayStartBalance { get; set; }

    /// <summary>Sits <see cref="PropRulesDto.DailyLossFraction"/> below the day start.</summary>
    public decimal DailyFloor { get; set; }

    /// <summary>The figure the max-loss fraction is sized against.</summary>
    public decimal MaxLossBase { get; set; }

    /// <summary>The floor the max-loss fraction sets below that base.</summary>
    public decimal MaxFloor { get; set; }

    /// <summary>The binding floor.</summary>
    public decimal Floor { get; set; }

    /// <summary>Which rule binds right now.</summary>
    public PropFloorKind Binding { get; set; }

    /// <summary>How far equity sits above the floor; null without equity.</summary>
    public decimal? Headroom { get; set; }

    /// <summary>True once equity is at or below the floor.</summary>
    public bool IsBreach { get; set; }

    /// <summary>Consumption as a 0-1 fraction of the buffer the floor leaves.</summary>
    public decimal UsedFraction { get; set; }

    /// <summary>The level the banner colour and the guard should respond to.</summary>
    public PropWarnLevel WarnLevel { get; set; }
}
