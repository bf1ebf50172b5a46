/*
 * Problems with a prop leg; None (0) means no problem found.
 */
namespace CYRINO.Contracts.Enums;

public enum PropLegProblem
{
    None,
    NoStopLoss,
    NoPrice,
    NoMultiplier,
    NoRate,
}
