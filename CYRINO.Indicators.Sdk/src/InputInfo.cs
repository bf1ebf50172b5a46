namespace CYRINO.Indicators.Sdk;

/// <summary>A tunable input a script declares, like a Pine input.int/input.float/input.bool.</summary>
/// <remarks><see cref="Name"/> is what the script asks the host for; <see cref="DefaultValue"/>, <see cref="Min"/>, <see cref="Max"/> and <see cref="Step"/> are the declaration that seeds its inputs pane.</remarks>
public sealed record InputInfo(
    string Name,
    InputKind Kind,
    double DefaultValue,
    double? Min,
    double? Max,
    double? Step);
