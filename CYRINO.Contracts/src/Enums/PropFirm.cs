/*
 * Prop firms; Ftmo is the single member and default.
 */
namespace CYRINO.Contracts.Enums;

public enum PropFirm
{
    Ftmo,
}
