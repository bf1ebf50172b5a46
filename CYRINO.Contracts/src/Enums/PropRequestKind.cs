/*
 * Prop request kinds, from Place through Close to OrderSent.
 */
namespace CYRINO.Contracts.Enums;

public enum PropRequestKind
{
    Place,
    Modify,
    Cancel,
    Close,
    OrderSent,
}
