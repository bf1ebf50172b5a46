/*
 * Order actions, Buy or Sell; Buy is value zero.
 */
namespace CYRINO.Contracts.Enums;

public enum OrderAction
{
    Buy,
    Sell,
}
