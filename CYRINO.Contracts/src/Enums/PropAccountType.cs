/*
 * Prop account types, Standard or Swing; Standard is the default.
 */
namespace CYRINO.Contracts.Enums;

public enum PropAccountType
{
    Standard,
    Swing,
}
