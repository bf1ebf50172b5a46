/*
 * Widget categories: Ibkr, Tools or Mixed; Ibkr is zero.
 */
namespace CYRINO.Contracts.Enums;

public enum WidgetCategory
{
    Ibkr,
    Tools,
    Mixed,
}
