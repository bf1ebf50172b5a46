/*
 * Widget source modes; DefaultBroker is zero, the default.
 */
namespace CYRINO.Contracts.Enums;

public enum WidgetSourceMode
{
    DefaultBroker,
    Single,
    Multiple,
}
